/*
 * Manages the allowed values of an enumerated type and the chosen default, and checks that the
 * list is non-empty and every name is valid. Values are loaded from a JSON array and written back
 * as integers, numbers or strings by the matching ToJson method. Name checks depend on
 * CurrentType, which selects the string, integer or number rule. Validity changes are passed up to
 * the parent through ChildValidityChanged.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using System.Collections.ObjectModel;

using Newtonsoft.Json.Linq;

using Talratix.Model;

namespace Talratix
{
    class DdeEnum : BaseObservable
    {
        string errorText;

        /// <summary>
        /// An empty list is invalid; otherwise any value whose name is marked invalid makes the
        /// enum invalid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (Values.Count == 0)
                    return false;

                foreach (var val in Values)
                {
                    if (!val.IsNameValid)
                        return false;
                }

                return true;
            }
        }

        public string ErrorText
        {
            get { return errorText; }
            set
            {
                errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        public ObservableCollection<EnumerationValue> values = new ObservableCollection<EnumerationValue>();
        public ObservableCollection<EnumerationValue> Values
        {
            get { return values; }
            set
            {
                values = value;
                OnPropertyChanged("Values");
            }
        }

        EnumerationValue selectedDefault;
        public EnumerationValue SelectedDefault
        {
            get
            {
                return selectedDefault;
            }
            set
            {
                selectedDefault = value;
                OnPropertyChanged("SelectedDefault");
            }
        }

        /// <summary>
        /// Empty string when no default is selected, otherwise the name of the default.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                if (SelectedDefault == null) return String.Empty;
                return SelectedDefault.Name;
            }
        }

        /// <summary>
        /// Holds the type label that ValidateEnumName switches on; it must be set for a name rule
        /// to apply.
        /// </summary>
        public string CurrentType { get; set; }

        IValidatedParent parent;

        public DdeEnum(IValidatedParent parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Appends each array entry's text as a value. With no requested default, the first value
        /// (if any) becomes the default. A requested default selects the value with the matching
        /// name, and falls back to the first value when no name matches.
        /// </summary>
        public void FromJson(string initialDefault, JArray array)
        {
            foreach (var elem in array)
            {
                Values.Add(new EnumerationValue(elem.ToString(), this));
            }

            if (initialDefault == null)
            {
                if (Values.Count > 0)
                {
                    SelectedDefault = Values[0];
                }
            }
            else
            {
                var index = FindValue(initialDefault);

                if (index != -1)
                {
                    SelectedDefault = Values[index];
                }
                else
                {
                    SelectedDefault = Values[0];
                }
            }
        }

        /// <summary>
        /// Names that do not parse as Int64 are left out, e.g. names "3", "1.5" and "x" give [3].
        /// </summary>
        public JArray IntToJson()
        {
            var list = new JArray();

            foreach (var val in Values)
            {
                long lval;

                if (Int64.TryParse(val.Name, out lval))
                {
                    list.Add(new JValue(lval));
                }
            }

            return list;
        }

        /// <summary>
        /// Parses with Double.TryParse under the current culture and drops names that fail, e.g.
        /// "3" and "1.5" give [3.0, 1.5] while "x" is dropped.
        /// </summary>
        public JArray NumToJson()
        {
            var list = new JArray();

            foreach (var val in Values)
            {
                double dval;

                if (Double.TryParse(val.Name, out dval))
                {
                    list.Add(new JValue(dval));
                }
            }

            return list;
        }

        public JArray StringToJson()
        {
            var list = new JArray();

            foreach (var val in Values)
            {
                list.Add(new JValue(val.Name));
            }

            return list;
        }

        public void Clear()
        {
            Values.Clear();
        }

        public int FindValue(string value)
        {
            int i = 0;

            foreach (var val in Values)
            {
                if (val.Name == value)
                    return i;

                i++;
            }

            return -1;
        }

        /// <summary>
        /// A duplicate name is refused and returns false. A new value triggers the emptiness check
        /// again, and if no default was chosen yet the first value becomes the default.
        /// </summary>
        public bool AddValue(string value)
        {
            var index = FindValue(value);

            if (index == -1)
            {
                Values.Add(new EnumerationValue(value, this));
                DetermineEnumValidity();

                if (SelectedDefault == null)
                    SelectedDefault = Values[0];

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removing the default moves it to the first remaining value, or to null when the list is
        /// now empty; validity is checked again after the removal.
        /// </summary>
        public void RemoveValue(EnumerationValue value)
        {
            var wasSelected = value == SelectedDefault;

            Values.Remove(value);

            if (wasSelected)
            {
                SelectedDefault = Values.Count > 0 ? Values[0] : null;
            }

            DetermineEnumValidity();
        }

        /// <summary>
        /// Collects every value name except ignoredValue, with repeated names stored once.
        /// </summary>
        public HashSet<string> ValueSet(string ignoredValue)
        {
            var set = new HashSet<string>();

            foreach (var value in Values)
            {
                if (value.Name != ignoredValue && !set.Contains(value.Name))
                    set.Add(value.Name);
            }

            return set;
        }

        /// <summary>
        /// The validator checks a value's name against this list using ValidateEnumName, so the
        /// rule follows CurrentType.
        /// </summary>
        public DdeNameValidator EnumNameValidator(EnumerationValue value)
        {
            return new DdeNameValidator(Values, value, ValidateEnumName);
        }

        /// <summary>
        /// Raises IsValid and notifies the parent, for use when a single value's validity changes.
        /// </summary>
        public void ValueValidityChanged()
        {
            OnPropertyChanged("IsValid");
            parent.ChildValidityChanged();
        }

        /// <summary>
        /// Checks each value's own name again first, then the list-level emptiness rule.
        /// </summary>
        public void Revalidate()
        {
            foreach (var val in Values)
            {
                val.Revalidate();
            }

            DetermineEnumValidity();
        }

        /// <summary>
        /// As in the element list, oldState is true only when validity flips: an empty list with no
        /// previous error, or a non-empty list with an error showing. Only then are IsValid and the
        /// parent notified.
        /// </summary>
        void DetermineEnumValidity()
        {
            bool oldState = false;

            if (Values.Count == 0)
            {
                oldState = String.IsNullOrEmpty(ErrorText);
                ErrorText = I18N.String(I18N.DdeValidationThereMustBeAtLeastOneEnum);
            }
            else
            {
                oldState = !String.IsNullOrEmpty(ErrorText);
                ErrorText = "";
            }

            if (oldState)
            {
                OnPropertyChanged("IsValid");
                parent.ChildValidityChanged();
            }
        }

        /// <summary>
        /// Picks the rule by an exact match on the type label; any other label, including null,
        /// returns null.
        /// </summary>
        public string ValidateEnumName(string token, HashSet<string> names)
        {
            if (CurrentType == "string enum")
            {
                return Validation.ValidateEnumString(token, names);
            }
            else if (CurrentType == "integer enum")
            {
                return Validation.ValidateEnumInt(token, names);
            }
            else if (CurrentType == "number enum")
            {
                return Validation.ValidateEnumNum(token, names);
            }
            else
            {
                return null;
            }
        }
    }
}
