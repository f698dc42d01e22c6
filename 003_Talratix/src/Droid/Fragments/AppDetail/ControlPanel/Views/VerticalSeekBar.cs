using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
	/// <summary>
	/// Lets the vertical seek bar raise the platform SeekBar touch-tracking event args under its
	/// own delegate types.
	/// </summary>
	public delegate void VerticalSeekBarStartTrackingTouchEventHandler(object sender, SeekBar.StartTrackingTouchEventArgs args);
	public delegate void VerticalSeekBarStopTrackingTouchEventHandler(object sender, SeekBar.StopTrackingTouchEventArgs args);

	/// <summary>
	/// Seek bar turned upright: the top is Max and the bottom 0. It takes its own touches, so it
	/// raises the touch-tracking events itself.
	/// </summary>
	public class VerticalSeekBar : SeekBar
	{
		public new event VerticalSeekBarStartTrackingTouchEventHandler StartTrackingTouch;
		public new event VerticalSeekBarStopTrackingTouchEventHandler StopTrackingTouch;

		public VerticalSeekBar(Context context) : base(context)
		{
		}

		public VerticalSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public VerticalSeekBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			if (!Enabled)
			{
				return false;
			}

			switch (e.Action)
			{
				case MotionEventActions.Down:
					StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
					SetProgressFromY(e.GetY());
					break;
				case MotionEventActions.Move:
					SetProgressFromY(e.GetY());
					break;
				case MotionEventActions.Up:
					SetProgressFromY(e.GetY());
					StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
					break;
				case MotionEventActions.Cancel:
					StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
					break;
			}

			return true;
		}

		private void SetProgressFromY(float y)
		{
			if (Height <= 0)
			{
				return;
			}

			// y grows downward, so the top edge gives Max and the bottom edge 0.
			var progress = Max - (int) (Max * y / Height);
			Progress = System.Math.Max(0, System.Math.Min(Max, progress));
		}
	}
}
