/*
 * Builds a control panel from an inflated layout with four labelled text buttons and four arrow
 * image buttons. Every button is wired the same way: it gets a string tag, a shared click handler,
 * and a binding that drives its enabled state from the view model's IsEnabled. A click is turned
 * into a call on the parent fragment, cast to IAppPanelButtonEventHandler, with the button's tag.
 * The bindings go into the parent fragment's Bindings list rather than being held by this view.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Serilog;
using Debug = System.Diagnostics.Debug;

namespace Talratix.Droid.Views
{
    class AppPanelDirectionalControlView : RelativeLayout
    {
        private BaseFragment _parent;
        private AppInterfaceViewModel _viewModel;

        public AppPanelDirectionalControlView(BaseFragment parent, AppInterfaceViewModel viewModel) : base(
            parent.Context)
        {
            var inflater =
                (LayoutInflater) parent.Context.GetSystemService(Context.LayoutInflaterService);
            // Passing true attaches the inflated children to this view, so the FindViewById
            // lookups below can find the buttons. It has to run before those lookups.
            inflater.Inflate(Resource.Layout.layout_app_panel_directional, this, true);

            // Both fields are read inside InitButton, so they must be set before any button is
            // initialised.
            _parent = parent;
            _viewModel = viewModel;

            var buttonA = FindViewById<Button>(Resource.Id.button_buttonA);
            InitButton(buttonA, I18N.String(I18N.AdpDirectionalButtonAText), "buttonA");

            var buttonB = FindViewById<Button>(Resource.Id.button_buttonB);
            InitButton(buttonB, I18N.String(I18N.AdpDirectionalButtonBText), "buttonB");

            var buttonC = FindViewById<Button>(Resource.Id.button_buttonC);
            InitButton(buttonC, I18N.String(I18N.AdpDirectionalButtonCText), "buttonC");

            var buttonD = FindViewById<Button>(Resource.Id.button_buttonD);
            InitButton(buttonD, I18N.String(I18N.AdpDirectionalButtonDText), "buttonD");

            var buttonUp = FindViewById<ImageButton>(Resource.Id.button_buttonUp);
            InitButton(buttonUp, "buttonUp");

            var buttonDown = FindViewById<ImageButton>(Resource.Id.button_buttonDown);
            InitButton(buttonDown, "buttonDown");

            var buttonLeft = FindViewById<ImageButton>(Resource.Id.button_buttonLeft);
            InitButton(buttonLeft, "buttonLeft");

            var buttonRight = FindViewById<ImageButton>(Resource.Id.button_buttonRight);
            InitButton(buttonRight, "buttonRight");
        }

        /// <summary>
        /// The text overload serves the lettered buttons. The label is shown to the user, while the
        /// tag is the string the parent receives on click, for example "buttonA".
        /// </summary>
        private void InitButton(Button btn, string text, string tag)
        {
            btn.Text = text;
            btn.Tag = tag;
            btn.Click += OnClick;

            // Pushes the view model's IsEnabled into the button's Enabled, so all buttons enable
            // and disable together. The two false arguments make the button disabled when no
            // usable source value exists.
            _parent.Bindings.Add(new Binding<bool, bool>(_viewModel,
                () => _viewModel.IsEnabled,
                btn, () => btn.Enabled,
                BindingMode.Default,
                false,
                false));
        }

        /// <summary>
        /// Needed as a separate overload because an ImageButton is not a Button. The arrow buttons
        /// carry only a tag and have no text.
        /// </summary>
        private void InitButton(ImageButton btn, string tag)
        {
            btn.Tag = tag;
            btn.Click += OnClick;

            _parent.Bindings.Add(new Binding<bool, bool>(_viewModel,
                () => _viewModel.IsEnabled,
                btn, () => btn.Enabled,
                BindingMode.Default,
                false,
                false));
        }

        private void OnClick(object sender, EventArgs e)
        {
            // Reads back the tag set in InitButton, for example "buttonUp", which tells the parent
            // which button was pressed.
            var btn = sender as View;
            (_parent as IAppPanelButtonEventHandler).OnClick((string) btn.Tag);
        }
    }
}
