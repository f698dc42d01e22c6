/*
 * Edits a number or integer variable through a text field. When the definition gives both bounds,
 * it adds a slider and min and max labels. The text field is the hub: DoubleValue binds two-way to
 * its text, and the slider, when shown, binds two-way to the same text, so moving the slider
 * rewrites the text, which then parses back into DoubleValue. Value exposes DoubleValue as a
 * current-culture string for the shared editor code. SetData sets the keyboard type first, then
 * the bounds, default and starting text, then the unit label and the error text binding.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Talratix.Droid.Extensions;
using Talratix.ViewModel;
using Talratix.Model;
using Talratix.Droid.Views;
using GalaSoft.MvvmLight.Helpers;
using System;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
    class SoftPanelNumberView : BaseSoftPanelParamView
    {
        // Controls
        private EditText _numberInputEditText;
        private TextView _unitTextView;
        private TextView _minTextView;
        private TextView _maxTextView;
        private EnhancedSeekBar _slider;
        private TextView _errorText;

        // Values
        private double? _value;
        private double? _min;
        private double? _max;
        private double? _defaultValue;

        public override object Value
        {
            get { return DoubleValue?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty; }
            set
            {
                try
                {
                    if (value != null)
                    {
                        DoubleValue = Convert.ToDouble(value);
                    }
                    else
                    {
                        DoubleValue = null;
                    }
                }
                catch (Exception)
                {
                    DoubleValue = null;
                }
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(DoubleValue));
            }
        }

        /// <summary>
        /// Setting it raises change for both DoubleValue and Value, so listeners on either property
        /// see edits made in the text field.
        /// </summary>
        public double? DoubleValue
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(DoubleValue));
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Starting number when no value is given: the definition's default, else the minimum, else
        /// the maximum, else 0. With no default, min -10 and max 50, it gives -10. It reads
        /// _defaultValue, _min and _max, so those must be stored before it is used.
        /// </summary>
        private double DefaultValue
        {
            get
            {
                if (_defaultValue.HasValue)
                {
                    return _defaultValue.Value;
                }
                if (_min.HasValue)
                {
                    return _min.Value;
                }
                if (_max.HasValue)
                {
                    return _max.Value;
                }
                return default(double);
            }
        }

        public SoftPanelNumberView(Context context) : base(context)
        {
            Initialize();
        }

        public SoftPanelNumberView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            // The layout is inflated into this view before the lookups below.
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.soft_panel_number_view, this, true);

            TitleTextView = FindViewById<TextView>(Resource.Id.title_text_view);
            DescriptionTextView = FindViewById<TextView>(Resource.Id.description_text_view);
            _numberInputEditText = FindViewById<EditText>(Resource.Id.number_input_edit_text);
            _unitTextView = FindViewById<TextView>(Resource.Id.unit_text_view);
            _minTextView = FindViewById<TextView>(Resource.Id.min_text_view);
            _maxTextView = FindViewById<TextView>(Resource.Id.max_text_view);
            _slider = FindViewById<EnhancedSeekBar>(Resource.Id.soft_panel_seek_bar);
            _errorText = FindViewById<TextView>(Resource.Id.error_text);
        }

        public override void SetData(VariableDef def, bool shouldShowTitleAndDescription, object initialValue,
                                     Fragments.Common.Abstract.BaseFragment hostFragment)
        {
            base.SetData(def, shouldShowTitleAndDescription, initialValue, hostFragment);

            // Integers allow a sign but no decimal point, while numbers allow both. Any other type
            // throws before any field is set up.
            switch (def.Type)
            {
                case VarType.Integer:
                    _numberInputEditText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned;
                    break;
                case VarType.Number:
                    _numberInputEditText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.NumberFlagDecimal;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(def), "SoftPanelNumberView requires a number or integer VariableDef");
            }

            // Bounds, default and starting text are set up before the unit label and error
            // binding.
            SetUpInputFields(def, initialValue);

            _unitTextView.SetTextOrHide(def.Unit);

            Bindings.Add(new Binding<object, string>(this, () => ErrorMessage,
                                                     _errorText, () => _errorText.Text)
                             .ConvertSourceToTarget(o => o?.ToString()));
        }

        void SetUpInputFields(VariableDef def, object initialValue)
        {
            // In both branches, bounds and default are stored before the text is set, because
            // DefaultValue reads them when there is no initial value.
            if (def is NumberVarDef numberDef)
            {
                SetMinAndMax(numberDef);
                _defaultValue = numberDef.defaultValue;

                // With no initial value, the field starts at DefaultValue in the current culture;
                // otherwise it shows the value's own string form.
                _numberInputEditText.Text = initialValue?.ToString() ?? DefaultValue.ToString(System.Globalization.CultureInfo.CurrentCulture);

                // Two way bind the dbl value for the text
                Bindings.Add(new Binding<string, double?>(_numberInputEditText, () => _numberInputEditText.Text,
                                                          this, () => this.DoubleValue,
                                                          GalaSoft.MvvmLight.Helpers.BindingMode.TwoWay)
                                    .ConvertSourceToTarget(stringVal =>
                                    {
                                        // Text is parsed in the current culture; text that does
                                        // not parse, including an empty field, makes DoubleValue
                                        // null.
                                        if (double.TryParse(stringVal, out double doubleVal))
                                        {
                                            return doubleVal;
                                        }
                                        return null;
                                    })
                                    .ConvertTargetToSource(doubleValue => doubleValue?.ToString()));
            }
            else if (def is IntegerVarDef intDef)
            {
                _defaultValue = intDef.defaultValue;
                SetMinAndMax(intDef);

                _numberInputEditText.Text = initialValue?.ToString() ?? DefaultValue.ToString(System.Globalization.CultureInfo.CurrentCulture);

                // Two way bind the dbl value for the text
                Bindings.Add(new Binding<string, double?>(_numberInputEditText, () => _numberInputEditText.Text,
                                                          this, () => this.DoubleValue,
                                                         GalaSoft.MvvmLight.Helpers.BindingMode.TwoWay)
                                    .ConvertSourceToTarget(stringVal =>
                                    {
                                        // Parsing here accepts decimals, but DoubleValue is
                                        // written back to the text with the {0:0} format. So 3.6
                                        // shows as 4, and null shows as an empty string.
                                        if (double.TryParse(stringVal, out double doubleVal))
                                        {
                                            return doubleVal;
                                        }
                                        return null;
                                    })
                                    .ConvertTargetToSource(doubleValue => string.Format(string.Format("{0:0}", doubleValue))));
            }
        }

        /// <summary>
        /// Sets the input filter for both cases. Only when both bounds exist does it also set the
        /// labels, the slider range and the text-to-slider binding; with one bound or none, the
        /// slider and labels are hidden.
        /// </summary>
        void SetMinAndMax(NumberVarDef def)
        {
            var inputFilter = new Utils.InputFilterMinMax(Utils.InputFilterMinMax.NumberInputFIlterType.Number);
            // Each bound that is present goes into the field DefaultValue reads and into the
            // filter; an absent bound is simply not set.
            if (def.max != null)
            {
                _max = def.max;
                inputFilter.Max = _max;
            }

            if (def.min != null)
            {
                _min = def.min;
                inputFilter.Min = _min;
            }

            if (def.max != null && def.min != null)
            {
                // The 0.## format shows at most two decimals, so 12.345 appears as 12.35 and 5.0
                // as 5.
                _minTextView.SetTextOrHide(string.Format("{0:0.##}", def.min));
                _maxTextView.SetTextOrHide(string.Format("{0:0.##}", def.max));

                _slider.SetCustomRange((double)def.min.Value, (double)def.max.Value);
                _slider.Show();

                // Two way bind the double value and the slider
                Bindings.Add(new Binding<string, double>(_numberInputEditText, () => _numberInputEditText.Text,
                                                         _slider, () => _slider.Value,
                                                         GalaSoft.MvvmLight.Helpers.BindingMode.TwoWay)
                                 .ConvertSourceToTarget(stringValue =>
                                 {
                                     // Empty text moves the slider to DefaultValue, and text that
                                     // parses moves it to that number; any other text keeps the
                                     // slider where it is. A slider move writes its value back
                                     // into the text in the current culture.
                                     return string.IsNullOrEmpty(stringValue) ? DefaultValue : double.TryParse(stringValue, out double parsed) ? parsed : _slider.Value;
                                 })
                                 .ConvertTargetToSource(doubleVal => doubleVal.ToString(System.Globalization.CultureInfo.CurrentCulture)));
            }
            else
            {
                _slider.Hide();
                _maxTextView.Hide();
                _minTextView.Hide();
            }
            // SetFilters replaces the field's filter list with this single filter.
            _numberInputEditText.SetFilters(new Android.Text.IInputFilter[] { inputFilter });
        }

        void SetMinAndMax(IntegerVarDef def)
        {
            // Same steps as the number overload, with the filter in integer mode and the bound
            // labels shown with plain ToString.
            var inputFilter = new Utils.InputFilterMinMax(Utils.InputFilterMinMax.NumberInputFIlterType.Integer);
            if (def.max != null)
            {
                _max = def.max;
                inputFilter.Max = _max;
            }

            if (def.min != null)
            {
                _min = def.min;
                inputFilter.Min = _min;
            }

            if (def.max != null && def.min != null)
            {
                _maxTextView.SetTextOrHide(def.max.ToString());
                _minTextView.SetTextOrHide(def.min.ToString());

                // The slider range is the integer bounds; text typed outside the integer parse
                // keeps the slider where it is.
                _slider.SetCustomRange(def.min.Value, def.max.Value);
                _slider.Show();

                // Two way bind the double value and the slider
                Bindings.Add(new Binding<string, double>(_numberInputEditText, () => _numberInputEditText.Text,
                                                         _slider, () => _slider.Value,
                                                         GalaSoft.MvvmLight.Helpers.BindingMode.TwoWay)
                             .ConvertSourceToTarget(stringValue =>
                            {
                                // Empty text moves the slider to DefaultValue; other text is
                                // parsed with int.TryParse, and text that does not parse leaves the slider as it is.
                                return string.IsNullOrEmpty(stringValue) ? DefaultValue : int.TryParse(stringValue, out int parsed) ? parsed : _slider.Value;
                            })
                             .ConvertTargetToSource(doubleValue => string.Format(string.Format(@"{0:0}", doubleValue))));
            }
            else
            {
                _slider.Hide();
                _maxTextView.Hide();
                _minTextView.Hide();
            }
            _numberInputEditText.SetFilters(new Android.Text.IInputFilter[] { inputFilter });
        }
    }
}
