using Talratix.Model;

namespace Talratix.ViewModel
{
    // Extends BaseStringVM, but the value is normalized with strings such as leading, trailing, multiple whitespace and other characters
    // that could present a poor UX if edited. 
    class NormalizedStringVM : BaseStringVM
    {
        public override InputTypeEnum InputType => InputTypeEnum.TextName;

        public NormalizedStringVM() : base()
        {
            Normalize = NormalizeText;
        }

        /// <summary>
        /// Stores the whitespace-normalized text as Value and flags HasBeenNormalized when anything
        /// changed. Returns the number of characters removed, for example 3 for "  a  b" becoming
        /// "a b".
        /// </summary>
        int NormalizeText(string text)
        {
            string trimmed = Validation.NormalizeWhitespace(text);

            if (trimmed != text)
                HasBeenNormalized = true;

            Value = trimmed;
            return text.Length - trimmed.Length;
        }
    }
}
