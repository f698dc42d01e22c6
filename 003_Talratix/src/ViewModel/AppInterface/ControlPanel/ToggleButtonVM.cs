/*
 * Two-state button view model whose label, text size, weight and alignment switch with a boolean
 * Value. HandleEnumValueUpdated supplies Value on construction and on data updates, and
 * HandleUpdate passes Value to SetEnumUpdate. Setting Value recomputes Content, ContentTextSize
 * and ContentTextWeight. It also raises notifications for the two alignment properties, which are
 * computed from Value on every read.
 */
using System;
using Talratix.Model;
using JetBrains.Annotations;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class ToggleButtonVM : WidgetVM, IToggleButton
    {
        #region Properties

        /// <summary>
        /// The on state shows SecondaryLabel and the off state shows PrimaryLabel.
        /// </summary>
        public string OnLabel => CastElementProperties.SecondaryLabel;
        public string OffLabel => CastElementProperties.PrimaryLabel;

        private string content;

        public string Content
        {
            get => content;
            set
            {
                content = value;
                OnPropertyChanged("Content");
            }
        }

        [DoNotNotify]
        private ToggleButtonElementProperties CastElementProperties =>
            (ToggleButtonElementProperties) element.ElementProperties;

        public string PrimaryColor => CastElementProperties.PrimaryColor;
        public string TextColor => CastElementProperties.TextColor;
        public int TextSize => CastElementProperties.TextSize;
        public InterfaceElement.TextWeightType TextWeight => CastElementProperties.TextWeight;

        public string SecondaryColor => CastElementProperties.SecondaryColor;
        public string SecondaryTextColor => CastElementProperties.SecondaryTextColor;
        public int SecondaryTextSize => CastElementProperties.SecondaryTextSize;

        public InterfaceElement.TextWeightType SecondaryTextWeight => CastElementProperties.SecondaryTextWeight;

        public ToggleButtonElementProperties.Style Style => CastElementProperties.WidgetStyle;

        private bool value;

        public bool Value
        {
            get => value;
            set
            {
                this.value = value;

                // Content, size and weight are captured here, so later changes to labels or sizes
                // on the properties reach the UI only when Value is set again.
                Content = Value ? OnLabel : OffLabel;
                // The pairing here matches the labels: on uses the Secondary values, off
                // uses TextSize/TextWeight.
                ContentTextSize = Value ? SecondaryTextSize : TextSize;
                ContentTextWeight = Value ? SecondaryTextWeight : TextWeight;

                OnPropertyChanged("Value");
                // The alignment properties have no backing field and are derived from Value, so
                // they must be announced here whenever Value is set.
                OnPropertyChanged("VerticalTextAlignment");
                OnPropertyChanged("HorizontalTextAlignment");
            }
        }

        private int contentTextSize;

        public int ContentTextSize
        {
            get => contentTextSize;
            set
            {
                contentTextSize = value;
                OnPropertyChanged("ContentTextSize");
            }
        }

        private InterfaceElement.TextWeightType contentTextWeight;

        public InterfaceElement.TextWeightType ContentTextWeight
        {
            get => contentTextWeight;
            set
            {
                contentTextWeight = value;
                OnPropertyChanged("ContentTextWeight");
            }
        }

        public InterfaceElement.VertTextAlignment VerticalTextAlignment =>
            Value ? CastElementProperties.SecondaryVertTextAlignment : CastElementProperties.VertTextAlignment;

        public InterfaceElement.HorizTextAlignment HorizontalTextAlignment =>
            Value ? CastElementProperties.SecondaryHorizTextAlignment : CastElementProperties.HorizTextAlignment;

        #endregion

        public ToggleButtonVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper)
        {
            try
            {
                // If reading the enum value throws an invalid cast or a null reference, the button
                // starts in the off state.
                Value = HandleEnumValueUpdated();
            } catch (Exception e) when (e is InvalidCastException || e is NullReferenceException)
            {
                Value = false;
            }
        }

        public void HandleUpdate()
        {
            // Sends the current Value through the base class's enum mapping.
            SetEnumUpdate(Value);
        }

        protected override void HandleValueUpdated()
        {
            Value = HandleEnumValueUpdated();
        }
    }
}
