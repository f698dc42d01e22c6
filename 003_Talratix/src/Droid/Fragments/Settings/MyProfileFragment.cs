/*
 * Edits the signed-in user's profile: full name, bio and icon, plus a button to open the public
 * profile. A MyProfileViewModel is created once per fragment and loaded on the first resume.
 * Fields bind only after loading, so the editors never show unloaded data. Saving runs from the
 * menu's check item under a progress dialog. Picking a new icon goes to the gallery and returns
 * through OnActivityResult. The image is then uploaded at once, separately from the text save.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Graphics;
using Talratix.ViewModel;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Com.Bumptech.Glide;
using static Talratix.Droid.Fragments.Showroom.PublicProfileFragment;
using Talratix.Droid.Fragments.Showroom;

namespace Talratix.Droid.Fragments.Settings
{
    class MyProfileFragment : BaseSettingsChildFragment
    {
        public const string TAG = nameof(MyProfileFragment);

        private MyProfileViewModel _viewModel;
        private ImageView _iconImg;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new MyProfileViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = WrapView(inflater, container, Resource.Layout.fragment_profile_update);

            // True when the view is recreated after the model already loaded, so it can be filled
            // without another request.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.SettingsProfilePageTitle);

            // no need to reload every time we go backward to this page
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_item_save, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_check)
            {
                SaveProfileAsync().FireAndForget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private async Task BeginLoadingAsync()
        {
            // Builds the view only if loading succeeded and the view still exists, since the
            // fragment may have lost it while waiting.
            if (await InitializeFragmentViewModelAsync(_viewModel) && View != null)
            {
                CreateView(View);
            }
        }

        private void CreateView(View v)
        {
            // This header is a one-time assignment, not a binding, so it keeps the loaded name
            // while the user edits the field below.
            v.FindViewById<TextView>(Resource.Id.userfullname).Text = _viewModel.FullNameHolder.Value;

            v.FindViewById<ValidatedEditText>(Resource.Id.fullname)
                .SetUpBindings(_viewModel.FullNameHolder, Bindings);

            v.FindViewById<ValidatedEditText>(Resource.Id.bio)
                .SetUpBindings(_viewModel.BioHolder, Bindings);

            _iconImg = v.FindViewById<ImageView>(Resource.Id.icon);
            BindingHelpers.ApplyIconUrl(Context, _iconImg, _viewModel.IconUrl);
            // Both the icon and the separate edit glyph start the same image picker.
            _iconImg.Click += EditIconClicked;

            var imgEdit = v.FindViewById<ImageView>(Resource.Id.profile_edit_icon);
            imgEdit.Click += EditIconClicked;
            imgEdit.SetTooltipText(I18N.String(I18N.SettingsEditIconTooltipText));

            v.FindViewById<Button>(Resource.Id.btn_go_to_public_profile).Click += PubProfileClicked;
        }

        private void PubProfileClicked(object sender, EventArgs e)
        {
            // Opens the public profile of the signed-in user.
            var pubProfileFragment = PublicProfileFragment.NewInstance(AppContext.CurrentUserUsername!, UserProfileReferralType.User);
            FragmentController.LaunchFragment(pubProfileFragment);
        }

        private void EditIconClicked(object sender, EventArgs e)
        {
            var intent = UiUtil.GetImageIntent();
            // The request code is what OnActivityResult matches to know the result is a picked
            // image.
            StartActivityForResult(intent, ActivityCodes.RequestCodeGalleryImagePickedForImageResource);
        }

        private async Task SaveProfileAsync()
        {
            // UpdateButtonEnabled gates saving; when it is false the tap does nothing.
            if (!_viewModel.UpdateButtonEnabled)
            {
                return;
            }

            var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
            bool isSuccess = await dialog.Show(_viewModel.SaveProfileAsync(dialog.CancellationToken));

            if (isSuccess)
            {
                // On success the page is popped before the confirmation shows. On failure the page
                // stays open and the model's ErrorSummary is shown instead.
                FragmentManager.PopBackStack();
                BuildSnackbar(I18N.String(I18N.SettingsProfileSaved), Snackbar.LengthShort).Show();
            }
            else
            {
                BuildSnackbar(_viewModel.ErrorSummary, Snackbar.LengthLong).Show();
            }
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            // All three must hold: the matching request code, an OK result, and an intent carrying
            // the picked image's URI. Other results fall through to the base handling only.
            if (requestCode == ActivityCodes.RequestCodeGalleryImagePickedForImageResource && resultCode == (int)Result.Ok && intent != null)
            {
                // A null stream means the picked image could not be read, which is reported in the
                // else branch below.
                var proposedUploadStream = await UiUtil.TryGetImageStream(Context, intent.Data);
                if (proposedUploadStream != null)
                {
                    // The using block disposes the stream once the upload returns, whether it
                    // succeeded or not.
                    using (proposedUploadStream)
                    {
                        var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken, 
                            message: I18N.String(I18N.SettingsProfilePhotoUploadInProgress));
                        bool isSuccess = await dialog.Show(_viewModel.SaveEditIconAsync(proposedUploadStream, dialog.CancellationToken));

                        if (!isSuccess)
                        {
                            BuildSnackbar(_viewModel.ErrorSummary, Snackbar.LengthLong).Show();
                            return;
                        }

                        // The icon is only refreshed after a successful upload, from the URL the
                        // model now holds.
                        BindingHelpers.ApplyIconUrl(Context, _iconImg, _viewModel.IconUrl);
                    }
                }
                else
                {
                    BuildSnackbar(I18N.String(I18N.PdaFilesCouldNotBeAddedTitle), Snackbar.LengthLong).Show();
                }
            }
        }
    }
}
