/*
 * Presents a view model's list of values as a spinner inside an outlined frame and keeps the
 * selection and the view model value in step both ways. Values are shown by their ToString text,
 * and the current value is matched by that text, falling back to the first entry when no item
 * matches. A user selection writes the text back to the view model and calls HandleUpdate. A view
 * model change moves the spinner through SetValue, and the equality check in the ItemSelected
 * handler keeps that programmatic move from echoing back as a new update.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using static Talratix.Model.InterfaceElement;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;
using Top.Defaults.Drawabletoolbox;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
	class EnumDropdownView : FrameLayout, IBoundView
	{
		private readonly List<Binding> _bindings = new List<Binding>();
		private readonly Spinner _spinner;
		private readonly SpinnerAdapter _spinnerAdapter;

		public EnumDropdownView(Context context, EnumDropdownVM viewModel, int pixelUnit) : base(context)
		{
            Background = new DrawableBuilder().Rectangle().SolidColor((int)Color.Transparent).StrokeColor(Context.GetColor(Resource.Color.gray30)).StrokeWidth(pixelUnit).CornerRadius(6 * pixelUnit).Build();
			// Inflating with this frame as the root attaches the layout to it, so the spinner is
			// looked up in the returned view.
			var view = LayoutInflater.FromContext(context).Inflate(Resource.Layout.element_spinner, this);
			_spinner = view.FindViewById<Spinner>(Resource.Id.spinner);

			var items = viewModel.Values.Select(value => value.ToString()).ToArray();
			_spinnerAdapter = new SpinnerAdapter(context, Resource.Layout.spinner_item, Resource.Id.item_text, items, viewModel.TextSize);
			_spinner.Adapter = _spinnerAdapter;
			// A null Value passes null text here, which matches no item, so the first item is
			// selected.
			SetValue(viewModel.Value?.ToString());

			_spinner.ItemSelected += (sender, args) =>
			{
				// Selections set by the binding already match the view model value, so they are
				// skipped.
				if (_spinner.SelectedItem.ToString() == viewModel.Value?.ToString())
					return;
				// The view model receives the item's display text, not the original object from
				// Values.
				viewModel.Value = _spinner.SelectedItem.ToString();
            	viewModel.HandleUpdate();
			};

			_bindings.Add(new Binding<object, object>(viewModel, () => viewModel.Value).WhenSourceChanges(() => SetValue(viewModel.Value?.ToString())));
		}

		private void SetValue(string newValue)
		{
			// GetPosition returns -1 when the text is not among the items. That case falls back to
			// index 0, so an unknown value shows the first item instead of failing in
			// SetSelection.
			var index = _spinnerAdapter.GetPosition(newValue);
			if (index < 0)
				index = 0;

			_spinner.SetSelection(index);
		}

		public void DisposeAndClearBindings()
		{
			_bindings.DetatchAndClear();
		}

		public int GetUniqueId()
		{
			return GetHashCode();
		}

		/// <summary>
		/// Array adapter that applies the view model's text size to every row it returns, both in
		/// the closed spinner (GetView) and in the open list (GetDropDownView).
		/// </summary>
		private class SpinnerAdapter : ArrayAdapter<string>
		{
			private readonly Context _context;
			private readonly string[] _values;
			private readonly int _textSize;
			private readonly int _textViewResourceId;

			public SpinnerAdapter(Context context, int layoutResourceId, int textViewResourceId, string[] values, int textSize) : base(context, layoutResourceId, textViewResourceId, values)
			{
				_values = values;
				_context = context;
				_textSize = textSize;
				_textViewResourceId = textViewResourceId;
			}

			public override View GetDropDownView(int position, View convertView, ViewGroup parent)
			{
				var view = base.GetDropDownView(position, convertView, parent);
				// The base adapter builds or reuses the row from the given layout, so the size is
				// applied again on each call.
				var textView = view.FindViewById<TextView>(_textViewResourceId);
				textView.TextSize = _textSize;
				return view;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var view = base.GetView(position, convertView, parent);
				var textView = view.FindViewById<TextView>(_textViewResourceId);
				textView.TextSize = _textSize;
				return view;
			}
		}
	}
}
