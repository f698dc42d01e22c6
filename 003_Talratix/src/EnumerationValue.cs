namespace Talratix
{
    /// <summary>
    /// One value of an enum in the device-definition editor. Its name is checked by the enum's
    /// rules (by the enum type) and must differ from the other values.
    /// </summary>
    internal class EnumerationValue : BaseObservable, IDdeNamedItem
    {
        private readonly DdeEnum parent;
        private string name;
        private bool isNameValid = true;
        private string nameErrorText;
        private bool nameHasBeenNormalized;

        public EnumerationValue(string name, DdeEnum parent)
        {
            this.name = name;
            this.parent = parent;
        }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// Every change is passed on to the enum, which recomputes its own validity.
        /// </summary>
        public bool IsNameValid
        {
            get { return isNameValid; }
            set { isNameValid = value; OnPropertyChanged("IsNameValid"); parent.ValueValidityChanged(); }
        }

        public string NameErrorText
        {
            get { return nameErrorText; }
            set { nameErrorText = value; OnPropertyChanged("NameErrorText"); }
        }

        public bool NameHasBeenNormalized
        {
            get { return nameHasBeenNormalized; }
            set { nameHasBeenNormalized = value; OnPropertyChanged("NameHasBeenNormalized"); }
        }

        public void MarkNameDuplicate()
        {
            IsNameValid = false;
            NameErrorText = I18N.String(I18N.DdeValidationEnumItemMustBeUnique);
        }

        /// <summary>
        /// Checks the name again against the enum's rules and its other values.
        /// </summary>
        public void Revalidate()
        {
            var trimmed = (Name ?? "").Trim();
            var error = parent.ValidateEnumName(trimmed, parent.ValueSet(Name));
            IsNameValid = error == null;
            NameErrorText = error;
        }
    }
}
