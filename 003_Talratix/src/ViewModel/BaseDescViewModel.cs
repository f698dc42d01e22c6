/*
 * Base for view models that edit a named item's description. The name is fixed at construction,
 * while the description, its error text, its count text and its validity flag are observable
 * properties. Views call the ValidateDesc delegate with the entered text, which updates those
 * properties, and IsValid reports the outcome of the last check.
 */
using System;

namespace Talratix.ViewModel
{
    abstract class BaseDescViewModel : BaseViewModel
    {
        const int DESC_LIMIT = 512;

        public bool IsValid { get { return DescValid; } }
        public string Name { get; }

        string desc = "";
        public string Desc
        {
            get { return desc; }
            set
            {
                desc = value;
                OnPropertyChanged("Desc");
            }
        }

        string descError;
        public string DescError
        {
            get { return descError; }
            set
            {
                descError = value;
                OnPropertyChanged("DescError");
            }
        }

        string descValidText;
        public string DescValidText
        {
            get { return descValidText; }
            set
            {
                descValidText = value;
                OnPropertyChanged("DescValidText");
            }
        }

        bool descValid = true;
        public bool DescValid
        {
            get { return descValid; }
            set
            {
                descValid = value;
                OnPropertyChanged("DescValid");
            }
        }

        public Action<string> ValidateDesc { get { return this.DoValidateDesc; } }

        protected BaseDescViewModel(string name, string desc)
        {
            Desc = desc;
            Name = name;
        }

        /// <summary>
        /// Counts characters after trimming, so surrounding whitespace is ignored: "  abc  " counts
        /// as 3 and is reported as 3 of 512. Past 512 it sets the error and clears validity. Null
        /// input leaves every property as it was.
        /// </summary>
        void DoValidateDesc(string value)
        {
            if (value != null)
            {
                var numChars = value.Trim().Length;
                if (numChars > DESC_LIMIT)
                {
                    DescError = I18N.Format(I18N.AcrChildDescTooLong, DESC_LIMIT);
                    DescValid = false;
                    return;
                }
                else
                {
                    DescValid = true;
                    DescValidText = I18N.Format(I18N.AcrChildDescValid, numChars, DESC_LIMIT);
                }
            }
        }
    }
}
