/*
 * Holds one variable value directly, without conversion, for binding. Input set through Value or
 * the typed ValueAs properties is validated against VariableDef; a valid result becomes the stored
 * value and marks the holder modified, and any error text is exposed through ErrorMessage.
 * ParseObject loads a value from the source with its timestamp and clears the modified flag.
 */
using System;
using System.Linq;

namespace Talratix.ViewModel
{
    class FlatVariableHolder : VariableHolder
    {
        public override object Value
        {
            get => value;
            set
            {
                // Compares with the last input tried, not the stored value, so entering the same
                // rejected input again is ignored.
                if (ValueEquals(oldValue, value))
                    return;

                var save = oldValue;
                oldValue = value;

                // ValidateInput writes the error field directly through its out parameter, so the
                // error notification below is raised whether validation passed or not. The
                // validated value may differ from the input and replaces it.
                if (ValidateInput(value, save, VariableDef, out value, out errorMessage))
                {
                    this.value = value;
                    OnPropertyChanged(ValueProperty);
                    // A holder whose AllowedOps is exactly "x" never becomes modified by input.
                    if (AllowedOps != "x")
                        Modified = true;
                }
                OnPropertyChanged(ErrorMessageProperty);
            }
        }

        public string ValueAsString
        {
            get
            {
                return (Value is string) ? (string)Value : null;
            }
            set
            {
                Value = value;
            }
        }
        public long? ValueAsLong
        {
            get
            {
                // Returns null when the stored object is not a long, e.g. a double 2.0.
                if (Value != null && Value is long)
                    return (long)Value;
                return null;
            }
            set
            {
                Value = value;
            }
        }
        public double? ValueAsDouble
        {
            get
            {
                if (Value != null && Value is double)
                    return (double)Value;
                return null;
            }
            set
            {
                Value = value;
            }
        }

        public string ErrorMessageAsString => errorMessage;
        /// <summary>
        /// The setter casts, so only strings or null may be assigned.
        /// </summary>
        public override object ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = (string)value;
                OnPropertyChanged(ErrorMessageProperty);
            }
        }

        public override object Modified
        {
            get => modified;
            set
            {
                modified = (bool)value;
                OnPropertyChanged(ModifiedProperty);
            }
        }

        public FlatVariableHolder(VariableViewModel vm) : base(vm) { }

        public FlatVariableHolder(Model.VariableDef def, string allowedOps) : base(def, allowedOps) { }

        /// <summary>
        /// oldValue is cleared so the next input is compared afresh. A null value shows "Unknown
        /// Value" when AllowedOps contains "r", e.g. "rw", and no error otherwise. An invalid value
        /// is still stored as received, together with its error message.
        /// </summary>
        public override void ParseObject(object newValue, long timestamp)
        {
            value = newValue;
            oldValue = null;
            if (value == null)
            {
                if (AllowedOps.Contains("r"))
                    ErrorMessage = "Unknown Value";
                else
                    ErrorMessage = string.Empty;
            }
            else
            {
                if (ValidateInput(value, null, VariableDef, out var newVal, out var errMsg))
                    value = newVal;
                ErrorMessage = errMsg;
            }
            Timestamp = timestamp;
            OnPropertyChanged(ValueProperty);
            Modified = false;
        }

        public override bool NeedsValueConversion(string propertyPath)
        {
            return false;
        }

        public override bool IsModified()
        {
            return modified;
        }

        internal override void ClearModifiedStatus()
        {
            Modified = false;
        }

        public override bool HasError()
        {
            return !string.IsNullOrEmpty(errorMessage);
        }

        private object value;
        private object oldValue;
        private string errorMessage;
        private bool modified;
    }
}
