/*
 * Shows a time-span view model value as an outlined button with an edit icon, and the button's
 * text follows the view model's formatted string. Tapping it opens a duration picker dialog that
 * starts at the current value and is capped at the view model's maximum. The dialog reports back
 * through OnDurationSet, which writes the chosen milliseconds to the view model and then calls
 * HandleUpdate.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.TimeDurationPicker.Dialogs;
using Talratix.Droid.TimeDurationPicker.Views;
using Talratix.Droid.Utils;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;
using Top.Defaults.Drawabletoolbox;
using Math = System.Math;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
    class DurationPickerView : Button, IBoundView, TimeDurationPickerDialog.OnDurationSetListener
	{
		private readonly List<Binding> _bindings = new List<Binding>();
		private readonly TimeDurationVM _viewModel;

		public DurationPickerView(Context context, TimeDurationVM viewModel, int pixelUnit) : base(context)
		{
			_viewModel = viewModel;

			SetAllCaps(false);
			Background = new DrawableBuilder().Rectangle().SolidColor((int) Color.Transparent).StrokeColor(Context.GetColor(Resource.Color.gray30)).StrokeWidth(pixelUnit).CornerRadius(6 * pixelUnit).Build();
			SetCompoundDrawablesWithIntrinsicBounds(null, null, Context.GetDrawable(Resource.Mipmap.ic_edit_light16), null);

			// StringValue is parsed as HTML in compact mode, so any markup in it renders as styled
			// text rather than as literal tags.
			_bindings.Add(new Binding<string, Java.Lang.ICharSequence>(viewModel, () => viewModel.StringValue, this, () => TextFormatted).ConvertSourceToTarget(text => UiUtil.FromHtml(text, FromHtmlOptions.ModeCompact)));

			SetTextAppearance(Resource.Style.TalratixBody);
			TextSize = viewModel.TextSize;

			// The dialog takes a long, so the current value is floored to whole milliseconds; for
			// example, 1500.4 ms becomes 1500.
			Click += (sender, args) => new TimeDurationPickerDialog(Context, this, (long) Math.Floor(viewModel.Value.TotalMilliseconds), UiUtil.GetCompatColor(Context, Resource.Color.blue50), Color.White, viewModel.MaxDuration, 0).Show();
		}

		public void DisposeAndClearBindings()
		{
			_bindings.DetatchAndClear();
		}

		public int GetUniqueId()
		{
			return GetHashCode();
		}

		public void OnDurationSet(TimeDurationPicker.Views.TimeDurationPicker view, long duration)
		{
			// Value is assigned before HandleUpdate so that the update handler sees the newly
			// picked duration.
			_viewModel.Value = System.TimeSpan.FromMilliseconds(duration);
			_viewModel.HandleUpdate();
		}
	}
}
