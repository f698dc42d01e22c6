/*
 * Validates a description against forbidden words and a 512 bound, and reports each validation to
 * a callback supplied by the owner.
 */
using Talratix.Model;
using System;
using System.Text.RegularExpressions;

namespace Talratix.ViewModel
{
    internal class SdeDescViewModel : BaseStringVM
    {
        private Action<bool> ValidityChanged { get; set; }

        public SdeDescViewModel(Action<bool> validityChanged)
        {
            ValidityChanged = validityChanged;
        }

        /// <summary>
        /// Forbidden words are checked before length, so that error takes precedence. Null input
        /// skips both checks and leaves IsValid unchanged, yet the callback still runs at the end
        /// of every call.
        /// </summary>
        public override void ValidationFunction(string value)
        {
            if (value != null)
            {
                var forbidMessage = Validation.ValidateContainsNoForbiddenWords(value);
                if (forbidMessage != null)
                {
                    IsValid = false;
                    ErrorText = I18N.Format(I18N.SdeDescForbidden, forbidMessage);
                }
                else if (!Regex.IsMatch(value, Util.MatchAnyCharRegex(0, 512)))
                {
                    IsValid = false;
                    ErrorText = I18N.Format(I18N.SdeDescLengthError, 512);
                }
                else
                {
                    IsValid = true;
                }
            }

            ValidityChanged(true);
        }
    }
}
