/*
 * Validates a text field against a declared data type and an optional range, and picks the input
 * keyboard from the same type. ValidationFunction resets ErrorText and IsValid, parses by type,
 * and then sets IsValid. Only parse failures set an error text; a value outside the range just
 * makes IsValid false.
 */
using Talratix.ViewModel.AppInterface.Editor;
using System;

namespace Talratix.ViewModel
{
    class TypedValueVM : BaseStringVM
    {
        public override InputTypeEnum InputType
        {
            get
            {
                // String and unknown types both fall back to the text keyboard.
                if (DataType == RowGroupVM.DataType.String)
                    return InputTypeEnum.Text;
                else if (DataType == RowGroupVM.DataType.Number)
                    return InputTypeEnum.DecimalNumber;
                else if (DataType == RowGroupVM.DataType.Integer)
                    return InputTypeEnum.Number;
                else
                    return InputTypeEnum.Text;
            }
        }

        public RowGroupVM.DataType DataType { get; set; }
        public RowGroupVM.DataConstraintType ConstraintType { get; set; }
        public double MinimumValue { get; set; }
        public double MaximumValue { get; set; }

        public TypedValueVM()
        {
            ClearError();
        }

        public override void ValidationFunction(string value)
        {
            // A null value leaves the previous validity and error text untouched.
            if (value == null)
                return;

            var newStateIsValid = false;

            // clear state variables
            ErrorText = null;
            IsValid = true;

            if (DataType == RowGroupVM.DataType.String) // string
            {
                newStateIsValid = true;
            }
            else if (DataType == RowGroupVM.DataType.Number) // floating point
            {
                double number;

                newStateIsValid = Double.TryParse(value, out number);

                if (!newStateIsValid)
                    ErrorText = I18N.String(I18N.CommonErrorEnterValidNumber);

                // Example: with Range 1 to 10, "12" parses but is above MaximumValue, so it is
                // invalid with no error text. After a failed parse number is 0, but the value is
                // already invalid.
                if (ConstraintType == RowGroupVM.DataConstraintType.Range &&
                   (number < MinimumValue || number > MaximumValue))
                    newStateIsValid = false;

            }
            else if (DataType == RowGroupVM.DataType.Integer) // integer
            {
                int number;

                newStateIsValid = Int32.TryParse(value, out number);

                // "3.5" fails Int32.TryParse, so an integer field shows the integer error text for
                // it.
                if (!newStateIsValid)
                    ErrorText = I18N.String(I18N.CommonErrorEnterValidInt);

                if (ConstraintType == RowGroupVM.DataConstraintType.Range &&
                   (number < MinimumValue || number > MaximumValue))
                    newStateIsValid = false;
            }
            else // unknown type
                newStateIsValid = true;

            IsValid = newStateIsValid;
        }

        /// <summary>
        /// No bounds are set, so MinimumValue and MaximumValue stay 0 and range checks apply only
        /// if ConstraintType is later set to Range.
        /// </summary>
        public static TypedValueVM CreateIntegerValidator()
        {
            return new TypedValueVM()
            {
                DataType = RowGroupVM.DataType.Integer
            };
        }

        public static TypedValueVM CreateNumberValidator()
        {
            return new TypedValueVM()
            {
                DataType = RowGroupVM.DataType.Number
            };
        }
    }
}
