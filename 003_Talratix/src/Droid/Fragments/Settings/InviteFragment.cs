/*
 * Full-screen dialog that sends an invite to the email address typed into a validated field. A
 * SettingsViewModel is created once per fragment instance and loaded on the first resume. The
 * field is only bound once that load succeeds, or straight away when the view is recreated after
 * loading. The menu's done item sends the invite under a progress dialog. On success the fragment
 * pops itself and shows a confirmation; on failure it shows the error and stays open.
 */
using System.Threading.Tasks;

using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;

using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Settings
{
    class InviteFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = nameof(InviteFragment);

        public SettingsViewModel _viewModel;
        private ValidatedEditText _emailEdit;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new SettingsViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_invite);

            // True when the view is recreated after loading finished, for example after rotation,
            // so the field can be bound without a reload.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Clears any error left from a previous attempt so the field does not show it again on
            // return.
            _viewModel.ClearError();
            ActionBarTitle = I18N.String(I18N.SettingsLabelInvite);

            // no need to reload every time we go rotate the screen
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_item_run, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_done)
            {
                SendInviteAsync().FireAndForget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private async Task BeginLoadingAsync()
        {
            // The view is only built if initialization reports success and the fragment still has
            // a view, since it may have been destroyed while loading ran.
            if (await InitializeFragmentViewModelAsync(_viewModel) && View != null)
            {
                CreateView(View);
            }
        }

        private void CreateView(View v)
        {
            _emailEdit = v.FindViewById<ValidatedEditText>(Resource.Id.invite_txt);
            _emailEdit.SetUpBindings(_viewModel.InviteEmail, Bindings);
        }

        private async Task SendInviteAsync()
        {
            // Nothing is sent, and no message is shown, while the address is empty or fails
            // validation.
            if (!_viewModel.InviteEmail.IsValidAndNotEmpty)
            {
                return;
            }

            var dialog = new FullscreenProgressDialog<AsyncResult<string>>(Context, CancellationToken);
            // The dialog's own token is passed in, so cancelling the dialog can reach the send.
            var result = await dialog.Show(_viewModel.SendInviteAsync(dialog.CancellationToken));

            // A null result ends the method without any feedback.
            if (result == null)
            {
                return;
            }

            // Anything other than true is treated as failure.
            if (result.Success != true)
            {
                BuildSnackbar(result.ErrorSummary, Snackbar.LengthLong).Show();
            }
            else
            {
                // The fragment is popped first; the snackbar then reports result.Data formatted
                // into the success message.
                FragmentManager.PopBackStack();
                BuildSnackbar(I18N.Format(I18N.SettingsSendInviteSuccess, result.Data), Snackbar.LengthShort).Show();
            }
        }
    }
}
