/*
 * Validates the single-line title of a feature request and shows its own placeholder text.
 */
using System.Text.RegularExpressions;

namespace Talratix.ViewModel
{
    internal class FeatureRequestTitleViewModel : BaseStringVM
    {
        public override InputTypeEnum InputType => InputTypeEnum.TextTitle;

        public FeatureRequestTitleViewModel()
        {
            PlaceHolderText = I18N.String(I18N.MwRequestFeatureTitlePlaceholderText);
        }

        /// <summary>
        /// Null input leaves IsValid and ErrorText as they were. Forbidden words are checked first,
        /// so that error wins over the length error. Text that passes both checks, within the 0 to
        /// 256 bound given to MatchAnyCharRegex, sets IsValid true.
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
                else if (!Regex.IsMatch(value, Util.MatchAnyCharRegex(0, 256)))
                {
                    IsValid = false;
                    ErrorText = I18N.Format(I18N.MwFeatureRequestTitleLengthError, 256);
                }
                else
                {
                    IsValid = true;
                }
            }
        }
    }
}
