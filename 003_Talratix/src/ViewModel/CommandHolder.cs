/*
 * Builds an editable form for one soft-panel command. For each parameter in the definition's
 * sorted order it creates a value holder and seeds it with the declared default. It then overrides
 * that with the last value saved in the command history, keyed by prefix, command id and parameter
 * name. Change events from every holder recompute two flags across all parameters, an error flag
 * and a missing-required flag, and together these decide CanExecute. Reset reapplies defaults and
 * saved history without rebuilding the holders, and a result view model exists only when the
 * definition declares a result.
 */
using System;
using System.Collections.Generic;
using Talratix.Cloud;
using Talratix.Message;
using static Talratix.DataModel;
using Talratix.Model;
using Serilog;

namespace Talratix.ViewModel {
	// a command is an edit view with multiple parameters
    // serviceId and commandId -> knows what SoftPanel Service and SoftPanel Command
    // keyPrefix -> to place the command parameters into data model
	class CommandHolder : BaseViewModel {
        public readonly CommandDef CommandDef;
        public readonly ObservableDictionary<string, VariableHolder> Params = new ObservableDictionary<string, VariableHolder>();
        public List<VariableHolder> SortedParams { get; } = new List<VariableHolder>();
		public IDictionary<String, VariableHolder> Value { get { return Params; } }
		public VariableViewModel Result { get; }

        public readonly string CommandId;
        public readonly string KeyPrefix;
        public readonly string ServiceId;

        private bool hasError;
        /// <summary>
        /// The setter also raises CanExecute because CanExecute is derived from this flag; without
        /// that, bindings to CanExecute would keep a stale value.
        /// </summary>
        public bool HasError {
            get { return hasError; }
            private set {
                hasError = value;
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(CanExecute));
            }
        }

        private bool missingRequired;
        public bool MissingRequired {
            get { return missingRequired; }
            private set {
				missingRequired = value;
                OnPropertyChanged(nameof(MissingRequired));
                OnPropertyChanged(nameof(CanExecute));
            }
        }

        /// <summary>
        /// Reads the missingRequired field directly; for example, no errors but a required
        /// parameter left empty gives false.
        /// </summary>
        public bool CanExecute { get { return !HasError && !missingRequired; } }

        public CommandHolder(CommandDef commandDef, string commandId, string serviceId, String keyPrefix) {
            this.CommandDef = commandDef;
            this.CommandId = commandId;
            this.KeyPrefix = keyPrefix;
            this.ServiceId = serviceId;
            foreach (VariableDef p in commandDef.SortedParams) {
                VariableHolder h;
				// Object-typed parameters get a structured holder, and every other type gets a
				// flat holder.
				if (p.Type == VarType.Object) {
					h = new ObjectVariableHolder(p, "x");
				} else {
					h = new FlatVariableHolder(p, "x");
				}

				// initializes the holder value after parsing the value from object
				h.ParseObject(((CommandDef.Param)p.TypeDecorator).DefaultValue);

                // the value for the key that the object in the data model will be stored in
                var key = $"{keyPrefix}.{commandId}.{p.Name}";
                // Load the last used value
                var savedValue = DataModel.ActionGetCommandHistoryItem(key);
                // A saved history value overrides the default parsed just above, so the order of
                // the two ParseObject calls matters.
                if (savedValue != null) {
					h.ParseObject(savedValue);
                }
                // The handler closes over Params, so it checks every parameter in the dictionary
                // at the time of the event; an empty PropertyName means all properties changed and
                // runs both checks.
                h.PropertyChanged += (sender, args) => {
                    if (String.IsNullOrEmpty(args.PropertyName) || args.PropertyName == nameof(VariableHolder.ErrorMessage)) {
                        bool foundError = false;
                        foreach (var param in Params) {
                            if (param.Value.HasError()) {
                                foundError = true;
                                break;
                            }
                        }
                        HasError = foundError;
                    }
                    if (String.IsNullOrEmpty(args.PropertyName) || args.PropertyName == nameof(VariableHolder.Value)) {
                        bool foundMissingRequired = false;
                        foreach (var param in Params) {
                            // Only non-optional parameters count, and a value whose string form is
                            // null or empty counts as missing; for example, a required parameter
                            // holding "" sets MissingRequired to true.
                            if (!((CommandDef.Param) param.Value.VariableDef.TypeDecorator).Optional) {
                                if (String.IsNullOrEmpty(param.Value.Value?.ToString())) {
                                    foundMissingRequired = true;
                                    break;
                                }
                            }
                        }
                        MissingRequired = foundMissingRequired;
                    }
                };
				Params.Add(p.Name, h);
				SortedParams.Add(h);
                // Writes the field rather than the property, so no change notifications are raised
                // during construction; here only a null value counts as missing.
                missingRequired = missingRequired || (!((CommandDef.Param) h.VariableDef.TypeDecorator).Optional && h.Value == null);
			}
			// Result stays null when the definition declares no result.
			if (commandDef.Result != null) {
				Result = new VariableViewModel(CommandDef.Result, "r");
			}
        }

        /// <summary>
        /// Restores each parameter to its default and then to its saved history value, using the
        /// same key scheme as the constructor.
        /// </summary>
        public void Reset() {
            foreach (var param in Params) {
				param.Value.ParseObject(((CommandDef.Param) param.Value.VariableDef.TypeDecorator).DefaultValue);
                var key = $"{KeyPrefix}.{CommandId}.{param.Key}";
                var savedValue = DataModel.ActionGetCommandHistoryItem(key);
                if (savedValue != null) {
					param.Value.ParseObject(savedValue);
                }

				// Value exposes Params itself, so this tells bindings that the parameter
				// dictionary's contents changed.
				OnPropertyChanged(nameof(Value));
			}
		}
	}
}
