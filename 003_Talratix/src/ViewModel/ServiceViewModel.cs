/*
 * Builds the element list for one service of a soft panel, pairing definitions with the values and
 * timestamps currently held in the service data. One constructor makes a writable and readable
 * variable for every pvar of a warm-start definition. The other walks the sorted definition
 * elements, keeps variables by their access string, adds commands, and reports whether anything
 * advanced is present. Merge later copies fresh values and timestamps onto the matching variable
 * elements.
 */
using Talratix.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Talratix.ViewModel
{
    class ServiceViewModel : BaseObservable
    {
        // Elements contained by the service
        public ObservableCollection<BaseSoftPanelElementViewModel> Elements { get; }
        public BaseServiceDef Def { get; }

        public bool IsEmpty { get { return Elements.Count == 0; } }

        public ServiceViewModel(AppWarmStartValuesServiceDef def, SoftPanelData.Service service)
        {
            Elements = new ObservableCollection<BaseSoftPanelElementViewModel>();
            Def = def;
            foreach (var element in def.Pvars) {
                var variablevm = new VariableViewModel (element.Value, "wr");
                // A key missing from the service data gives a null value, and a missing or null
                // entry gives timestamp 0.
                variablevm.Value = service.pvars.ContainsKey(element.Key) ? service.pvars[element.Key]?.Value : null;
                variablevm.Timestamp = service.pvars.ContainsKey (element.Key) ? (service.pvars [element.Key]?.Timestamp ?? 0) : 0;
                Elements.Add (variablevm);
            }
        }

        public ServiceViewModel(SoftPanelData.Service service, BaseServiceDef serviceDef, string serviceId, out bool hasAdvanced, string commandKeyPrefix) {
            Elements = new ObservableCollection<BaseSoftPanelElementViewModel>();
            Def = serviceDef;
            hasAdvanced = false;
            foreach (BaseSoftPanelElement element in Def.SortedElements) {
                if (element is VariableDef) {
                    VariableDef variable = element as VariableDef;
					// Variables with neither "r" nor "w" in their access are skipped. Example:
					// access "rw" gives allowedOps "rw", while "w" alone gives "w".
					bool isReadAccess = ((PVar)variable.TypeDecorator).access.Contains("r");
                    bool isWriteAccess = ((PVar)variable.TypeDecorator).access.Contains("w");
                    if (isReadAccess || isWriteAccess) {
                        string allowedOps = (isReadAccess ? "r" : "") + (isWriteAccess ? "w" : "");
                        var variablevm = new VariableViewModel (variable, allowedOps);
                        hasAdvanced |= variable.Advanced;
                        // For an object variable, any advanced member also counts toward
                        // hasAdvanced.
                        if (variable.Type == VarType.Object) {
                            foreach (KeyValuePair<string, VariableDef> objMember in ((ObjectVarDef)variable).elements) {
                                hasAdvanced |= objMember.Value.Advanced;
                            }
                        }
                        variablevm.Value = service.pvars.ContainsKey (variable.Name) ? service.pvars [variable.Name]?.Value : null;
                        variablevm.Timestamp = service.pvars.ContainsKey (variable.Name) ? (service.pvars [variable.Name]?.Timestamp ?? 0) : 0;
                        Elements.Add(variablevm);
                    }
                } else if (element is CommandDef) {
                    CommandDef commandDef = element as CommandDef;
                    // The command key is the prefix, a dot, then the service id; prefix "p" and id
                    // "svc1" give "p.svc1".
                    Elements.Add (new CommandViewModel (commandDef, commandKeyPrefix + "." + serviceId));
                    hasAdvanced |= commandDef.Advanced;
                } else {
                    // Any other element type raises a debug alert and is left out of Elements.
                    DebugAlert.Fail (string.Format ("Unsupported soft panel element type:{0}", element.GetType ()));
                }
            }
        }
        public void Merge(SoftPanelData.Service service)
        {
            foreach (KeyValuePair<string, Variable> pvar in service.pvars) {
                // SingleOrDefault throws if two elements share a name; a matching command becomes
                // null through the cast and is skipped, as are pvars without a matching element.
                VariableViewModel elementVM = Elements.SingleOrDefault((e) => {
                    return e.Def.Name == pvar.Key;
                }) as VariableViewModel;
                if (elementVM != null) {
                    elementVM.Value = pvar.Value.Value;
                    elementVM.Timestamp = pvar.Value.Timestamp;
                }
            }
        }
    }
}
