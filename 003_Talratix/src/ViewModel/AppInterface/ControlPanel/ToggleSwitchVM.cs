/*
 * On/off switch view model. Its boolean Value is loaded through HandleEnumValueUpdated on
 * construction and on data updates, and is sent back through SetEnumUpdate when the UI calls
 * HandleUpdate. Its only styling is the primary color.
 */
using System;
using Talratix.Model;
using JetBrains.Annotations;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class ToggleSwitchVM : WidgetVM, IToggleSwitch
    {
        #region Properties

        [DoNotNotify]
        private ToggleSwitchElementProperties CastElementProperties =>
            (ToggleSwitchElementProperties) element.ElementProperties;

        private bool value;

        public bool Value
        {
            get => value;
            set
            {
                this.value = value;

                OnPropertyChanged("Value");
            }
        }

        public string PrimaryColor => CastElementProperties.PrimaryColor;

        #endregion

        public ToggleSwitchVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper)
        {
            try
            {
                // An invalid cast or a null reference during this first read leaves the switch off
                // instead of failing construction.
                Value = HandleEnumValueUpdated();
            } catch (Exception e) when (e is InvalidCastException || e is NullReferenceException)
            {
                Value = false;
            }
        }

        public void HandleUpdate()
        {
            SetEnumUpdate(Value);
        }

        protected override void HandleValueUpdated()
        {
            Value = HandleEnumValueUpdated();
        }
    }
}
