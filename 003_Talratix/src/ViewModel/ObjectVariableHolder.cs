/*
 * Holds an object-typed variable as three dictionaries keyed by the member names of its
 * ObjectVarDef: the member values, a per-member error message and a per-member modified flag.
 * ParseObject fills or merges them from incoming data given as a dictionary or JObject, validating
 * each member against its own definition. The value dictionary gets Validate as its hook, so edits
 * are checked per key, and CollectionChanged marks replaced keys as modified. IsModified and
 * HasError fold the per-member dictionaries into single answers; the dictionaries stay null until
 * the first ParseObject.
 */
using Talratix.Model;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;

namespace Talratix.ViewModel
{
    class ObjectVariableHolder : VariableHolder
    {
        public override object Value {
            get { return value; }
            set {
                // Only an ObservableDictionary is accepted; any other value, null included, is
                // ignored. Unlike ParseObject, this setter does not attach CollectionChanged or
                // create the error and modified dictionaries.
                if (value is ObservableDictionary<string, object>) {
                    var dict = value as ObservableDictionary<string, object>;
                    this.value = dict;
                    dict.Validate = Validate;
                    dict.AddOnValidationFail = true;
                    OnPropertyChanged (ValueProperty);
                }
            }
        }
        public override object ErrorMessage {
            get { return errorMessages; }
            // Error messages and modified flags live in the dictionaries and are changed only
            // through ParseObject, Validate and CollectionChanged, so the setters do nothing.
            set { }
        }
        public override object Modified {
            get { return modified; }
            set { }
        }

        public ObjectVariableHolder(VariableViewModel vm) : base (vm) {}

        public ObjectVariableHolder(VariableDef def, string allowedOps) : base(def, allowedOps) {}

        public override bool NeedsValueConversion (string propertyPath)
        {
            // Always need value converted since we need to check nested variables validation
            return true;
        }

        public override object GetDictionary (string propertyPath)
        {
            switch (propertyPath) {
                case ValueProperty:
                    return value;
                case ModifiedProperty:
                    return modified;
                case ErrorMessageProperty:
                    return errorMessages;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Walks the members of the definition, not the incoming keys, so incoming keys unknown to
        /// the definition are dropped. A member missing from the data is stored as null, with
        /// "Unknown Value" as its error when the variable is readable. An invalid value is still
        /// stored raw, alongside its error message. Every visited member's modified flag is reset
        /// to false.
        /// </summary>
        void MergeObject(IDictionary<string, object> data, object newValue)
        {
            ObjectVarDef objectVarDef = (ObjectVarDef)VariableDef;
            foreach (var kvp in objectVarDef.elements) {
                var varName = kvp.Key;
                var errorMessage = string.Empty;

                object newObj = null;
                if (newValue != null) {
                    if (newValue is IDictionary<string, object>) {
                        var dict = (IDictionary<string, object>)newValue;
                        newObj = dict.ContainsKey (varName) ? dict[varName] : null;
                    } else if (newValue is JObject) {
                        var jsonObject = (JObject)newValue;
                        newObj = jsonObject[varName] == null ? null : jsonObject[varName].ToObject<object>();
                    } else {
                        Log.Warning ("Unhandled newValue type for ObjectVariableHolder.MergeObject: {0}", newValue?.GetType ());
                    }
                }

                if (newObj == null) {
                    if (AllowedOps.Contains ("r")) {
                        errorMessage = "Unknown Value";
                    }
                    data[varName] = newObj;
                } else {
                    object parsedObj;
                    // Validate inner vars
                    if (ValidateInput(newObj, (value.ContainsKey(varName) ? value[varName] : null), objectVarDef.elements[varName], out parsedObj, out errorMessage)) {
                        data[varName] = parsedObj;
                    } else {
                        data[varName] = newObj;
                    }
                }
                // AddOrReplace lets the same code serve both the first parse, which creates the
                // keys, and later merges.
                errorMessages.AddOrReplace (varName, errorMessage);
                modified.AddOrReplace (varName, false);
            }
        }
        public override void ParseObject (object newValue, long timestamp)
        {

            //If we already have a value we go element by elemnt replacing only specific elements
            if (value != null) {
                // The change handler and the Validate hook are detached before the merge so these
                // writes neither mark members modified nor get validated twice; both are attached
                // again at the end.
                value.CollectionChanged -= CollectionChanged;
                value.Validate = null;
                Dictionary<string, object> newObjValues = new Dictionary<string, object> ();
                // Merged values are collected in a separate dictionary and then written key by
                // key, so the existing dictionary instance and any bindings to it are kept.
                MergeObject (newObjValues, newValue);
                foreach (var kvp in newObjValues) {
                    value[kvp.Key] = kvp.Value;
                }
            } else {
                value = new ObservableDictionary<string, object> ();
                errorMessages = new ObservableDictionary<string, string> ();
                modified = new ObservableDictionary<string, bool> ();
                MergeObject (value, newValue);
            }

            Timestamp = timestamp;
            OnPropertyChanged (ValueProperty);
            OnPropertyChanged (ModifiedProperty);
            OnPropertyChanged (ErrorMessageProperty);
            value.CollectionChanged += CollectionChanged;
            value.Validate = Validate;
            value.AddOnValidationFail = true;
        }
        bool Validate(object oldValue, object newValue, string key, out object parsedValue)
        {
            // An unchanged value returns false with the old value and leaves the stored error
            // message as it was.
            if (ValueEquals(oldValue, newValue)) {
                parsedValue = oldValue;
                return false;
            }
            ObjectVarDef objectVarDef = (ObjectVarDef)VariableDef;
            string errorMessage;
            // Validation uses the member's own definition, and its message, possibly empty,
            // replaces the member's stored error.
            bool validated = ValidateInput(newValue, oldValue, objectVarDef.elements[key], out parsedValue, out errorMessage);
            errorMessages[key] = errorMessage;
            OnPropertyChanged ("IsValid");
            OnPropertyChanged(ErrorMessageProperty);
            return validated;
        }
        void CollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Replace actions mark a key modified; adds and removes leave the flags alone.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace) {
                var newValue = (KeyValuePair<string, object>) e.NewItems [0];
                var oldValue = (KeyValuePair<string, object>) e.OldItems [0];
                modified[newValue.Key] = true;
                OnPropertyChanged(ModifiedProperty);
            }
        }
        public override bool IsModified()
        {
            bool m = false;
            // ORs every flag, so one modified member is enough; an empty dictionary gives false.
            foreach (var val in modified.Values) {
                m |= val;
            }
            return m;
        }
        internal override void ClearModifiedStatus ()
        {
            // Resets the flag for every key currently present in the value dictionary.
            foreach (var key in value.Keys) {
                modified[key] = false;
            }
            OnPropertyChanged(ModifiedProperty);
        }
        public override bool HasError()
        {
            // Any non-empty message counts as an error; an empty string means that member is
            // valid.
            foreach (var kvp in errorMessages) {
                if (!string.IsNullOrEmpty(kvp.Value)) {
                    return true;
                }
            }
            return false;
        }
        // Dictionary with the value of each item in the object
        ObservableDictionary<string, object> value;
        // Dictionary with the error of each item in the object
        ObservableDictionary<string, string> errorMessages;
        // Flag indicating if var has been modified
        ObservableDictionary<string, bool> modified;
    }
}
