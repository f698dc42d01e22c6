/*
 * Edits a string parameter through an edit text that is two-way bound to Value, with a text view
 * bound to ErrorMessage. SetData applies an optional length cap and the initial value, and it
 * accepts only string definitions.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using GalaSoft.MvvmLight.Helpers;
using Binding = GalaSoft.MvvmLight.Helpers.Binding;
using BindingMode = GalaSoft.MvvmLight.Helpers.BindingMode;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
	class SoftPanelStringView : BaseSoftPanelParamView
	{
		private EditText _inputEditText;
		private TextView _errorText;
		private string _value;

		public override object Value
		{
			get { return _value; }
			set
			{
				// Null and non-string values become an empty string, so an int 42 is stored as "",
				// not "42".
				_value = value as string ?? string.Empty;
				OnPropertyChanged("Value");
			}
		}

		public SoftPanelStringView(Context context) : base(context)
		{
			Initialize();
		}

		public SoftPanelStringView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		private void Initialize()
		{
			LayoutInflater.FromContext(Context).Inflate(Resource.Layout.soft_panel_string_view, this, true);
			TitleTextView = FindViewById<TextView>(Resource.Id.soft_panel_view_title_textview);
			DescriptionTextView = FindViewById<TextView>(Resource.Id.soft_panel_view_description_textview);
			_inputEditText = FindViewById<EditText>(Resource.Id.soft_panel_input_edit_text);
			_errorText = FindViewById<TextView>(Resource.Id.soft_panel_error_text);
		}

		public override void SetData(Model.VariableDef def, bool shouldShowTitleAndDescription, object initialValue, BaseFragment hostFragment)
		{
			base.SetData(def, shouldShowTitleAndDescription, initialValue, hostFragment);

			if (def.Type == Model.VarType.String)
			{
				var stringVarDef = def as Model.StringVarDef;
				if (stringVarDef != null && stringVarDef.maxLength.HasValue)
				{
					// A maxLength of 10, for instance, stops input after ten characters.
					_inputEditText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(stringVarDef.maxLength.Value) });
				}

				Bindings.Add(new Binding<string, object>(_inputEditText, () => _inputEditText.Text, this, () => this.Value, BindingMode.TwoWay));
				Bindings.Add(new Binding<object, string>(this, () => this.ErrorMessage, _errorText, () => _errorText.Text, BindingMode.Default)
					.ConvertSourceToTarget(o => o?.ToString()));

				// Set after the bindings exist so the change reaches the edit text. The passed
				// value wins over the definition's default, and if both are null the setter stores
				// an empty string.
				Value = initialValue?.ToString() ?? stringVarDef?.defaultValue;
			}
			else
			{
				throw new ArgumentOutOfRangeException(nameof(def), "SoftPanelStringView requires a string VariableDef");
			}
		}
	}
}
