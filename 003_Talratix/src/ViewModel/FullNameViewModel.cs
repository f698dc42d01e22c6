/*
 * Validates a full name: Validation.ValidateFullName returns null when valid, or else a message
 * that becomes ErrorText.
 */
namespace Talratix.ViewModel
{
    /// <summary>
    /// A full name with associated validation.
    /// </summary>
    internal class FullNameViewModel : BaseStringVM
    {
        public override InputTypeEnum InputType => InputTypeEnum.TextName;

        /// <summary>
        /// Reached through the base Validate delegate, which the base constructor binds to this
        /// override.
        /// </summary>
        public override void ValidationFunction( string value )
        {
            string error = Validation.ValidateFullName( value );
            IsValid = error == null;
            ErrorText = error;
        }

        public FullNameViewModel()
        {
        }
    }
}
