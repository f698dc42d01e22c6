/*
 * Validates a multi-line profile bio. Forbidden words are checked first and listed in the error,
 * then ValidateBio runs, whose error cites MAX_BIO_LENGTH. Null input leaves the state unchanged.
 */
namespace Talratix.ViewModel
{
	class UserBioViewModel : BaseStringVM
	{
		public override InputTypeEnum InputType
		{
			get { return InputTypeEnum.TextMultiLine; }
		}

		public override void ValidationFunction(string value)
		{
			if (value == null)
			{
				return;
			}

			var badWords = Validation.ValidateContainsNoForbiddenWords(value, false);
			if (badWords != null)
            {
				IsValid = false;
				ErrorText = I18N.Format(I18N.SettingsProfileBioForbidden, badWords);
				return;
			}

			if (!Validation.ValidateBio(value))
			{
				IsValid = false;
				ErrorText = I18N.Format(I18N.SettingsProfileBioLengthError, Validation.MAX_BIO_LENGTH);
				return;
			}

			IsValid = true;
		}

	}
}
