/*
 * Accepts a code only when it is exactly six characters long; digits aren't checked, and null
 * leaves the state unchanged.
 */
using System;

namespace Talratix.ViewModel
{
	class VerificationCodeViewModel : BaseStringVM
    {
		public override InputTypeEnum InputType
		{
			get { return InputTypeEnum.Number; }
		}

		public override void ValidationFunction(string value)
		{
			if (value == null)
			{
				return;
			}

			if (value.Length != 6)
			{
				IsValid = false;
				ErrorText = I18N.String(I18N.ChangePasswordVerificationCodeInvalid);
				return;
			}

			IsValid = true;
		}

	}
}
