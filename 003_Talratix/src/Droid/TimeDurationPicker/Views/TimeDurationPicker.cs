using System;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Talratix.Droid.TimeDurationPicker.Views
{
    /// <summary>
    /// Duration entry on a keypad: each digit typed enters at the right and pushes the earlier
    /// digits left through the hh:mm:ss (or hh:mm, mm:ss) fields, like a kitchen timer.
    /// </summary>
    public class TimeDurationPicker : LinearLayout
    {
        /// <summary>
        /// Values for TimeUnits: six digits for HhMmSs, four for the other two.
        /// </summary>
        public const int HhMmSs = 0;
        public const int HhMm = 1;
        public const int MmSs = 2;

        private readonly StringBuilder _input = new StringBuilder();
        private TextView _displayView;
        private int _timeUnits = HhMmSs;

        public TimeDurationPicker(Context context) : base(context)
        {
            Initialize();
        }

        public TimeDurationPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public int TimeUnits
        {
            get => _timeUnits;
            set
            {
                // Setting the units re-applies the current Duration, so the display is rebuilt for
                // the new field count.
                _timeUnits = value;
                SetDuration(Duration);
            }
        }

        /// <summary>
        /// Milliseconds. Fields are read as typed, so "90" seconds counts as 90 s.
        /// </summary>
        public long Duration
        {
            get
            {
                // Example: typed "130" in HhMmSs pads to "000130", which is 0 h, 1 min, 30 s =
                // 90000 ms.
                var digits = _input.ToString().PadLeft(InputLength, '0');
                var first = int.Parse(digits.Substring(0, 2));
                var second = int.Parse(digits.Substring(2, 2));
                // The four-digit modes have no third pair.
                var third = InputLength == 6 ? int.Parse(digits.Substring(4, 2)) : 0;
                switch (_timeUnits)
                {
                    case HhMm:
                        // The long literals make the whole sum long.
                        return first * 3600000L + second * 60000L;
                    case MmSs:
                        return first * 60000L + second * 1000L;
                    default:
                        return first * 3600000L + second * 60000L + third * 1000L;
                }
            }
        }

        private int InputLength => _timeUnits == HhMmSs ? 6 : 4;

        public void SetDuration(long millis)
        {
            var span = TimeSpan.FromMilliseconds(millis);
            // TotalHours is truncated, so partial hours drop into the minutes and seconds fields.
            var hours = (int) span.TotalHours;
            string digits;
            switch (_timeUnits)
            {
                case HhMm:
                    digits = $"{hours:00}{span.Minutes:00}";
                    break;
                case MmSs:
                    // MmSs folds hours into minutes. Example: 1 h 5 min 7 s gives "6507".
                    digits = $"{(int) span.TotalMinutes:00}{span.Seconds:00}";
                    break;
                default:
                    digits = $"{hours:00}{span.Minutes:00}{span.Seconds:00}";
                    break;
            }

            _input.Clear();
            // Leading zeros are not kept as typed digits, so the next digit still shifts in.
            _input.Append(digits.Length > InputLength ? digits.Substring(digits.Length - InputLength) : digits.TrimStart('0'));
            UpdateDisplay();
        }

        public void SetTextColor(Color color)
        {
            _displayView.SetTextColor(color);
        }

        public void PushDigit(int digit)
        {
            // A full field ignores more digits, and leading zeros are not stored.
            if (_input.Length >= InputLength || (_input.Length == 0 && digit == 0))
            {
                return;
            }

            _input.Append(digit);
            UpdateDisplay();
        }

        public void PopDigit()
        {
            if (_input.Length > 0)
            {
                // Drops the last typed digit, so the fields shift right. Example: "130" becomes
                // "13" and shows 00:00:13.
                _input.Length--;
                UpdateDisplay();
            }
        }

        public void Clear()
        {
            _input.Clear();
            UpdateDisplay();
        }

        private void Initialize()
        {
            Orientation = Orientation.Vertical;
            _displayView = new TextView(Context);
            AddView(_displayView);

            var keypad = new GridLayout(Context) { ColumnCount = 3 };
            // Keys 1 to 10 with % 10 put 0 after 9. On three columns that gives 1-9 in three rows,
            // then 0, backspace and C in the fourth.
            for (var digit = 1; digit <= 10; digit++)
            {
                // This is a fresh variable each pass, so each key's lambda keeps its own digit.
                // Capturing the loop variable would push its final value instead.
                var value = digit % 10;
                AddKey(keypad, value.ToString(), () => PushDigit(value));
            }

            AddKey(keypad, "\u232B", PopDigit);
            AddKey(keypad, "C", Clear);
            AddView(keypad);
            UpdateDisplay();
        }

        private void AddKey(ViewGroup keypad, string text, Action onClick)
        {
            var key = new Button(Context) { Text = text };
            key.Click += (sender, args) => onClick();
            keypad.AddView(key);
        }

        private void UpdateDisplay()
        {
            // Padding matches the Duration getter, so what is shown is what Duration reads.
            var digits = _input.ToString().PadLeft(InputLength, '0');
            _displayView.Text = InputLength == 6
                ? $"{digits.Substring(0, 2)}:{digits.Substring(2, 2)}:{digits.Substring(4, 2)}"
                : $"{digits.Substring(0, 2)}:{digits.Substring(2, 2)}";
        }
    }
}
