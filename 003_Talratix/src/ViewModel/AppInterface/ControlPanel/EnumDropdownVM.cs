/*
 * Dropdown view model that turns the action's enum constants into typed choices, as long, double
 * or string by the action's data type, and holds the selected choice in Value. HandleUpdate sends
 * the selection through UISetValue. Incoming data updates replace the selection through the same
 * Value setter, which coerces the value to the action's type, so a user choice and a data update
 * end up stored the same way.
 */
using Talratix.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    class EnumDropdownVM : WidgetVM, IEnumDropdown
    {
        /// <summary>
        /// Holds a long, a double, a string or null, matching the element type of Values.
        /// </summary>
        private object value;

        public object Value
        {
            get
            {
                return value;
            }
            set
            {
                // Null input stores null without reaching the parsing switch.
                if(value != null)
                {
                    try
                    {
                        switch (Action.GetDataType()){
                            case MapperAction.ValueDataType.Integer:
                                // Integer values are parsed as long here so that they match the
                                // long entries held in Values.
                                this.value = long.Parse(value.ToString());
                                break;
                            case MapperAction.ValueDataType.Number:
                                this.value = double.Parse(value.ToString());
                                break;
                            case MapperAction.ValueDataType.String: 
                                this.value = value.ToString();
                                break;
                            // Any other data type is kept as its string form.
                            default:this.value = value.ToString();
                                break;
                        }
                    }
                   catch (FormatException)
                    {
                        this.value = null;
                    }
                }
                else
                {
                    this.value = null;
                }

                // Raised on every set, even when the stored value did not change or became null.
                OnPropertyChanged(nameof(Value));

            }
        }
        /// <summary>
        /// Filled once in the constructor, and never refilled if the enum constants change later.
        /// </summary>
        public ObservableCollection<object> Values { get; } = new ObservableCollection<object>();

        public int TextSize { get { return CastElementProperties.TextSize; } }

        private EnumDropdownElementProperties CastElementProperties
        {
            get { return (EnumDropdownElementProperties)element.ElementProperties; }
        }

        public EnumDropdownVM(InterfaceElement element, Model.Mapper mapper) : base(element, mapper)
        {
            // Constants that fail to parse are skipped, so Values can hold fewer entries than
            // EnumConstants; for an Integer action "1.5" fails long.TryParse and is dropped.
            foreach (string enumVal in Action.ValueConstraint.EnumConstants)
            {
                if (Action.GetDataType() == MapperAction.ValueDataType.Integer)
                {
                    long val;
                    if (long.TryParse(enumVal, out val))
                    {
                        Values.Add(val);
                    }
                }
                else if (Action.GetDataType() == MapperAction.ValueDataType.Number)
                {
                    double val;
                    if (double.TryParse(enumVal, out val))
                    {
                        Values.Add(val);
                    }
                }
                else
                {
                    Values.Add(enumVal);
                }
            }

            // The first selection is none when there are no choices, the current raw value when it
            // is one of the choices, and otherwise the first choice.
            if (Values.Count < 1)
            {
                Value = null;
            }
            else if (Values.Contains(DataValue.RawValue!=null ? DataValue.RawValue : null))
            {
                Value = DataValue.RawValue;
            }
            else
            {
                Value = Values[0];
            }
        }

        /// <summary>
        /// Invokes the action to update to the value the user selected.
        /// </summary>
        public void HandleUpdate()
        {
                // Value may be null here if parsing failed or no choice exists.
                UISetValue(Value );
        }

        protected override void HandleValueUpdated()
        {
            // Goes through the setter so the incoming raw value is coerced the same way a user
            // choice is.
            Value = DataValue.RawValue;
        }

        public override string ToString()
        {
            // Every instance returns an empty string.
            return "";
        }

    }
}
