/*
 * Duration picker made of hour, minute and second selections. The constructor fills option lists
 * of 0–23, 0–59 and 0–59 and preselects 0:05:00. Incoming data is a number of seconds, turned into
 * a TimeSpan; the TimeSpan setter also splits it into the three current selections. HandleUpdate
 * rebuilds a TimeSpan from the selections and sends its whole seconds.
 */
using Talratix.Model;
using JetBrains.Annotations;
using System;
using System.Collections.ObjectModel;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class TimeDurationVM : WidgetVM, ITimeDuration
    {
        #region Properties

        private const int MaxHourValue = 23;
        private const int MinHourValue = 0;
        private const int MaxMinuteValue = 59;
        private const int MinMinuteValue = 0;
        private const int MaxSecondValue = 59;
        private const int MinSecondValue = 0;

        public long MaxDuration => 86399000L;

        public ObservableCollection<int> Hours { get; } = new ObservableCollection<int>();
        public ObservableCollection<int> Minutes { get; } = new ObservableCollection<int>();
        public ObservableCollection<int> Seconds { get; } = new ObservableCollection<int>();

        private TimeSpan value;

        public TimeSpan Value
        {
            get => value;
            set
            {
                this.value = value;

                // Days fold into hours and the total is clamped to 0–23. For example, 1 day and 2
                // hours gives 26, which is clamped to 23.
                CurrentHour = Math.Clamp(value.Hours + value.Days * 24, MinHourValue, MaxHourValue);
                CurrentMinute = value.Minutes;
                CurrentSecond = value.Seconds;

                OnPropertyChanged("Value");
                OnPropertyChanged("StringValue");
            }
        }

        /// <summary>
        /// The %h, %m and %s formats give single components without padding and leave out days, so
        /// 0:05:00 passes "0", "5" and "0" to the localized pattern.
        /// </summary>
        public string StringValue => I18N.Format(I18N.ControlPanelDurationPickerFormat, Value.ToString("%h"), Value.ToString("%m"), Value.ToString("%s"));

        private int currentHour;

        public int CurrentHour
        {
            get => currentHour;
            set
            {
                currentHour = value;
                OnPropertyChanged("CurrentHour");
            }
        }

        private int currentMinute;

        public int CurrentMinute
        {
            get => currentMinute;
            set
            {
                currentMinute = value;
                OnPropertyChanged("CurrentMinute");
            }
        }

        private int currentSecond;

        public int CurrentSecond
        {
            get => currentSecond;
            set
            {
                currentSecond = value;
                OnPropertyChanged("CurrentSecond");
            }
        }

        [DoNotNotify]
        private TimeDurationElementProperties CastElementProperties =>
            (TimeDurationElementProperties) element.ElementProperties;

        public int TextSize => CastElementProperties.TextSize;
        #endregion

        public TimeDurationVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper)
        {
            for (int i = 0; i <= MaxHourValue; i++)
            {
                Hours.Add(i);
            }

            for (int i = 0; i <= MaxMinuteValue; i++)
            {
                Minutes.Add(i);
            }

            for (int i = 0; i <= MaxSecondValue; i++)
            {
                Seconds.Add(i);
            }

            // These preselections are not copied into Value, which stays a zero TimeSpan until
            // data arrives or HandleUpdate runs.
            CurrentHour = 0;
            CurrentMinute = 5;
            CurrentSecond = 0;
        }

        protected override void HandleValueUpdated()
        {
            // The data value is taken as seconds, so 3725 becomes 1 hour, 2 minutes and 5 seconds.
            Value = TimeSpan.FromSeconds(DataValue.NumberValue);
            CurrentHour = Value.Hours + Value.Days * 24;
            CurrentMinute = Value.Minutes;
            CurrentSecond = Value.Seconds;
        }

        public void HandleUpdate()
        {
            Value = new TimeSpan(CurrentHour, CurrentMinute, CurrentSecond);
            // Sends the total as whole seconds in an int, so 1:02:05 sends 3725.
            UISetValue((int)Math.Floor(Value.TotalSeconds));
        }
    }
}
