using System;

namespace Talratix.ViewModel
{
	/// <summary>
    /// A string with associated validation.
    /// </summary>
    internal class BaseStringVM : BaseObservable
    {
		// View model is in a valid state when it is constructed.  The
		// user will not see an error until they make an edit.  Technically,
		// the view model may be in an inconsistent state, in that, the
		// contained value may be empty, yet the view model is valid.
        private bool isValid = true;
        public bool IsValid
        {
			get { return isValid; }
            set
            {
				isValid = value;
				OnPropertyChanged(nameof(IsValid));
				OnPropertyChanged(nameof(IsValidAndNotEmpty));
            }
        }

        private string val;

        /// <summary>
        /// Read by bindings to decide when a form can be submitted; an untouched empty field is
        /// valid but fails this.
        /// </summary>
        public bool IsValidAndNotEmpty => IsValid && !String.IsNullOrEmpty(Value);

        /// <summary>
        /// Value of string.
        /// </summary>
        public string Value
        {
            get { return val; }
            set
            {
                // Notifies only on real change, avoiding loops with two-way bindings; validation
                // is not run here.
                bool changed = val != value;
                val = value;
				if ( changed ) {
					OnPropertyChanged();
					OnPropertyChanged(nameof(IsValidAndNotEmpty));
				}
            }
        }

        public virtual InputTypeEnum InputType => InputTypeEnum.Text;

        private string errorText;

        /// <summary>
        /// Error text displayed when the value is not valid.
        /// </summary>
        public string ErrorText
        {
            get { return errorText; }
            set
            {
                errorText = value;
                OnPropertyChanged();
            }
        }

        private string placeholderText;

        /// <summary>
        /// Placeholder text that appears in empty fields to let the user know what it is.
        /// </summary>
        public string PlaceHolderText
        {
            get { return placeholderText; }
            set
            {
                placeholderText = value;
                OnPropertyChanged();
            }
        }

        private string validText;

        /// <summary>
        /// Valid text like "This is a valid device name" or "This is a valid email id."
        /// </summary>
        public string ValidText
        {
            get { return validText; }
            set
            {
                validText = value;
                OnPropertyChanged();
            }
        }

        private Action<string> validate; 

        /// <summary>
        /// Method to call to validate the text.  Properties IsValid and ErrorText must
        /// be set by the validator.
        /// </summary>
        public Action<string> Validate
        {
            get { return validate; }
            // Raises validity notifications so bindings re-evaluate after a validator is swapped,
            // even though IsValid itself is unchanged.
            set
            {
                validate = value; 
                OnPropertyChanged(nameof(IsValid));
				OnPropertyChanged(nameof(IsValidAndNotEmpty));
			}
        }

        private bool hasBeenNormalized;

        public bool HasBeenNormalized
        {
	        get { return hasBeenNormalized; }
	        set
	        {
		        hasBeenNormalized = value;
		        OnPropertyChanged();
	        }
        }

        public Func<string,int> Normalize { get; set; }

        /// <summary>
        /// CTOR.
        /// </summary>
        public BaseStringVM()
        {
            // By default validation goes to the virtual ValidationFunction, so subclasses only
            // need to override it.
            validate = ValidationFunction;
        }

        /// <summary>
        /// A function to validate this object.  Override this in a derived class.
        /// </summary>
        /// <param name="value">Value to validate.</param>
        public virtual void ValidationFunction( string value )
		{
		}

		/// <summary>
		/// Resets to the initial valid state; ErrorText becomes empty, not null.
		/// </summary>
		public void ClearError()
		{
			IsValid = true;
			ErrorText = string.Empty;
		}

        public enum InputTypeEnum
        {
            Text,
            TextMultiLine,
            TextTitle,
            TextName,
            Password,
            Email,
            Number, // positive integers
            DecimalNumber,
            Uri,
            PhoneNumber
        }
    }
}
