/*
 * Toggle icon button view model holding a bool Value that is derived from the data value through
 * HandleEnumValueUpdated, with primary and secondary icon names taken from the element properties.
 * Pressing flips Value locally first and then sends the new state through SetEnumUpdate. Later
 * data updates overwrite Value with the derived state again.
 */
using Talratix.Model;
using System;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    class IconToggleButtonVM : WidgetVM, IIconToggleButton
    {
        private IconToggleButtonElementProperties CastElementProperties
        {
            get { return (IconToggleButtonElementProperties)element.ElementProperties; }
        }

        public string PrimaryIcon
        {
            get { return CastElementProperties.PrimaryIconName; }
        }

        public string SecondaryIcon
        {
            get { return CastElementProperties.SecondaryIconName; }
        }

        /// <summary>
        /// Backing field; it is false until the constructor sets it.
        /// </summary>
        private bool value;

        public bool Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
        public IconToggleButtonVM(Model.InterfaceElement element, Model.Mapper mapper) : base(element, mapper)
        {
            // When the data value cannot be converted and throws InvalidCastException or
            // NullReferenceException, the button starts as off; any other exception still
            // propagates.
            try
            {
                Value = HandleEnumValueUpdated();
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is NullReferenceException)
            {
                Value = false;
            }
        }

        /// <summary>
        /// Invokes the action to update this button toggles its value.
        /// </summary>
        public void InvokeAction()
        {
            // Flipping first updates the bound view at once, before the new state is sent.
            Value = !Value;
            SetEnumUpdate(Value);
        }

        protected override void HandleValueUpdated()
        {
            // Unlike the constructor, this call is not wrapped, so conversion exceptions propagate
            // from later updates.
            Value = HandleEnumValueUpdated();
        }

    }
}
