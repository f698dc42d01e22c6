using Android.Widget;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
	/// <summary>
	/// Lets the vertical seek bar raise the platform SeekBar touch-tracking event args under its
	/// own delegate types.
	/// </summary>
	public delegate void VerticalSeekBarStartTrackingTouchEventHandler(object sender, SeekBar.StartTrackingTouchEventArgs args);
	public delegate void VerticalSeekBarStopTrackingTouchEventHandler(object sender, SeekBar.StopTrackingTouchEventArgs args);
}
