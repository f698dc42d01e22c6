/*
 * A FrameLayout that inflates a TextInputLayout-wrapped EditText plus a normalize warning
 * TextView, and exposes its text, error and valid messages, validity and input type as bindable
 * properties. SetUpBindings connects a view model through MvvmLight bindings and takes its
 * validator and normalizer delegates. Each edit in the inner EditText raises TextChanged and
 * PropertyChanged("Text"), then runs Normalize and then Validate. Setting ErrorText, ValidText,
 * IsValid or Enabled re-runs ApplyError, which picks an error message, a success message or none,
 * always keeping the left drawable.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System.Collections.Generic;
using System.ComponentModel;
using Debug = System.Diagnostics.Debug;
using Math = Java.Lang.Math;

namespace Talratix.Droid.Common
{
    class ValidatedEditText :
        FrameLayout,
        INotifyPropertyChanged
    {
        private string _errorText;
        private string _validText;
        private bool _showNormalizeHint;
        /// <summary>
        /// Starts true so the ApplyError call at the end of Initialize shows no error before any
        /// validation has run.
        /// </summary>
        private bool _isValid = true;
        private TextInputLayout _layout;
        private EditText _input;
        /// <summary>
        /// Kept so that every ApplyError branch can put the start drawable back when it resets the
        /// compound drawables.
        /// </summary>
        private Drawable _drawableLeft;
        private Drawable _errorDrawable;
        private TextView _normalizeMessage;

        /// <summary>
        /// Forwarded from the inner EditText with this control as sender, before normalization and
        /// validation run.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;
        /// <summary>
        /// Raised only for the IME Done action, and the sender is the inner EditText rather than
        /// this control.
        /// </summary>
        public event EventHandler<EventArgs> EnterPressed;

        public string Text
        {
            get
            {
                return _input.Text;
            }
            set
            {
                // Writing the inner EditText fires Input_TextChanged, so a value pushed in by a
                // binding is normalized and validated just like typed text.
                _input.Text = value;
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                ApplyError();
            }
        }

        public string ValidText
        {
            get { return _validText; }
            set
            {
                _validText = value;
                ApplyError();
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                _isValid = value;
                ApplyError();
            }
        }

        public int MaxLines
        {
            get
            {
                return _input.MaxLines;
            }
            set
            {
                _input.SetMaxLines(value);
            }
        }

        /// <summary>
        /// Hides the base property, so only writes made through this type also update the inner
        /// EditText and refresh the message; writes through a View reference skip both.
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                EnabledChanged();
            }
        }

        public InputTypes InputType
        {
            get { return _input.InputType; }
            set
            {
                _input.InputType = value;
            }
        }

        public bool ShowNormalizeHint
        {
            get { return _showNormalizeHint; }
            set
            {
                if (value)
                {
                    _normalizeMessage.Show();
                }
                else
                {
                    _normalizeMessage.Hide();
                }
                _showNormalizeHint = value;

            }
        }

        /// <summary>
        /// Returns nothing, so a result can only reach the view through the IsValid and ErrorText
        /// bindings set up in SetUpBindings.
        /// </summary>
        public Action<string> Validator { get; set; }

        /// <summary>
        /// Raised only for "Text", which lets the TwoWay binding copy edits back into the view
        /// model.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The returned int is subtracted from the cursor position in Normalize.
        /// </summary>
        public Func<string, int> Normalizer { get; set; }


        public ValidatedEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(attrs);
        }

        public ValidatedEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(attrs);
        }

        /// <summary>
        /// An empty override stops this view and its children from saving instance state, so the
        /// text is not restored by Android and has to come back through the bindings.
        /// </summary>
        protected override void DispatchSaveInstanceState(SparseArray container)
        {

        }

        /// <summary>
        /// Value and Text are bound TwoWay and the other bindings run from view model to view only;
        /// each binding is added to the caller's list.
        /// </summary>
        public void SetUpBindings(BaseStringVM stringVm, List<Binding> bindings)
        {
            Validator = stringVm.Validate;

            bindings.Add(this.SetBinding(() => stringVm.Value, () => this.Text, BindingMode.TwoWay));
            bindings.Add(this.SetBinding(() => stringVm.ErrorText, () => this.ErrorText));
            bindings.Add(this.SetBinding(() => stringVm.ValidText, () => this.ValidText));
            bindings.Add(this.SetBinding(() => stringVm.IsValid, () => this.IsValid));

            // The normalizer and the hint binding are set only when the view model supplies a
            // Normalize delegate.
            if (stringVm.Normalize != null)
            {
                Normalizer = stringVm.Normalize;
                bindings.Add(this.SetBinding(() => stringVm.HasBeenNormalized, () => this.ShowNormalizeHint));
            }

            switch (stringVm.InputType)
            {
                case BaseStringVM.InputTypeEnum.Text:
                    InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagAutoCorrect;
                    break;
                case BaseStringVM.InputTypeEnum.TextMultiLine:
                    InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagAutoCorrect | InputTypes.TextFlagMultiLine;
                    break;
                case BaseStringVM.InputTypeEnum.TextTitle:
                    InputType = InputTypes.ClassText | InputTypes.TextFlagCapWords | InputTypes.TextFlagAutoCorrect;
                    break;
                case BaseStringVM.InputTypeEnum.TextName:
                    InputType = InputTypes.ClassText | InputTypes.TextFlagCapWords;
                    break;
                case BaseStringVM.InputTypeEnum.Password:
                    InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
                    break;
                case BaseStringVM.InputTypeEnum.Email:
                    InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
                    break;
                case BaseStringVM.InputTypeEnum.Number:
                    InputType = InputTypes.ClassNumber | InputTypes.NumberVariationNormal;
                    break;
                case BaseStringVM.InputTypeEnum.Uri:
                    InputType = InputTypes.ClassText | InputTypes.TextVariationUri;
                    break;
                case BaseStringVM.InputTypeEnum.PhoneNumber:
                    InputType = InputTypes.ClassPhone;
                    break;
                // An unknown enum value throws here, after the bindings have already been added to
                // the list.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Unlike the other overload, this always sets a normalizer, binds no ValidText and uses a
        /// fixed cap-words text type.
        /// </summary>
        public void SetUpBindings(NameEditViewModel nameEditVm, List<Binding> bindings)
        {
            Validator = nameEditVm.EditedNameValidator;
            Normalizer = nameEditVm.EditedNameNormalizer;

            bindings.Add(this.SetBinding(() => nameEditVm.HasBeenNormalized, () => this.ShowNormalizeHint));
            bindings.Add(this.SetBinding(() => nameEditVm.EditedName, () => this.Text, BindingMode.TwoWay));
            bindings.Add(this.SetBinding(() => nameEditVm.NameEditErrorText, () => this.ErrorText));
            bindings.Add(this.SetBinding(() => nameEditVm.EditedNameIsValid, () => this.IsValid));

            InputType = InputTypes.ClassText | InputTypes.TextFlagCapWords;
        }

        public void Validate()
        {
            // Does nothing when no Validator has been set.
            Validator?.Invoke(this.Text);
        }

        public void SetBackground(int resource)
        {
            _input.SetBackgroundResource(resource);
        }

        public void SetTextAppearance(int textAppearance)
        {
            _input.SetTextAppearance(textAppearance);
        }

        private void Initialize(IAttributeSet attrs)
        {
            // Passing this as root attaches the inflated children to this FrameLayout.
            var view = Inflate(Context, Resource.Layout.view_validated_edittext, this);
            _layout = view.FindViewById<TextInputLayout>(Resource.Id.TextInputLayout);
            _input = view.FindViewById<EditText>(Resource.Id.editText);
            _normalizeMessage = view.FindViewById<TextView>(Resource.Id.normalizeWarning);
            _errorDrawable = Context.GetDrawable(Resource.Drawable.ic_error_black_24dp);

            // Reads index 0 of the validatedEditText styleable; a result of 0 means no background
            // was given.
            int background = Context.ObtainStyledAttributes(attrs, Resource.Styleable.validatedEditText, 0, 0).GetResourceId(0, 0);

            if (background != 0)
            {
                SetBackground(background);
            }

            // Falls back to Int32.MaxValue when the layout gives no maxLines.
            MaxLines = attrs.GetAttributeIntValue("http://schemas.android.com/apk/res/android", "maxLines", Int32.MaxValue);
            int textAppearance = attrs.GetAttributeResourceValue("http://schemas.android.com/apk/res/android", "textAppearance", 0);
            if(textAppearance != 0)
            {
                SetTextAppearance(textAppearance);
            }

            // Only a resource reference is read here; 0 means none was found, and the hint is left
            // unset.
            int hint = attrs.GetAttributeResourceValue("http://schemas.android.com/apk/res/android", "hint", 0);

            if (hint != 0)
            {
                _input.SetHint(hint);
            }

            int drawableLeft = attrs.GetAttributeResourceValue("http://schemas.android.com/apk/res/android", "drawableLeft", 0);

            if (drawableLeft != 0)
            {
                _drawableLeft = Context.GetDrawable(drawableLeft);
                // Uses the relative (start) slot, so on right-to-left layouts the drawable appears
                // on the right.
                _input.SetCompoundDrawablesRelativeWithIntrinsicBounds(_drawableLeft, null, null, null);
                _input.CompoundDrawablePadding = Context.Resources.GetDimensionPixelSize(Resource.Dimension.smallPadding);
            }




            bool scrollHorizontally = attrs.GetAttributeBooleanValue("http://schemas.android.com/apk/res/android", "scrollHorizontally", false);
            _input.SetHorizontallyScrolling(scrollHorizontally);
            _input.TextChanged += Input_TextChanged;
            _input.EditorAction += InputOnEditorAction;

            // With the defaults (IsValid true, no ValidText, enabled) this clears any message and
            // leaves only the start drawable.
            ApplyError();

        }

        private void InputOnEditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
        {
            if (editorActionEventArgs.ActionId == ImeAction.Done)
            {
                EnterPressed?.Invoke(sender, editorActionEventArgs);
            }
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Outside listeners see the text before normalization, while Validate below sees it
            // after Normalize has run.
            TextChanged?.Invoke(this, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
            Normalize();
            Validate();
        }

        public void Normalize()
        {
            if (_input.Text == null) return;
            // Detached while normalizing so that a text change made by the Normalizer does not
            // re-enter this handler and recurse.
            _input.TextChanged -= Input_TextChanged;
            var index = _input.SelectionStart;
            if (Normalizer != null)
            {
                var changedIndex = Normalizer.Invoke(Text);
                // For example, with the cursor at 7 and a normalizer that returns 2, the cursor
                // moves to 5; a return of 9 gives -2, which the Max below clamps to 0.
                index -= changedIndex;
            }
            _input.SetSelection((int)Math.Max(0, index));
            _input.TextChanged += Input_TextChanged;
        }

        /// <summary>
        /// Uses the error drawable/text to indicate a validation error.
        /// </summary>
        private void ApplyError()
        {
            //the edittext must be enabled because of the KEYCOPY / KEYFIRE error it throws when disabled
            if (!IsValid && !string.IsNullOrWhiteSpace(ErrorText) && Enabled)
            {
                // Error case: error style, the ErrorText message and the error icon in the end
                // slot.
                _layout.SetErrorTextAppearance(Resource.Style.DeleteButton);
                _layout.Error = ErrorText;
                _input.SetCompoundDrawablesRelativeWithIntrinsicBounds(_drawableLeft, null, _errorDrawable, null);
            }
            else if (IsValid && !string.IsNullOrWhiteSpace(ValidText) && Enabled)
            {
                // Success case: the TextInputLayout error slot is reused to show ValidText in the
                // success style, with no end icon.
                _layout.SetErrorTextAppearance(Resource.Style.SuccessButton);
                _layout.Error = ValidText;
                _input.SetCompoundDrawablesRelativeWithIntrinsicBounds(_drawableLeft, null, null, null);
            }
            else if (Enabled)
            {
                // Valid with no ValidText, or invalid with a blank ErrorText: the message and the
                // end icon are cleared.
                _layout.Error = null;
                _input.SetCompoundDrawablesRelativeWithIntrinsicBounds(_drawableLeft, null, null, null);
            }
            else
            {
                // Disabled: messages are never shown, whatever the validity state.
                _layout.Error = null;
                _input.SetCompoundDrawablesRelativeWithIntrinsicBounds(_drawableLeft, null, null, null);
            }
        }

        private void EnabledChanged()
        {
            // Keeps the inner EditText in step with this control before the message is recomputed,
            // since ApplyError reads Enabled.
            _input.Enabled = Enabled;
            ApplyError();
        }
    }
}
