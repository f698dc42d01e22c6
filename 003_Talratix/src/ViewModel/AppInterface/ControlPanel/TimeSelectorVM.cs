/*
 * Twelve-hour clock picker backed by a time of day stored as seconds since midnight.
 * HandleValueUpdated turns incoming seconds into a DateTime on today's date, and the Value setter
 * splits it into hour (1–12), minute and AM/PM selections. HandleUpdate reverses that mapping from
 * the selections, rebuilds Value and sends the result as seconds. The constructor fills hours
 * 1–12, minutes 0–59 and the two period strings, and preselects 12:00 AM.
 */
using Talratix.Model;
using JetBrains.Annotations;
using System;
using System.Collections.ObjectModel;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class TimeSelectorVM : WidgetVM, ITimeSelector
    {
        #region Properties

        /// <summary>
        /// MaxHourValue also serves as the 12-hour offset between AM and PM in the conversions
        /// below.
        /// </summary>
        private const int MaxHourValue = 12;
        private const int MinHourValue = 1;
        private const int MaxMinuteValue = 59;
        private const int MinMinuteValue = 0;

        private DateTime value;

        public DateTime Value
        {
            get => value;
            set
            {
                this.value = value;

                SetCurrentTimeBlocks();

                OnPropertyChanged("Value");
                OnPropertyChanged("StringValue");
            }
        }

        /// <summary>
        /// The "tt" designator comes from the current culture, unlike the fixed AM and PM strings
        /// in Periods.
        /// </summary>
        public string StringValue => Value.ToString("h:mm tt");

        public ObservableCollection<int> Hours { get; }
        public ObservableCollection<int> Minutes { get; }

        public const string MORNING_PERIOD_INDICATOR = "AM";
        public const string AFTERNOON_PERIOD_INDICATOR = "PM";

        public ObservableCollection<string> Periods { get; }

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

        private string currentPeriod;

        public string CurrentPeriod
        {
            get => currentPeriod;
            set
            {
                currentPeriod = value;
                OnPropertyChanged("CurrentPeriod");
            }
        }

        [DoNotNotify]
        private TimeSelectorElementProperties CastElementProperties =>
            (TimeSelectorElementProperties) element.ElementProperties;

        public int TextSize => CastElementProperties.TextSize;
        #endregion

        public TimeSelectorVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper)
        {
            Hours = new ObservableCollection<int>();
            Minutes = new ObservableCollection<int>();
            Periods = new ObservableCollection<string>
            {
                MORNING_PERIOD_INDICATOR,
                AFTERNOON_PERIOD_INDICATOR
            };

            for (int i = MinHourValue; i <= MaxHourValue; i++)
            {
                Hours.Add(i);
            }

            for (int i = MinMinuteValue; i <= MaxMinuteValue; i++)
            {
                Minutes.Add(i);
            }

            CurrentHour = MaxHourValue;
            CurrentMinute = 0;
            CurrentPeriod = MORNING_PERIOD_INDICATOR;
        }

        protected override void HandleValueUpdated()
        {
            // The seconds are added to today's midnight, so 45000 becomes 12:30 PM. A value of one
            // day or more lands on a later date, and only its time of day reaches the selections.
            Value = DateTime.Today.AddSeconds(DataValue.NumberValue);
        }

        private void SetCurrentTimeBlocks()
        {
            // Hours 12–23 are PM, where 12 stays 12 and 13 becomes 1. Hours 0–11 are AM, and
            // midnight (hour 0) is shown as 12.
            if (Value.Hour >= MaxHourValue)
            {
                CurrentHour = Value.Hour == MaxHourValue ? MaxHourValue : Value.Hour - MaxHourValue;
                CurrentPeriod = AFTERNOON_PERIOD_INDICATOR;
            } else
            {
                if (Value.Hour == 0)
                {
                    CurrentHour = MaxHourValue;
                } else
                {
                    CurrentHour = Value.Hour;
                }

                CurrentPeriod = MORNING_PERIOD_INDICATOR;
            }

            CurrentMinute = Value.Minute;
        }

        /// <summary>
        /// Inverse of SetCurrentTimeBlocks. 12 AM maps to hour 0 and other AM hours keep their
        /// number; 12 PM stays 12 and other PM hours add 12, so 3 PM gives 15.
        /// </summary>
        public void HandleUpdate()
        {
            int selectedHour;
            // Any period other than the exact AM string is handled as PM.
            if (CurrentPeriod == MORNING_PERIOD_INDICATOR)
            {
                if (CurrentHour == MaxHourValue)
                {
                    // MinHourValue - 1 is 0, which is midnight.
                    selectedHour = MinHourValue - 1;
                } else
                {
                    selectedHour = CurrentHour;
                }
            } else
            {
                if (CurrentHour == MaxHourValue)
                {
                    selectedHour = MaxHourValue;
                } else
                {
                    selectedHour = CurrentHour + MaxHourValue;
                }
            }

            Value = DateTime.Today.AddHours(selectedHour).AddMinutes(CurrentMinute);

            // Seconds since midnight come from the selections alone, so 3:30 PM gives (15 * 60 +
            // 30) * 60 = 55800.
            int seconds = (selectedHour * 60 + CurrentMinute) * 60;
            UISetValue(seconds);
        }
    }
}
