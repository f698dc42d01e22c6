/*
 * Backs the layout editor's time-picker widget. Text size is the only setting written to the
 * element, through TimeSelectorElementProperties. Hour, minute and period are preview state local
 * to this view model, starting at 12:00 AM. Text, TextColor and TextWeight exist only to satisfy
 * the text-page interface. Their getters return fixed values and their setters throw
 * NotSupportedException, which matches their false Show flags.
 */
using System;
using Talratix.Model;
using static Talratix.Model.InterfaceElement;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class TimeSelectorEditVM : WidgetEditVM, ITimeSelector, ITextPageElement
    {
        /// <summary>
        /// Preview-only state; none is persisted, and the setters accept any value, so hour and
        /// minute are not range-checked and the period string is not compared with AM or PM.
        /// </summary>
        private int currentHour;
        private int currentMinute;
        private string currentPeriod;

        public override string FriendlyTypeName => WidgetInfo.TimePicker.DisplayName;
        public override string Description => WidgetInfo.TimePicker.Description;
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

        public string CurrentPeriod
        {
            get => currentPeriod;
            set
            {
                currentPeriod = value;
                OnPropertyChanged(nameof(CurrentPeriod));
            }
        }

        TimeSelectorElementProperties CastElementProperties => (TimeSelectorElementProperties)element.ElementProperties;

        #region ViewModel Display
        public string TextLabel => "";
        public bool ShowText => false;
        public bool ShowTextColor => false;
        public bool ShowTextSize => true;
        public bool ShowTextWeight => false;
        /// <summary>
        /// Throwing setters pair with ShowText, ShowTextColor and ShowTextWeight being false, so
        /// the page must not write these.
        /// </summary>
        public string Text { get => null; set => throw new NotSupportedException(); }
        public string TextColor { get => null; set => throw new NotSupportedException(); }
        public TextWeightType TextWeight { get => TextWeightType.Regular; set => throw new NotSupportedException(); }
        /// <summary>
        /// Persisted in the element properties and notified on change; the cast is repeated on each
        /// access.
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
        public VertTextAlignment VerticalTextAlignment { get; set; }
        public HorizTextAlignment HorizontalTextAlignment { get; set; }
        #endregion

        public TimeSelectorEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        {
            // Set through the setters so each part raises its notification; the preview starts at
            // 12:00 with period "AM".
            CurrentHour = 12;
            CurrentMinute = 0;
            CurrentPeriod = "AM";
        }

        /// <summary>
        /// Empty body; calling it has no effect.
        /// </summary>
        public void HandleUpdate()
        {
        }
    }
}
