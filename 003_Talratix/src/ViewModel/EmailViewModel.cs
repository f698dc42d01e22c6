/*
 * Validates an email field: trims it, accepts an empty value only when EmptyEmailOkay, checks
 * format and length, and can reject the current user's own address.
 */
using System;

namespace Talratix.ViewModel
{
    internal class EmailViewModel : BaseStringVM
    {
        private const int MAX_LENGTH = 255;

        #region Public Properties and Bindable Properties

        public override InputTypeEnum InputType { get { return InputTypeEnum.Email; } }
        public bool EmptyEmailOkay { get; set; }
        public bool CurrentUserEmailOkay { get; set; } = true;

        #endregion

        public override void ValidationFunction(string validationValue)
        {
            // Null input leaves IsValid and ErrorText unchanged.
            if (validationValue == null)
                return;

            string newValue = validationValue.Trim();
            // The trimmed text is written back to Value, so the field shows what was validated.
            if (validationValue != newValue)
            {
                validationValue = newValue;
                Value = newValue;
            }

            // When EmptyEmailOkay is false, an empty value is judged by ValidateEmail like any
            // other.
            if ((validationValue.Length == 0) && EmptyEmailOkay)
            {
                IsValid = true;
                return;
            }

            if (!Validation.ValidateEmail(validationValue, MAX_LENGTH))
            {
                IsValid = false;
                ErrorText = I18N.Format(I18N.AcmDialogEmailValidError, MAX_LENGTH);
                return;
            }

            // String == is an exact, case-sensitive comparison, so an address that differs from
            // AppContext.CurrentUserEmail only in letter case is accepted.
            if (!this.CurrentUserEmailOkay && (validationValue == AppContext.CurrentUserEmail))
            {
                IsValid = false;
                ErrorText = I18N.Format(I18N.AcmDialogEmailCurrentUserError);
                return;
            }

            IsValid = true;
        }


    }
}
