/*
 * Links a horizontal or vertical seek bar in both directions to a numeric view model value that
 * moves in steps of Interval. The bar works in whole steps from 0 to (Max − Min) / Interval.
 * Dragging converts the step back to Min + step × Interval and writes it to the view model at
 * once, but HandleUpdate only runs when the user lifts the finger. A view model change moves the
 * bar while the progress listener is detached, so it is not written back.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
    class SliderView : FrameLayout, IBoundView
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly SliderVM _viewModel;

        public SliderView(Context context, SliderVM viewModel, int pixelUnit) : base(context)
        {
            _viewModel = viewModel;
            var view = _viewModel.IsHorizontal
                ? LayoutInflater.FromContext(context).Inflate(Resource.Layout.element_slider_horizontal, this)
                : LayoutInflater.FromContext(context).Inflate(Resource.Layout.element_slider_vertical, this);

            var slider = view.FindViewById<SeekBar>(Resource.Id.slider);
            slider.ProgressTintList = ColorStateList.ValueOf(Color.ParseColor(_viewModel.PrimaryColor));
            // For example, Min 0, Max 10 and Interval 0.5 give 20 steps; the cast drops any
            // fractional remainder.
            slider.Max = (int) ((_viewModel.Max - _viewModel.Min) / _viewModel.Interval);
            slider.Min = 0;

            _bindings.Add(new Binding<double, int>(_viewModel, () => _viewModel.Value)
                .WhenSourceChanges(() =>
                {
                    // Detaching the handler first keeps this programmatic change from writing back
                    // to the view model and showing a toast. Removing a handler that is not
                    // subscribed does nothing, so this also works before the handler was ever
                    // attached.
                    slider.ProgressChanged -= SliderOnProgressChanged;
                    // Floor maps a value to its step; for example, value 3.7 with Min 0 and
                    // Interval 0.5 gives step 7.
                    slider.Progress = (int) System.Math.Floor((_viewModel.Value - _viewModel.Min) / _viewModel.Interval);
                    slider.ProgressChanged += SliderOnProgressChanged;
                }));

			// The vertical layout holds a VerticalSeekBar, which has its own StopTrackingTouch
			// event, so the slider is cast to reach it.
			if (viewModel.IsHorizontal)
			{
				slider.StopTrackingTouch += (sender, args) => viewModel.HandleUpdate();
			}
			else
			{
				((VerticalSeekBar) slider).StopTrackingTouch += (sender, args) => viewModel.HandleUpdate();
			}
        }

        private void SliderOnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs args)
        {
            // This is the inverse of the step mapping: step 7 with Min 0 and Interval 0.5 gives
            // 3.5.
            _viewModel.Value = _viewModel.Min + args.Progress * _viewModel.Interval;
            Toast.MakeText(Context, _viewModel.Value.ToString(), ToastLength.Short).Show();
        }

		public void DisposeAndClearBindings()
		{
			_bindings.DetatchAndClear();
		}

		public int GetUniqueId()
		{
			return GetHashCode();
		}
    }
}
