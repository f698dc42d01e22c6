/*
 * Validates the multi-line message of a feature request and shows its own placeholder text.
 */
using System.Text.RegularExpressions;

namespace Talratix.ViewModel
{
    internal class FeatureRequestMessageViewModel : BaseStringVM
    {
        public override InputTypeEnum InputType => InputTypeEnum.TextMultiLine;

        public FeatureRequestMessageViewModel()
        {
            PlaceHolderText = I18N.String(I18N.MwRequestFeatureMessagePlaceholderText);
        }

        /// <summary>
        /// Null input leaves IsValid and ErrorText as they were. The forbidden-word check runs
        /// first, so its error wins over the length error. Text that passes both checks, within the
        /// 0 to 1000 bound given to MatchAnyCharRegex, sets IsValid true.
        /// </summary>
        public override void ValidationFunction(string value)
        {
            if (value != null)
            {
                var forbidMessage = Validation.ValidateContainsNoForbiddenWords(value);
                if (forbidMessage != null)
                {
                    IsValid = false;
                    ErrorText = I18N.Format(I18N.MwFeatureRequestForbidden, forbidMessage);
                }
                else if (!Regex.IsMatch(value, Util.MatchAnyCharRegex(0, 1000)))
                {
                    IsValid = false;
                    ErrorText = I18N.Format(I18N.MwFeatureRequestMessageLengthError, 1000);
                }
                else
                {
                    IsValid = true;
                }
            }
        }
    }
}
