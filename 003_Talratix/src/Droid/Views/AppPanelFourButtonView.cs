/*
 * Builds a panel of four coloured image buttons from an inflated layout. Each button gets a tag, a
 * shared click handler, and a binding of its enabled state to the view model's IsEnabled. A click
 * forwards the button's tag to the parent fragment through IAppPanelButtonEventHandler.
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
    class AppPanelFourButtonView : RelativeLayout
    {
        private BaseFragment _parent;
        private AppInterfaceViewModel _viewModel;

        public AppPanelFourButtonView(BaseFragment parent, AppInterfaceViewModel viewModel) : base(
            parent.Context)
        {
            var inflater =
                (LayoutInflater) parent.Context.GetSystemService(Context.LayoutInflaterService);
            // Attaching to this view makes the four buttons findable below. The fields are set
            // next because InitButton reads both of them.
            inflater.Inflate(Resource.Layout.layout_app_panel_four_button, this, true);

            _parent = parent;
            _viewModel = viewModel;

            var buttonRed = FindViewById<ImageButton>(Resource.Id.button_buttonRed);
            InitButton(buttonRed, "buttonRed");

            var buttonGreen = FindViewById<ImageButton>(Resource.Id.button_buttonGreen);
            InitButton(buttonGreen, "buttonGreen");

            var buttonPurple = FindViewById<ImageButton>(Resource.Id.button_buttonPurple);
            InitButton(buttonPurple, "buttonPurple");

            var buttonOrange = FindViewById<ImageButton>(Resource.Id.button_buttonOrange);
            InitButton(buttonOrange, "buttonOrange");
        }

        private void InitButton(ImageButton btn, string tag)
        {
            btn.Tag = tag;
            btn.Click += OnClick;

            // Every button follows IsEnabled, and falls back to disabled when no usable source
            // value exists. The binding is kept in the parent's Bindings list.
            _parent.Bindings.Add(new Binding<bool, bool>(_viewModel,
                () => _viewModel.IsEnabled,
                btn, () => btn.Enabled,
                BindingMode.Default,
                false,
                false));
        }

        private void OnClick(object sender, EventArgs e)
        {
            // The tag, for example "buttonRed", is the only value that reaches the parent, so it
            // must match what the parent's handler expects.
            var btn = sender as View;
            (_parent as IAppPanelButtonEventHandler).OnClick((string) btn.Tag);
        }
    }
}
