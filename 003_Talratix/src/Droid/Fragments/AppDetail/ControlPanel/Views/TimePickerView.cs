/*
 * Shows a time-of-day view model as an outlined button whose text is bound to the formatted
 * string. Tapping it opens the platform time picker at the view model's current hour and minute.
 * The chosen time comes back through OnTimeSet, which stores it and then calls HandleUpdate.
 */
using System.Collections.Generic;
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;
using Top.Defaults.Drawabletoolbox;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
    class TimePickerView : Button, IBoundView, TimePickerDialog.IOnTimeSetListener
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly TimeSelectorVM _viewModel;

        public TimePickerView(Context context, TimeSelectorVM viewModel, int pixelUnit) : base(context)
		{
			_viewModel = viewModel;

			Background = new DrawableBuilder().Rectangle().SolidColor((int) Color.Transparent).StrokeColor(Context.GetColor(Resource.Color.gray30)).StrokeWidth(pixelUnit).CornerRadius(6 * pixelUnit).Build();
			SetCompoundDrawablesWithIntrinsicBounds(null, null, Context.GetDrawable(Resource.Mipmap.ic_edit_light16), null);

			_bindings.Add(new Binding<string, string>(viewModel, () => viewModel.StringValue, this, () => Text));

			SetTextAppearance(Resource.Style.TalratixBody);
			TextSize = viewModel.TextSize;

			// Passing false makes the dialog show a 12-hour clock with AM/PM rather than a 24-hour
			// clock.
			Click += (sender, args) => new TimePickerDialog(Context, this, viewModel.CurrentHour, viewModel.CurrentMinute, false).Show();
		}

		public void DisposeAndClearBindings()
		{
			_bindings.DetatchAndClear();
		}

		public int GetUniqueId()
		{
			return GetHashCode();
		}

		public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
		{
			// The chosen time is stored as today's date plus the picked hour and minute, with zero
			// seconds; for example, 14 and 30 give today at 14:30.
			_viewModel.Value = DateTime.Today.AddHours(hourOfDay).AddMinutes(minute);
            _viewModel.HandleUpdate();
		}
    }
}
