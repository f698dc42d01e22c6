/*
 * Base for editors of one variable's value: it keeps a local copy, validates typed input against
 * the VariableDef, and syncs with a VariableViewModel that carries the live value. Incoming
 * values, whether from the view model's change events or from Merge, are adopted through
 * ParseObject only when they differ and the holder reports no local modification. Reset adopts the
 * live value regardless. Subclasses supply value storage, parsing, modification tracking and
 * errors, and call ValidateInput for the shared string, integer and number checks. Teardown drops
 * the event subscription.
 */
using System;
using System.ComponentModel;
using Talratix.Model;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Represents a variable editing view model, which contains the information that is being
    /// edited.
    /// </summary>
    internal abstract class VariableHolder : BaseObservable, ISoftPanelValueProvider
    {
        /// <summary>
        /// These property names are used both for raising change notices and for matching them in
        /// ViewModel_PropertyChanged.
        /// </summary>
        public const string ValueProperty = "Value";
        public const string ModifiedProperty = "Modified";
        public const string ErrorMessageProperty = "ErrorMessage";

        public abstract Object Value { get; set; }
        public abstract Object ErrorMessage { get; set; }
        public abstract Object Modified { get; set; }

        /// <summary>
        /// Operations allowed for this holder; IsEnabled only checks it for a "w".
        /// </summary>
        public readonly string AllowedOps;

        public long Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
                OnPropertyChanged("Timestamp");
            }
        }
        private long timestamp;

        public VariableDef VariableDef { get; }
        public VariableViewModel ViewModel { get; }

        /// <summary>
        /// For a PVar, editing needs a "w" in AllowedOps and, when the PVar has an access string, a
        /// "w" there too. Any other decorator is always enabled.
        /// </summary>
        public bool IsEnabled {
            get {
                if (VariableDef.TypeDecorator is PVar) {
                    string access = (VariableDef.TypeDecorator as PVar).access;
                    return access != null ? access.Contains("w") && AllowedOps.Contains("w") : AllowedOps.Contains("w");
                }
                return true;
            }
        }

        /// <summary>
        /// Chains to the definition constructor first, then subscribes to the view model; the
        /// subscription lasts until Teardown.
        /// </summary>
        public VariableHolder(VariableViewModel vm) : this(vm.VariableDef, vm.AllowedOps) {
            ViewModel = vm;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // A null or empty property name means all properties changed, so it is treated like a
            // Value change.
            if (String.IsNullOrEmpty(e.PropertyName) || ValueProperty.Equals(e.PropertyName)) {
                if (!Object.Equals(Value, ViewModel.Value)) {
                    // Local edits take priority: the live value is ignored while IsModified is
                    // true.
                    if (!IsModified()) {
                        ParseObject(ViewModel.Value, ViewModel.Timestamp);
                    }
                }
            }
        }

        /// <summary>
        /// A holder built from a definition alone has no view model, so there is nothing to detach.
        /// </summary>
        public void Teardown() {
            if (ViewModel != null) {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Used directly when there is no live view model. ViewModel then stays null, so change
        /// events, Reset and Teardown do nothing.
        /// </summary>
        public VariableHolder(VariableDef def, string allowedOps)
        {
            AllowedOps = allowedOps;
            VariableDef = def;
        }

        public abstract void ParseObject(Object newValue, long timestamp = 0);

        public abstract bool IsModified();

        public abstract bool NeedsValueConversion(string propertyPath);


        internal abstract void ClearModifiedStatus();

        /// <summary>
        /// Merge a new incoming value unless there are local unsaved changes
        /// </summary>
        public void Merge(Talratix.Model.Variable newValue)
        {
            var val = newValue.Value;
            // An equal value is skipped as well, so ParseObject runs only on a real change.
            if (!Object.Equals(Value, val)) {
                if (!IsModified()) {
                    ParseObject(val, newValue.Timestamp);
                }
            }
        }

        /// <summary>
        /// Discards local edits by reparsing the live value without checking IsModified. Without a
        /// view model it does nothing.
        /// </summary>
        public void Reset()
        {
            if (ViewModel != null)
            {
                ParseObject(ViewModel.Value, ViewModel.Timestamp);
            }
        }

        public abstract bool HasError();

        /// <summary>
        /// True only when the decorator is a CommandDef.Param marked Optional. It lets empty
        /// strings and empty numeric input pass validation.
        /// </summary>
        public bool IsOptionalParam
        {
            get
            {
                return VariableDef.TypeDecorator is CommandDef.Param && (VariableDef.TypeDecorator as CommandDef.Param).Optional;
            }
        }

        public bool IsValid
        {
            get
            {
                return !HasError();
            }
        }

        public virtual Object GetDictionary(string propertyPath)
        {
            return null;
        }

        /// <summary>
        /// Raises IsValid after every check, whatever the result, so bound error states refresh
        /// even when the outcome did not change.
        /// </summary>
        protected bool ValidateInput(Object newValue, Object oldValue, VariableDef def, out Object parsedValue, out string errorMsg) {
            var ret = ValidateInputInternal(newValue, oldValue, def, out parsedValue, out errorMsg);
            OnPropertyChanged("IsValid");
            return ret;
        }

        private bool ValidateInputInternal(Object newValue, Object oldValue, VariableDef def, out Object parsedValue, out string errorMsg) {
            // Object types pass through unchecked. A type not listed fails with an empty message
            // and a null parsed value.
            switch (def.Type) {
                case VarType.String:
                    return ValidateString(newValue, oldValue, def as StringVarDef, out parsedValue, out errorMsg);
                case VarType.Integer:
                    return ValidateInteger(newValue, oldValue, def as IntegerVarDef, out parsedValue, out errorMsg);
                case VarType.Number:
                    return ValidateNumber(newValue, oldValue, def as NumberVarDef, out parsedValue, out errorMsg);
                case VarType.Object:
                    errorMsg = string.Empty;
                    parsedValue = newValue;
                    return true;
                default:
                    errorMsg = string.Empty;
                    parsedValue = null;
                    return false;
            }
        }

        /// <summary>
        /// Integers default to a long, not an int, which matches what ValidateInteger produces.
        /// </summary>
        protected Object GetDefaultValue(VarType type) {
            switch (type) {
                case VarType.Integer:
                    return 0L;
                case VarType.Number:
                    return 0.0;
                case VarType.String:
                    return "";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first hit decides: required but empty, unchanged
        /// from oldValue, empty but optional, over 1024 characters, then the definition's minLength
        /// and maxLength. An unchanged value returns false with an empty message rather than an
        /// error text.
        /// </summary>
        private bool ValidateString(Object newValue, Object oldValue, StringVarDef varDef, out Object parsedValue, out string errorMsg) {
            errorMsg = string.Empty;
            // All types can be converted to string using ToString()
            if (!(newValue is string)) {
                newValue = newValue?.ToString();
            }

            var str = newValue == null ? "": newValue as string;
            // Line endings are normalized in the parsed value only, e.g. "a\r\nb\rc" becomes
            // "a\nb\nc". The length checks below still measure the original str, where "\r\n"
            // counts as two characters.
            parsedValue = str.Replace("\r\n", "\n").Replace("\r", "\n");;

            if (String.IsNullOrEmpty(str) && !IsOptionalParam) {
                errorMsg = I18N.String(I18N.SplPrameterRequiredError);
                return false;
            }
            else if (Object.Equals(
              oldValue,
              newValue) || Object.Equals(
                oldValue == null ? "" : oldValue.ToString(),
                newValue)) {
               return false;
            }
            else if (String.IsNullOrEmpty(str) && IsOptionalParam) {
                return true;
            }
            else if (str.Length > 1024) {
                errorMsg = I18N.Format(I18N.SplStringTooLongError, 1024);
                return false;
            }

            if (varDef.minLength != null && str.Length < varDef.minLength) {
                // A limit of 1 uses the singular message, which takes no number.
                if (varDef.minLength == 1) {
                    errorMsg = I18N.String(I18N.SplStringTooShortErrorSingular);
                } else {
                    errorMsg = I18N.Format(I18N.SplStringTooShortError, varDef.minLength);
                }

                return false;
            }

            if (varDef.maxLength != null && str.Length > varDef.maxLength) {
                if (varDef.maxLength == 1) {
                    errorMsg = I18N.String(I18N.SplStringTooLongErrorSingular);
                } else {
                    errorMsg = I18N.Format(I18N.SplStringTooLongError, varDef.maxLength);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// A long is taken as is, strings are parsed with long.Parse, and other types go through
        /// Convert.ToInt64, so an int 5 becomes 5L and a double 5.6 becomes 6; null is an error.
        /// The result must then lie within ±9007199254740991 and within the definition's min and
        /// max. Parse errors are handled by the outer catch blocks.
        /// </summary>
        private bool ValidateInteger(object newValue, object oldValue, IntegerVarDef varDef, out object parsedValue, out string errorMsg) {
            try {
                errorMsg = string.Empty;
                if (newValue is long) {
                    parsedValue = (long)newValue;
                }
                else if (newValue is string) {
                    parsedValue = long.Parse(newValue as string);
                }
                else if (newValue == null) {
                    errorMsg = I18N.String(I18N.SplInvalidIntError);
                    parsedValue = null;
                    return false;
                }
                else {
                    try {
                        parsedValue = Convert.ToInt64(newValue);
                    } catch (Exception e) {
                        Util.LogEx(e);
                        errorMsg = I18N.String(I18N.SplInvalidIntError);
                        parsedValue = null;
                        return false;
                    }
                }

                // These fixed bounds apply before the definition's own limits.
                if ((long)parsedValue < -9007199254740991L) {
                    errorMsg = I18N.String(I18N.SplInvalidIntLessThanMinium);
                    return false;
                }

                if ((long)parsedValue > 9007199254740991L) {
                    errorMsg = I18N.String(I18N.SplInvalidIntMoreThanMaximum);
                    return false;
                }

                // When both limits are set, one range message names both, e.g. min 1 and max 10
                // reject 11 with a range message. With only one limit set, the message names just
                // that bound.
                if (varDef.min != null && varDef.max != null)
                {
                    if ((long) parsedValue > varDef.max || (long) parsedValue < varDef.min)
                    {
                        Serilog.Log.Information(
                            $"Invalid range integer: {newValue} for pVar/element {varDef.Name}");
                        errorMsg = I18N.Format(I18N.SplInvalidNumberRange, varDef.min, varDef.max);
                        return false;
                    }
                }
                else
                {
                    if (varDef.min != null && (long) parsedValue < varDef.min)
                    {
                        errorMsg = I18N.Format(I18N.SplInvalidIntTooSmall, varDef.min.Value);
                        return false;
                    }

                    if (varDef.max != null && (long) parsedValue > varDef.max)
                    {
                        errorMsg = I18N.Format(I18N.SplInvalidIntTooLarge, varDef.max.Value);
                        return false;
                    }
                }
                return true;
            } catch (OverflowException) {
                errorMsg = I18N.Format(I18N.SplInvalidIntRange, -9007199254740991L,
                    9007199254740991L);
            } catch (Exception e) when (e is FormatException || e is ArgumentNullException) {
                Serilog.Log.Error($"Error parsing int: {newValue} for pVar/element {varDef.Name}");
                // An empty string is accepted as null only for optional parameters; for required
                // ones it gets the invalid integer message.
                if (newValue == null || (newValue is string && string.IsNullOrEmpty((string)newValue) && IsOptionalParam)) {
                    parsedValue = null;
                    errorMsg = string.Empty;
                    return true;
                }
                errorMsg = I18N.String(I18N.SplInvalidIntError);
            }

            // Shared failure exit for both catch blocks.
            parsedValue = null;
            return false;
        }

        private bool ValidateNumber(object newValue, object oldValue, NumberVarDef varDef, out object parsedValue, out string errorMsg) {
            parsedValue = null;
            try {
                errorMsg = string.Empty;
                if (newValue is double) {
                    parsedValue = (double)newValue;
                }
                else if (newValue is string) {
                    parsedValue = double.Parse(newValue as string);
                }
                else if (newValue == null) {
                    errorMsg = I18N.String(I18N.SplInvalidNumberError);
                    return false;
                }
                else {
                    try {
                        parsedValue = Convert.ToDouble(newValue);
                    } catch (Exception e) {
                        Util.LogEx(e);
                        errorMsg = I18N.String(I18N.SplInvalidNumberError);
                        return false;
                    }
                }

                if ((double)parsedValue < double.MinValue)
                {
                    errorMsg = I18N.String(I18N.SplInvalidNumberLessThanMinium);
                    return false;
                }

                if ((double)parsedValue > double.MaxValue)
                {
                    errorMsg = I18N.String(I18N.SplInvalidNumberMoreThanMaximum);

                    return false;
                }

                if (varDef.min != null && varDef.max != null)
                {
                    if ((double) parsedValue > varDef.max || (double) parsedValue < varDef.min)
                    {
                        errorMsg = I18N.Format(I18N.SplInvalidNumberRange, varDef.min, varDef.max);
                        return false;
                    }
                }
                else
                {
                    if (varDef.min != null && (double) parsedValue < varDef.min)
                    {
                        errorMsg = I18N.Format(I18N.SplInvalidNumberTooSmall, varDef.min);
                        return false;
                    }

                    if (varDef.max != null && (double) parsedValue > varDef.max)
                    {
                        errorMsg = I18N.Format(I18N.SplInvalidNumberTooLarge, varDef.max);
                        return false;
                    }
                }
                return true;
            } catch (OverflowException) {
                errorMsg = I18N.Format(I18N.SplInvalidNumberRange, double.MinValue,
                    double.MaxValue);
            } catch (Exception e) when (e is FormatException || e is ArgumentNullException) {
                // As with integers, only an empty string on an optional parameter passes, as null.
                if (newValue == null || (newValue is string && string.IsNullOrEmpty((string)newValue) && IsOptionalParam)) {
                    parsedValue = null;
                    errorMsg = string.Empty;
                    return true;
                }
                errorMsg = I18N.String(I18N.SplInvalidNumberError);
            }
            return false;
        }

        /// <summary>
        /// Strings compare equal after every CR and LF character is removed from both, e.g.
        /// "a\r\nb" equals "ab". Other values fall through to the == operator.
        /// </summary>
        protected bool ValueEquals(object value1, object value2) {
            if (value1?.GetType() == typeof(string) && value2?.GetType() == typeof(string) ) {
                string replaced = (value1 as string).Replace("\n", "").Replace("\r", "");
                string replace2 = (value2 as string).Replace("\n", "");;
                replace2 = replace2.Replace("\r", "");
                
                return replaced == replace2;
            }
            return value1 == value2;
        }
    }
}
