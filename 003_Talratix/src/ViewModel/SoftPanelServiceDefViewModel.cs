/*
 * Wraps a soft-panel service definition and its variable and command definitions for display,
 * keeping only the items not marked Advanced. The service view model fills two typed lists from
 * the definition's dictionaries and a mixed Elements list in the definition's sorted order. It
 * flags the whole service as Advanced when no item is kept. Variable and command view models share
 * an abstract base, so Elements can hold both and show a localized type label.
 */
using Talratix.Model;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using static Talratix.Model.SoftPanelDef;

namespace Talratix.ViewModel {
    class SoftPanelServiceDefViewModel : BaseObservable {
        public ObservableCollection<PvarDefViewModel> Pvars { get; } =
            new ObservableCollection<PvarDefViewModel>();
        public ObservableCollection<CommandDefViewModel> Commands { get; } =
            new ObservableCollection<CommandDefViewModel>();
        public System.Collections.Generic.List<BaseSoftPanelItemDefViewModel> Elements { get; } =
            new System.Collections.Generic.List<BaseSoftPanelItemDefViewModel>();
        /// <summary>
        /// Starts true and is cleared by the first non-advanced item, so it stays true for a
        /// service with no items or with only advanced ones.
        /// </summary>
        public bool Advanced { get; }

        private SoftPanelServiceDef serviceDef;
        public SoftPanelServiceDefViewModel(SoftPanelServiceDef serviceDef) {
            this.serviceDef = serviceDef;

            Advanced = true;

            // Dictionary enumeration order decides the order of Pvars and Commands; Elements below
            // uses SortedElements instead.
            foreach (VariableDef variableDef in serviceDef.Pvars.Values) {
                if (!variableDef.Advanced) {
                    Pvars.Add(new PvarDefViewModel(variableDef));
                    Advanced = false;
                }
            }
            foreach (CommandDef commandDef in serviceDef.Cmds.Values) {
                if (!commandDef.Advanced) {
                    Commands.Add(new CommandDefViewModel(commandDef));
                    Advanced = false;
                }
            }
            // Elements that are neither variable nor command definitions are skipped. Each kept
            // item gets a new view model here, separate from the one in Pvars or Commands.
            foreach (BaseSoftPanelElement element in serviceDef.SortedElements) {
                if (element is VariableDef) {
                    VariableDef pvarDef = element as VariableDef;
                    if (!pvarDef.Advanced) {
                        Elements.Add(new PvarDefViewModel(pvarDef));
                        Advanced = false;
                    }
                } else if (element is CommandDef) {
                    CommandDef commandDef = element as CommandDef;
                    if (!commandDef.Advanced) {
                        Elements.Add(new CommandDefViewModel(commandDef));
                        Advanced = false;
                    }
                }
            }
        }

        public string Name {
            get {
                return serviceDef.Name;
            }
        }

        public string Desc {
            get {
                return serviceDef.Desc;
            }
        }
    }

    /// <summary>
    /// Gives Elements one shape for both kinds of item. Type is a localized label for the kind of
    /// item, not the variable's data type.
    /// </summary>
    abstract class BaseSoftPanelItemDefViewModel : BaseObservable {
        public abstract string Name { get; }
        public abstract string Desc { get; }
        public abstract string Type { get; }
    }

    class PvarDefViewModel : BaseSoftPanelItemDefViewModel {
        private readonly VariableDef variableDef;
        public PvarDefViewModel(VariableDef variableDef) {
            this.variableDef = variableDef;
        }
        public override string Name {
            get {
                return variableDef.Name;
            }
        }

        public override string Desc {
            get {
                return variableDef.Desc;
            }
        }

        public override string Type {
            get {
                return I18N.String(I18N.SplPersistantVariableLabel);
            }
        }
    }

    class CommandDefViewModel : BaseSoftPanelItemDefViewModel {
        private readonly CommandDef commandDef;
        public CommandDefViewModel(CommandDef commandDef) {
            this.commandDef = commandDef;
        }
        public override string Name {
            get {
                return commandDef.Name;
            }
        }

        public override string Desc {
            get {
                return commandDef.Desc;
            }
        }

        public override string Type {
            get {
                return I18N.String(I18N.SplCommandLabel);
            }
        }
    }
}
