using Android.App;
using Android.Content;
using Android.Graphics;
using Talratix.Droid.TimeDurationPicker.Dialogs;
using Talratix.Droid.TimeDurationPicker.Views;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// The control panel's duration widget: digits typed on the picker, OK hands the duration to
    /// the widget, capped at the widget's maximum.
    /// </summary>
    public class TimeDurationPickerDialogTests
    {
        private sealed class Listener : TimeDurationPickerDialog.OnDurationSetListener
        {
            /// <summary>
            /// Null until OK is pressed.
            /// </summary>
            public long? Duration;

            public void OnDurationSet(TimeDurationPicker view, long duration) => Duration = duration;
        }

        [Theory]
        [InlineData(new[] { 1, 3, 0, 5, 0, 0 }, 47100000L)]
        [InlineData(new[] { 9, 9, 9, 9, 9, 9 }, 86399000L)]
        public void OkHandsOnTheTypedDurationCappedAtTheMaximum(int[] digits, long expected)
        {
            var listener = new Listener();
            var dialog = new TimeDurationPickerDialog(new Activity(), listener, 0, Color.Blue, Color.White, 86399000L, TimeDurationPicker.HhMmSs);
            var picker = (TimeDurationPicker) dialog.View;
            foreach (var digit in digits)
            {
                picker.PushDigit(digit);
            }

            dialog.GetButton(DialogButtonType.Positive).PerformClick();

            Assert.Equal(expected, listener.Duration);
        }
    }
}
