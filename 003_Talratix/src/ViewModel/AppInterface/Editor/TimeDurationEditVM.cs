/*
 * Backs the layout editor's duration-picker widget. The only persisted setting is the text size in
 * TimeDurationElementProperties. Hour, minute and second are preview values held in this view
 * model and set to 0:05:00 by the constructor. The other text-page members are stubs. Their
 * getters return null or Regular, and their setters throw NotSupportedException to match the false
 * Show flags.
 */
using System;
using Talratix.Model;
using static Talratix.Model.InterfaceElement;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class TimeDurationEditVM : WidgetEditVM, ITimeDuration, ITextPageElement
    {
        /// <summary>
        /// Preview-only parts of the shown duration; none is copied into the element properties and
        /// the setters do not range-check them.
        /// </summary>
        private int currentHour;
        private int currentMinute;
        private int currentSecond;

        public override string FriendlyTypeName => WidgetInfo.DurationPicker.DisplayName;
        public override string Description => WidgetInfo.DurationPicker.Description;
        protected override double MinHeight => 28;
        protected override double MinWidth => 80;

        public int CurrentHour
        {
            get => currentHour;
            set
            {
                currentHour = value;
                OnPropertyChanged(nameof(CurrentHour));
            }
        }

        public int CurrentMinute
        {
            get => currentMinute;
            set
            {
                currentMinute = value;
                OnPropertyChanged(nameof(CurrentMinute));
            }
        }

        public int CurrentSecond
        {
            get => currentSecond;
            set
            {
                currentSecond = value;
                OnPropertyChanged(nameof(CurrentSecond));
            }
        }

        TimeDurationElementProperties CastElementProperties => (TimeDurationElementProperties)element.ElementProperties;

        #region ViewModel Display
        public string TextLabel => "";
        public bool ShowText => false;
        public bool ShowTextColor => false;
        public bool ShowTextSize => true;
        public bool ShowTextWeight => false;
        /// <summary>
        /// Throwing setters back the false Show flags: the text page must not write Text, TextColor
        /// or TextWeight for this widget.
        /// </summary>
        public string Text { get => null; set => throw new NotSupportedException(); }
        public string TextColor { get => null; set => throw new NotSupportedException(); }
        public TextWeightType TextWeight { get => TextWeightType.Regular; set => throw new NotSupportedException(); }
        /// <summary>
        /// The one persisted text setting, read and written through TimeDurationElementProperties
        /// on every access.
        /// </summary>
        public int TextSize
        {
            get => CastElementProperties.TextSize;
            set
            {
                CastElementProperties.TextSize = value;
                OnPropertyChanged(nameof(TextSize));
            }
        }
        public bool ShowTextAlignment => false;
        /// <summary>
        /// Auto-properties not stored in the element; ShowTextAlignment is false, so they go unused
        /// by the page.
        /// </summary>
        public VertTextAlignment VerticalTextAlignment { get; set; }
        public HorizTextAlignment HorizontalTextAlignment { get; set; }
        #endregion

        public TimeDurationEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
           : base(element, action, positionValidationFunc)
        {
            // Set through the setters, so the preview starts at 0 h 5 min 0 s with a notification
            // for each part.
            CurrentHour = 0;
            CurrentMinute = 5;
            CurrentSecond = 0;
        }

        /// <summary>
        /// Empty body; calling it changes nothing here.
        /// </summary>
        public void HandleUpdate()
        {
        }
    }
}
