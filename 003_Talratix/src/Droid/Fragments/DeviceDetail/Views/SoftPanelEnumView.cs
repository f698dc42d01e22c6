/*
 * Edits an enum variable with a spinner whose items are the definition's enum values as strings.
 * Value holds the selected string and is kept in step both ways. Picking an item sets Value, and a
 * new Value moves the spinner, falling back to the default or the first item when the string is
 * not in the list. SetData must run before the spinner has any items; it also binds ErrorMessage
 * to the error text.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using GalaSoft.MvvmLight.Helpers;
using AlertDialog = Android.App.AlertDialog;
using Talratix.Model;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
    class SoftPanelEnumView : BaseSoftPanelParamView
    {
        // Controls
        private Spinner _inputSpinner;
        private TextView _errorText;

        private ArrayAdapter<string> _spinnerAdapter;

        // Values
        private string _value;
        /// <summary>
        /// Stores the value's string form, with null stored as an empty string. PropertyChanged
        /// fires only when the string differs, so when the spinner reports the item that Value
        /// already holds, nothing is raised again.
        /// </summary>
        public override object Value
        {
            get { return _value; }
            set
            {
                if (!Equals(value?.ToString(), _value))
                {
                    _value = value?.ToString() ?? string.Empty; ;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public SoftPanelEnumView(Context context) : base(context)
        {
            Initialize();
        }

        public SoftPanelEnumView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.soft_panel_enum_view, this, true);

            TitleTextView = FindViewById<TextView>(Resource.Id.title_text_view);
            DescriptionTextView = FindViewById<TextView>(Resource.Id.description_text_view);
            _inputSpinner = FindViewById<Spinner>(Resource.Id.soft_panel_input_spinner);
            _errorText = FindViewById<TextView>(Resource.Id.error_text);
        }

        public override void SetData(VariableDef def, bool shouldShowTitleAndDescription, object initialValue,
                                     Fragments.Common.Abstract.BaseFragment hostFragment)
        {
            base.SetData(def, shouldShowTitleAndDescription, initialValue, hostFragment);

            // A definition without enum values throws, so this view accepts enum definitions only.
            if (def.TypeEnum != null)
            {
                _spinnerAdapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item,
                                                                 def.TypeEnum.Select(o => o.ToString()).ToList());
                _inputSpinner.Adapter = _spinnerAdapter;

                // The initial value is placed before the selection handler and Value binding are
                // attached.
                SetSpinnerValue(initialValue?.ToString(), def);

                _inputSpinner.ItemSelected += (sender, args) =>
                {
                    Value = _inputSpinner.SelectedItem.ToString();
                };

                // This binding has no target; it only runs the callback when Value changes, moving
                // the spinner to match.
                Bindings.Add(new Binding<object, object>(this, () => Value,
                                                        null, null)
                                 .WhenSourceChanges(() =>
                                 {
                                     SetSpinnerValue(Value?.ToString(), def);
                                 }));

                // Bind error message
                Bindings.Add(new Binding<object, string>(this, () => ErrorMessage,
                                                         _errorText, () => _errorText.Text)
                                 .ConvertSourceToTarget(o => o?.ToString()));
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(def), "SoftPanelEnumView requires an enum VariableDef");
            }
        }

        /// <summary>
        /// Finds the string in the adapter. GetPosition gives -1 when the string is absent, so the
        /// definition's default is tried next and then the first item. With items low and high,
        /// default high and value mid, index 1 is selected.
        /// </summary>
        void SetSpinnerValue(string newValue, VariableDef def)
        {
            int positionOfValue = _spinnerAdapter.GetPosition(newValue);
            if (positionOfValue < 0)
            {
                positionOfValue = _spinnerAdapter.GetPosition(def.StringDefaultValue);
            }

            if (positionOfValue < 0)
            {
                positionOfValue = 0;
            }

            _inputSpinner.SetSelection(positionOfValue);
        }
    }
}
