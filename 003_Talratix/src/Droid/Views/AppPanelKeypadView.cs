/*
 * Builds a phone-style keypad with digits 0 to 9, star and pound from an inflated grid layout.
 * Each digit button is found by a resource name built at runtime. Its tag comes from a static
 * string field on the view model, looked up by reflection. Every button shares one click handler
 * that sends its tag to the parent fragment, and one binding of its enabled state to IsEnabled.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Views
{
    class AppPanelKeypadView : GridLayout
    {
        private BaseFragment _parent;
        private AppInterfaceViewModel _viewModel;

        public AppPanelKeypadView(BaseFragment parent, AppInterfaceViewModel viewModel) : base(
            parent.Context)
        {
            var inflater =
                (LayoutInflater) parent.Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.layout_app_panel_keypad, this, true);

            _parent = parent;
            _viewModel = viewModel;

            // Covers the ten digit keys, 0 through 9. Each key's view id and tag are resolved by
            // name inside InitButton.
            for (int i = 0; i < 10; i++)
            {
                InitButton(i);
            }

            var buttonStar = FindViewById<Button>(Resource.Id.button_buttonStar);
            // The star and pound keys use fixed tags, not reflected ones, and take translated
            // labels.
            InitButton(buttonStar, I18N.String(I18N.AdpKeypadButtonStarText), "keypadButtonStar");

            var buttonPound = FindViewById<Button>(Resource.Id.button_buttonPound);
            InitButton(buttonPound, I18N.String(I18N.AdpKeypadButtonPoundText), "keypadButtonPound");
        }

        private void InitButton(int keyIndex)
        {
            // For keyIndex 3 this reads the field "KeypadButton3Key" on the view model's runtime
            // type. GetValue(null) requires that field to be static, and its string value becomes
            // the button's tag.
            var key = $"KeypadButton{keyIndex}Key";
            var binding = (string) _viewModel
                .GetType()
                .GetField(key)
                .GetValue(null);

            // For keyIndex 3 the view is found by the id name "key_3_btn", resolved in the app's
            // package. Its label is simply the digit "3".
            var btnResName = $"key_{keyIndex}_btn";
            var resId = Resources.GetIdentifier(btnResName, "id", _parent.Context.PackageName);
            var btnView = FindViewById<Button>(resId);

            InitButton(btnView, keyIndex.ToString(), binding);
        }

        private void InitButton(Button btn, string text, string tag)
        {
            btn.Text = text;
            btn.Tag = tag;
            btn.Click += OnClick;

            // The keypad enables and disables as a whole with IsEnabled, and falls back to
            // disabled when no usable source value exists.
            _parent.Bindings.Add(new Binding<bool, bool>(_viewModel,
                () => _viewModel.IsEnabled,
                btn, () => btn.Enabled,
                BindingMode.Default,
                false,
                false));
        }

        private void OnClick(object sender, EventArgs e)
        {
            var btn = sender as View;
            (_parent as IAppPanelButtonEventHandler).OnClick((string) btn.Tag);
        }
    }
}
