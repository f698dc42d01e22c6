using Android.App;
using Android.Content;
using Android.Graphics;

namespace Talratix.Droid.TimeDurationPicker.Dialogs
{
    /// <summary>
    /// Alert dialog around a TimeDurationPicker; OK hands the entered duration, capped at the
    /// maximum, to the listener. Cancel hands nothing on.
    /// </summary>
    public class TimeDurationPickerDialog : AlertDialog
    {
        public interface OnDurationSetListener
        {
            void OnDurationSet(Views.TimeDurationPicker view, long duration);
        }

        private readonly OnDurationSetListener _listener;
        private readonly Views.TimeDurationPicker _picker;
        private readonly long _maxDuration;

        public TimeDurationPickerDialog(Context context, OnDurationSetListener listener, long duration, Color accentColor, Color textColor, long maxDuration, int timeUnits) : base(context)
        {
            _listener = listener;
            _maxDuration = maxDuration;

            _picker = new Views.TimeDurationPicker(context) { TimeUnits = timeUnits };
            _picker.SetDuration(duration);
            _picker.SetTextColor(textColor);
            SetView(_picker);

            SetButton((int) DialogButtonType.Positive, context.GetString(Android.Resource.String.Ok), (sender, args) =>
            {
                // A typed duration above the maximum (for example 99:99:99) is cut to the maximum.
                var picked = _maxDuration > 0 && _picker.Duration > _maxDuration ? _maxDuration : _picker.Duration;
                _listener?.OnDurationSet(_picker, picked);
            });
            SetButton((int) DialogButtonType.Negative, context.GetString(Android.Resource.String.Cancel), (sender, args) => { });
        }
    }
}
