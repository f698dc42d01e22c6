using Android.Content;
using Android.Views;
using Android.Widget;
using Talratix.ViewModel.AppInterface.ControlPanel;
using Math = System.Math;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views.Joysticks
{
    /// <summary>
    /// One-axis joystick: a horizontal or vertical bar from Min to Max whose position is sent to
    /// the view model while it moves, and which springs back to Snap when released.
    /// </summary>
    internal class OneDJoystickView : FrameLayout
    {
        private const int Steps = 100;

        private readonly Joystick1DVM _viewModel;
        private readonly SeekBar _seekBar;

        public OneDJoystickView(Context context, Joystick1DVM viewModel) : base(context)
        {
            _viewModel = viewModel;

            _seekBar = viewModel.IsVertical ? new VerticalSeekBar(context) : new SeekBar(context);
            _seekBar.Max = Steps;
            _seekBar.Progress = ToProgress(_viewModel.Snap);

            _seekBar.ProgressChanged += (sender, args) => _viewModel.HandleUpdate(ToValue(args.Progress));
            if (_seekBar is VerticalSeekBar verticalSeekBar)
            {
                verticalSeekBar.StopTrackingTouch += (sender, args) => SnapBack();
            }
            else
            {
                _seekBar.StopTrackingTouch += (sender, args) => SnapBack();
            }

            AddView(_seekBar, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        private void SnapBack()
        {
            // Setting the bar raises ProgressChanged, which sends the snap value.
            _seekBar.Progress = ToProgress(_viewModel.Snap);
        }

        private double ToValue(int progress)
        {
            // 100 steps over the range: Min -100 and Max 100 give 2 per step.
            return _viewModel.Min + progress * (_viewModel.Max - _viewModel.Min) / Steps;
        }

        private int ToProgress(double value)
        {
            return (int) Math.Round((value - _viewModel.Min) * Steps / (_viewModel.Max - _viewModel.Min));
        }
    }
}
