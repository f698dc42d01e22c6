/*
 * Displays a numeric view model value as a horizontal, vertical or ring progress bar, chosen by
 * WidgetStyle. Every bar runs on a fixed scale from 0 to ProgressSteps, and the binding maps Value
 * from the view model's Min..Max range onto that scale through stepConversion. LineWeight times
 * pixelUnit sets the bar's thickness, and the primary color tints the progress.
 */
using System.Collections.Generic;
using Talratix.Droid.Common;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;
using Android.Content;
using Android.Widget;
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Top.Defaults.Drawabletoolbox;
using static Talratix.Model.ProgressBarElementProperties;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
	class ProgressBarView : FrameLayout, IBoundView
	{
		/// <summary>
		/// Resolution of the displayed bar: Min maps to 0 and Max maps to this many steps, whatever
		/// the view model's range.
		/// </summary>
		private const int ProgressSteps = 1000;

		private readonly List<Binding> _bindings = new List<Binding>();

		public ProgressBarView(Context context, ProgressBarVM viewModel, int pixelUnit) : base(context)
        {
            // Steps per unit of value. For example, Min 0 and Max 50 give 1000 / 50 = 20, so a
            // value of 12.5 maps to step 250.
            var stepConversion = ProgressSteps / (viewModel.Max - viewModel.Min);

            View progressBarSkeleton;
            // Each style inflates its own layout. All three expose the bar under the same
            // progress_bar id, which the second switch relies on.
            switch (viewModel.WidgetStyle)
            {
                case Style.Horizontal:
                    progressBarSkeleton = LayoutInflater.FromContext(context).Inflate(Resource.Layout.element_progress_bar_horizontal, this);                        
                    break;
                case Style.Vertical:
                    progressBarSkeleton = LayoutInflater.FromContext(context).Inflate(Resource.Layout.element_progress_bar_vertical, this);
                    break;
                case Style.Ring:
					progressBarSkeleton = LayoutInflater.FromContext(context).Inflate(Resource.Layout.element_progress_bar_ring, this);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

			// Horizontal and vertical bars share a standard ProgressBar and differ only in which
			// dimension the line weight sets. The ring uses a circular progress bar with its own
			// properties.
			switch (viewModel.WidgetStyle)
			{
				case Style.Horizontal:
				case Style.Vertical:
					var progressBar = progressBarSkeleton.FindViewById<ProgressBar>(Resource.Id.progress_bar);
                    var parameters = progressBar.LayoutParameters;
                    switch (viewModel.WidgetStyle)
                    {
                        case Style.Horizontal:
                            // For a horizontal bar the thickness is its height; for a vertical bar
                            // it is the width.
                            parameters.Height = viewModel.LineWeight * pixelUnit;
                         break;
                        case Style.Vertical:
                            parameters.Width = viewModel.LineWeight * pixelUnit;
                            break;
                    }
                    // Assigning LayoutParameters back makes the view lay itself out with the
                    // changed size.
                    progressBar.LayoutParameters = parameters;
					progressBar.ProgressTintList = ColorStateList.ValueOf(Color.ParseColor(viewModel.PrimaryColor));
					progressBar.Max = ProgressSteps;
					progressBar.Min = 0;

                    // The mapped value is floored to a whole step. For example, value 12.56 with a
                    // conversion of 20 gives 251.2, which is shown as 251.
                    _bindings.Add(new Binding<double, int>(viewModel, () => viewModel.Value, progressBar, () => progressBar.Progress).ConvertSourceToTarget(value => (int) Math.Floor((value - viewModel.Min) * stepConversion)));
					break;
				case Style.Ring:
					var circularProgressBar = progressBarSkeleton.FindViewById<MikhaelLopez.CircularProgressBarLib.CircularProgressBar>(Resource.Id.progress_bar);
					circularProgressBar.Color = (int)Color.ParseColor(viewModel.PrimaryColor);
					circularProgressBar.ProgressMax = ProgressSteps;
					circularProgressBar.BackgroundProgressBarWidth = viewModel.LineWeight * pixelUnit;
					// The background track and the progress arc get the same width, so both are
					// equally thick.
					circularProgressBar.ProgressBarWidth = viewModel.LineWeight * pixelUnit;
					// Uses the same mapping as the linear bars; the floored step is then widened
					// to the float Progress property.
					_bindings.Add(new Binding<double, float>(viewModel, () => viewModel.Value, circularProgressBar, () => circularProgressBar.Progress).ConvertSourceToTarget(value => (int) Math.Floor((value - viewModel.Min) * stepConversion)));
					break;
			}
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
