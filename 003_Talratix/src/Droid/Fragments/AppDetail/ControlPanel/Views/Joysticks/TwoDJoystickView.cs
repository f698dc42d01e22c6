using Android.Content;
using Android.Views;
using Android.Widget;
using Talratix.ViewModel.AppInterface.ControlPanel;
using Math = System.Math;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views.Joysticks
{
    /// <summary>
    /// Two-axis joystick: the knob over its ring; each move is sent to the view model as x and y
    /// in -100 to 100, with up and right positive.
    /// </summary>
    internal class TwoDJoystickView : FrameLayout, InnerCircle2DJoystickView.IOnSmallMoveListener
    {
        private readonly Joystick2DVM _viewModel;

        public TwoDJoystickView(Context context, Joystick2DVM viewModel) : base(context)
        {
            _viewModel = viewModel;

            var outerCircle = new OuterCircle2DJoystickView(context);
            var innerCircle = new InnerCircle2DJoystickView(context);
            innerCircle.SetOnMoveListener(this);

            AddView(outerCircle, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            AddView(innerCircle, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public void OnMove(double angle, float magnitude)
        {
            // The angle runs counter-clockwise from the right, so 90 with strength 100 gives
            // x 0, y 100.
            var radians = angle * Math.PI / 180;
            var x = (int) Math.Round(magnitude * Math.Cos(radians));
            var y = (int) Math.Round(magnitude * Math.Sin(radians));
            _viewModel.HandleUpdate(x, y);
        }
    }
}
