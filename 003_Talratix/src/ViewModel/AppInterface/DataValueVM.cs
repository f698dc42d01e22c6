/*
 * Wraps one DataValue model for binding and offers typed views of the same stored object: bool,
 * integer, number, string and raw. Every setter goes through SetValue, which runs GetValueByType
 * to coerce the input to the ValueDataType fixed at construction. The stored type therefore
 * follows the declared type, not the caller's type. The same file holds InterfaceElementVM, a thin
 * base that exposes read-only facts of an InterfaceElement.
 */
using Talratix.Model;
using System;

namespace Talratix.ViewModel.AppInterface
{

    internal class DataValueVM: BaseViewModel
    {
        private readonly DataValue model;

        public Boolean BoolValue
        {
            get
            {
                if (model.Value is Boolean)
                {
                    return (Boolean)model.Value;
                }
                else
                {
                    // A non-bool value counts as false when it is null, the string "0", a zero
                    // double, long or int, or a blank string. Anything else is true, so "2" or 5.0
                    // read as true.
                    if (model.Value == null || model.Value as string == "0" || model.Value is double d && d == 0 ||
                        model.Value is long l && l == 0 || model.Value is int i && i == 0 ||
                        model.Value is string s && string.IsNullOrWhiteSpace(s))
                    {
                        return false;
                    }

                    return true;
                }
            }
            set
            {
                SetValue(value);
            }
        }

        public long IntValue
        {
            get
            {
                int result;
                // Reads through the text form, so a stored 3.5 gives "3.5", which fails int
                // parsing and yields 0.
                return int.TryParse(model.Value.ToString(), out result) ? result : 0;
            }
            set   
            {
                SetValue(value);
            }
        }

        public double NumberValue
        {
            get
            {
                double result;
                return double.TryParse(model.Value.ToString(), out result) ? result : 0;
            }
            set
            {
                SetValue(value);
            }
        }

        public string StringValue
        {
            get
            {
                return model.Value?.ToString();
            }

            set   
            {
                SetValue(value);
            }
        }

        public Object RawValue
        {
            get
            {
                return model.Value;
            }

            set
            {
                SetValue(value);
            }
        }

        public DataValueVM(MapperAction.ValueDataType valueDataType)
        {
            // The value starts unset, and the data type chosen here drives every later conversion
            // in SetValue.
            model = new DataValue
            {
                ValueDataType = valueDataType
            };
        }

        private void SetValue(Object value)
        {
            model.Value = GetValueByType(value, model.ValueDataType);
        }

        /// <summary>
        /// For Integer, Number and String types, bools become 1/0, 1.0/0.0 or "1"/"0". Strings
        /// become a long or double when they parse, e.g. "42" with Integer gives 42L, while "4.2"
        /// with Integer stays the string "4.2". Any other combination of value and type is returned
        /// unchanged.
        /// </summary>
        public static Object GetValueByType(Object value, MapperAction.ValueDataType type)
        {
            if (value is bool booleanValue)
            {
                switch (type)
                {
                    case MapperAction.ValueDataType.Integer:
                        value = booleanValue ? 1 : 0;
                        break;
                    case MapperAction.ValueDataType.Number:
                        value = booleanValue ? 1.0 : 0.0;
                        break;
                    case MapperAction.ValueDataType.String:
                        value = booleanValue ? "1" : "0";
                        break;
                }
            }
            else if (value is string valueString)
            {
                switch (type)
                {
                    case MapperAction.ValueDataType.Integer:
                        if (long.TryParse(valueString, out var parsedLong))
                        {
                            value = parsedLong;
                        }

                        break;
                    case MapperAction.ValueDataType.Number:
                        if (double.TryParse(valueString, out var parsedDouble))
                        {
                            value = parsedDouble;
                        }

                        break;
                }
            }

            return value;
        }

        public void SetValueExternal(Object value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Returns the live model instance, so values written through it skip the type conversion
        /// in SetValue.
        /// </summary>
        public DataValue GetModel()
        {
            return model;
        }
    }

    /// <summary>
    /// Passes through the wrapped element's kind and flags, read-only. The constructor is
    /// protected, so only subclasses create instances.
    /// </summary>
    class InterfaceElementVM : ConnectedViewModel, IInterfaceElement
    {
        public InterfaceElement element { get; }
        public InterfaceElement.InterfaceKind InterfaceType => element.InterfaceType;

        public bool IsWidget => element.IsWidget;

        public bool IsMessage => element.IsMessage;

        public bool IsStaticComponent => element.IsStaticComponent;

        public InterfaceElement.StaticComponentKind StaticComponentType => element.StaticComponentType;

        protected InterfaceElementVM(InterfaceElement element)
        {
            this.element = element;
        }
    }

}
