/*
 * Validates a phone number by first converting Value to an E.164-style string with North American
 * defaults, then checking that string with Validation.ValidatePhoneNumber. The null and empty
 * checks look at the value argument; the later checks work on the normalized Value.
 */
using System;
using System.Text.RegularExpressions;
namespace Talratix.ViewModel
{
	class PhoneNumberViewModel : BaseStringVM
    {

        /// <summary>
        /// One to fourteen digits with no sign. Only the final fallback of GetE164Number uses it.
        /// </summary>
        private const string VALID_NUMBER_REGEX  = "^[\\d]{1,14}$";

		public override InputTypeEnum InputType
		{
			get { return InputTypeEnum.PhoneNumber; }
		}

		public bool EmptyPhoneNumberOkay { get; set; }

		public override void ValidationFunction(string value)
		{
			if (value == null)
			{
				return;
			}

			// An empty string passes only with this flag set. Otherwise an empty Value strips to
			// "", matches no rule in GetE164Number, and is rejected.
			if (value.Length == 0 && EmptyPhoneNumberOkay)
			{
				IsValid = true;
				return;
			}

			value = GetE164Number();
			if (value == null)
			{
				IsValid = false;
				ErrorText = I18N.String(I18N.SettingsAccountInfoPhoneNumberInvalid);
				return;
			}
			if (!Validation.ValidatePhoneNumber(value))
			{
				IsValid = false;
				ErrorText = I18N.String(I18N.SettingsAccountInfoPhoneNumberInvalid);
				return;
			}

			IsValid = true;
		}

		public string GetLastFourDigits()
		{
			Validate(Value);
			if (!IsValidAndNotEmpty)
			{
				return "";
			}

			// Uses the raw Value, including any formatting; for example "(555) 123-4567" gives
			// "4567".
			return Value?.Substring(Value.Length - 4);
		}

		private static string GetStrippedNumber(string number)
		{
			return number?.Replace("(", "")?.Replace(")", "")?.Replace(" ", "")?.Replace("-", "");
		}

		public string GetE164Number()
		{
			if(Value == null)
			{
				return null;
			}

			var strippedNumber = GetStrippedNumber(Value);

			// For example "(555) 123-4567" strips to ten digits and becomes "+15551234567", and
			// "1-555-123-4567" becomes "+15551234567" through the eleven-digit rule.
			if (strippedNumber.Length == 10)
			{
				return "+1" + strippedNumber;
			}

			if (strippedNumber.StartsWith("+1") && strippedNumber.Length == 12)
			{
				return strippedNumber;
			}

			if (strippedNumber.StartsWith("1") && strippedNumber.Length == 11)
			{
				return "+" + strippedNumber;
			}

			// if the number starts with + sign, user is trying a non-US number
			if (strippedNumber.StartsWith("+"))
			{
				return strippedNumber;
			}

			// if it's all numbers, allow it, but add the + sign
			if (Regex.IsMatch(strippedNumber, VALID_NUMBER_REGEX))
			{
				return "+" + strippedNumber;
			}

			return null;
		}
	}
}
