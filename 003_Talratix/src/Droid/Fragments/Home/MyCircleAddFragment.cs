/*
 * First step of adding someone to the circle: the user types an email that an EmailViewModel
 * validates through bindings on the input. The Next menu item opens MyCircleShareFragment with
 * that email, but only when the email is valid and not empty. A help text rendered from HTML shows
 * a sharing explanation dialog when tapped.
 */
using Android.OS;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using System;

namespace Talratix.Droid.Fragments.Home
{
    internal class MyCircleAddFragment : BaseHomeChildFragment
    {
        public const string TAG = nameof(MyCircleAddFragment);

        private ValidatedEditText _emailInput;
        private EmailViewModel _emailViewModel;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set on the view model before the input binds to it in OnCreateView.
            _emailViewModel = new EmailViewModel()
            {
                CurrentUserEmailOkay = false
            };

            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // This title is replaced in OnResume by a different string, so the OnResume one is
            // what shows once the fragment is resumed.
            ActionBarTitle = I18N.String(I18N.SettingsCircleAddActionBarTitle);

            // Inflated with a null parent, so the root's layout parameters are not resolved
            // against the container.
            View rootView = inflater.Inflate(Resource.Layout.fragment_mycircle_add, null);

            _emailInput = rootView.FindViewById<ValidatedEditText>(Resource.Id.etEmail);
            _emailInput.SetUpBindings(_emailViewModel, Bindings);
            TextView shareInfo = rootView.FindViewById<TextView>(Resource.Id.shareInfo);
            // The HTML is converted to styled text, and LinkMovementMethod makes its links respond
            // to taps.
            shareInfo.TextFormatted = UiUtil.FromHtml(I18N.String(I18N.AcmDialogMoreInfo));
            shareInfo.MovementMethod = LinkMovementMethod.Instance;
            shareInfo.Click -= ShareInfoClicked;
            shareInfo.Click += ShareInfoClicked;

            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.DshCircleAdd);
        }

        #region Menu

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_mycircle_add, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // An invalid or empty email, or any other menu item, falls through to the base
            // handling.
            if(_emailViewModel.IsValidAndNotEmpty  && item.ItemId == Resource.Id.menuNext)
            {
                FragmentController.LaunchFragment(MyCircleShareFragment.NewInstance(_emailInput.Text, null), null);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
        #endregion

        private void ShareInfoClicked(object sender, EventArgs e)
        {
            TextView textView = sender as TextView;
            // A selection of -1 at both ends means no selection; any other value shows the sharing
            // dialog.
            if (textView.SelectionStart != -1 || textView.SelectionEnd != -1)
            {
                new AlertDialog.Builder(Context)
                    .SetMessage(I18N.String(I18N.DefSharing))
                    .Show();
            }
        }
    }
}
