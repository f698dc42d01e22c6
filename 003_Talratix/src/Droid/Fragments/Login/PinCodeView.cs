/*
 * Builds a six-digit code entry in which six visible boxes only display characters and a hidden
 * EditText receives the actual typing. Focusing any box moves focus to the hidden field and opens
 * the keyboard. Each change in the hidden field is copied into the Text property, which raises
 * PropertyChanged, and is spread one character per box. Once six characters have been entered the
 * keyboard is hidden.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Annotations;
using Talratix.Droid.Utils;

namespace Talratix.Droid.Fragments.Login
{
    public class PinCodeView : FrameLayout, View.IOnFocusChangeListener, Android.Runtime.IJavaObject, IDisposable, View.IOnKeyListener, INotifyPropertyChanged
    {
        private EditText _authCode0;
        private EditText _authCode1;
        private EditText _authCode2;
        private EditText _authCode3;
        private EditText _authCode4;
        private EditText _authCode5;
        private EditText _hiddenEditText;

        private string _text;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get => _text;
            // The setter is private, so Text changes only through the hidden field's text-change
            // handler, and each change raises PropertyChanged for "Text".
            private set
            {
                _text = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both constructors take attributes and call Initialize, so the child layout is inflated
        /// whenever the view is created from XML.
        /// </summary>
        public PinCodeView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public PinCodeView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            Inflate(Context, Resource.Layout.pin_code_layout, this);

            _authCode0 = FindViewById<EditText>(Resource.Id.textOne);
            _authCode1 = FindViewById<EditText>(Resource.Id.textTwo);
            _authCode2 = FindViewById<EditText>(Resource.Id.textThree);
            _authCode3 = FindViewById<EditText>(Resource.Id.textFour);
            _authCode4 = FindViewById<EditText>(Resource.Id.textFive);
            _authCode5 = FindViewById<EditText>(Resource.Id.textSix);
            _hiddenEditText = FindViewById<EditText>(Resource.Id.hiddenEditText);

            // The hidden field is the sole input source; its TextChanged event feeds both Text and
            // the six display boxes.
            _hiddenEditText.TextChanged += HiddenEditTextOnTextChanged;

            // This instance is the focus listener and the key listener for every box, so a tap on
            // any box is redirected.
            _authCode0.OnFocusChangeListener = this;
            _authCode1.OnFocusChangeListener = this;
            _authCode2.OnFocusChangeListener = this;
            _authCode3.OnFocusChangeListener = this;
            _authCode4.OnFocusChangeListener = this;
            _authCode5.OnFocusChangeListener = this;

            _authCode0.SetOnKeyListener(this);
            _authCode1.SetOnKeyListener(this);
            _authCode2.SetOnKeyListener(this);
            _authCode3.SetOnKeyListener(this);
            _authCode4.SetOnKeyListener(this);
            _authCode5.SetOnKeyListener(this);
        }

        public void OnFocusChange(View v, bool hasFocus)
        {
            if (hasFocus)
            {
                switch (v.Id)
                {
                    case Resource.Id.textOne:
                    case Resource.Id.textTwo:
                    case Resource.Id.textThree:
                    case Resource.Id.textFour:
                    case Resource.Id.textFive:
                    case Resource.Id.textSix:
                        // Focus goes to the hidden field so typing always lands there, whichever
                        // box was tapped. Any other id throws, because Initialize sets this
                        // listener only on the six boxes.
                        _hiddenEditText.RequestFocus();
                        UiUtil.ShowSoftKeyboard(Context, _hiddenEditText);
                        break;
                    default:
                        throw new ArgumentException("Invalid switch statement input");
                }
            }
        }

        public bool OnKey(View v, Keycode keyCode, KeyEvent e)
        {
            // Returning false leaves every key event unconsumed, so normal key handling continues.
            return false;
        }

        private void HiddenEditTextOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            var text = textChangedEventArgs.Text.ToString();
            char [] characters = text.ToCharArray();

            Text = text;
            // Each box shows the character at its own index or is cleared. For "42", boxes 0 and 1
            // show 4 and 2, and boxes 2 to 5 are emptied. Characters past the sixth stay in Text
            // but are not displayed.
            _authCode0.Text = text.Length > 0 ? $"{characters[0]}" : string.Empty;
            _authCode1.Text = text.Length > 1 ? $"{characters[1]}" : string.Empty;
            _authCode2.Text = text.Length > 2 ? $"{characters[2]}" : string.Empty;
            _authCode3.Text = text.Length > 3 ? $"{characters[3]}" : string.Empty;
            _authCode4.Text = text.Length > 4 ? $"{characters[4]}" : string.Empty;
            _authCode5.Text = text.Length > 5 ? $"{characters[5]}" : string.Empty;

            // The keyboard is hidden at six or more characters, which is when every box is filled.
            if (text.Length >= 6)
            {
                UiUtil.HideSoftKeyboard(Context, _hiddenEditText.WindowToken);
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void AfterTextChanged(IEditable s)
        {
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }
    }
}
