/*
 * Shows the detail page of a maker-wanted device request, looked up by name, where a user can add
 * their own request, reserve the request or cancel a reservation. NewInstance puts the name into
 * the arguments. OnCreate builds a ShowroomMakerWantedDetailViewModel from it and also hands that
 * object to the base class as ItemViewModel. Once the view model is initialized, CreateView adds
 * bindings that keep the request count, the button colours, the reservation panel and the
 * reserver's card in step with view-model properties. The request, reserve and cancel actions
 * check that the user is logged in, and otherwise show the login-required dialog.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Utils;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using Android.Graphics;
using Android.Graphics.Drawables;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Showroom
{
    internal class StoreWantedDeviceDetailFragment : BaseShowroomItemDetailsFragment
    {
        public const string TAG = @"StoreWantedDeviceDetailFragment";
        public const string NameKey = @"Name";
        /// <summary>
        /// A single guard instance is shared by every tap on the request button, so each toggle
        /// goes through Util.WithoutReentrancyAsync with the same state.
        /// </summary>
        readonly ReentrancyGuard _requestGuard = new ReentrancyGuard();
        string _name;
        ShowroomMakerWantedDetailViewModel _viewModel;
        TextView _numRequestsText;
        Button _requestBtn;
        LinearLayout _isReservedRl;
        UserProfileCardView _makerView;

        #region Header

        /// <summary>
        /// A new flag fragment bound to the current view model is created on every read.
        /// </summary>
        protected override ShowroomFlagItemFragment FlagFragment
        {
            get { return ShowroomFlagItemFragment.NewInstance(_viewModel); }
        }

        /// <summary>
        /// Returning false tells the base detail page that this item has no author view.
        /// </summary>
        protected override bool HasAuthorView
        {
            get { return false; }
        }

        #endregion

        public static StoreWantedDeviceDetailFragment NewInstance(string name)
        {
            var ret = new StoreWantedDeviceDetailFragment();

            var args = new Bundle();
            args.PutString(NameKey, name);
            ret.Arguments = args;

            return ret;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _name = Arguments.GetString(NameKey);
            _viewModel = new ShowroomMakerWantedDetailViewModel(_name);
            // The same object is kept in both places: _viewModel gives this class its typed
            // members, and ItemViewModel is the base class's reference to it.
            ItemViewModel = _viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = WrapView(inflater, container, Resource.Layout.ShowroomMWDevice);

            if(IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Set on each resume rather than in OnCreate, so the title is restored whenever the
            // page comes back to the front.
            ActionBarTitle = I18N.String(I18N.ShwWantedDetailPage);

            if(!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        async Task BeginLoadingAsync()
        {
            // The view is bound only if it still exists after the await. NumService.Handle runs
            // whenever initialization succeeded, with or without a view.
            if(await InitializeFragmentViewModelAsync(_viewModel))
            {
                if(View != null)
                {
                    CreateView(View);
                }

                NumService.Handle(NewUserMessage.Key.MakerWanted1);
            }
        }

        protected override void CreateView(View v)
        {
            // base.CreateView runs first, so the base class's part of the page is set up before
            // this page adds its own bindings.
            base.CreateView(v);

            _numRequestsText = v.FindViewById<TextView>(Resource.Id.lblNumRequestsText);

            // A one-way binding from NumRequestorsString to the label text, which is the default
            // mode for these bindings.
            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.NumRequestorsString, _numRequestsText, () => _numRequestsText.Text));

            var devicePic = v.FindViewById<ImageView>(Resource.Id.MWDeviceProfPic);
            BindingHelpers.ApplyIconUrl(Context, devicePic, _viewModel.CoverImageUri);

            _requestBtn = v.FindViewById<Button>(Resource.Id.btnRequest);
            _requestBtn.Click += RequestClicked;

            // Reacts to IsRequested. A requested item gets the green background and text colour
            // and an unrequested one gets blue, so the button follows the request state after
            // ToggleRequestTooAsync.
            Bindings.Add(
                new Binding<bool, bool>(_viewModel, () => _viewModel.IsRequested)
                    .WhenSourceChanges(
                        () =>
                        {
                            int resId = _viewModel.IsRequested ? Resource.Drawable.green_button : Resource.Drawable.blue_button;
                            _requestBtn.SetBackgroundResource(resId);

                            int color = _viewModel.IsRequested ? Resource.Color.MWButtonGreen : Resource.Color.MWButtonBlue;
                            _requestBtn.SetTextColor(UiUtil.GetCompatColorStateList(Context, color));
                        }));

            var canReserveRl = v.FindViewById<RelativeLayout>(Resource.Id.canReserveRl);

            // Shows or hides the reservation panel as CanReserve changes. Because this callback
            // can run several times, each click handler is removed before it is added again, which
            // keeps one subscription per button.
            Bindings.Add(
                new Binding<bool, bool>(_viewModel, () => _viewModel.CanReserve)
                    .WhenSourceChanges(
                        () =>
                        {
                            if(_viewModel.CanReserve)
                            {
                                canReserveRl.Show();

                                var reserveBtn = v.FindViewById<Button>(Resource.Id.btnReserve);
                                reserveBtn.Click -= ReserveClicked;
                                reserveBtn.Click += ReserveClicked;

                                // Inside the visible panel, the reserve and cancel buttons switch
                                // visibility through ShowReserve and ShowCancelReserve, each
                                // converted from bool to ViewStates.
                                Bindings.Add(new Binding<bool, ViewStates>(_viewModel, () => _viewModel.ShowReserve, reserveBtn, () => reserveBtn.Visibility)
                                    .ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));

                                var cancelReserveBtn = v.FindViewById<Button>(Resource.Id.btnCancelReserve);
                                cancelReserveBtn.Click -= CancelReserveClicked;
                                cancelReserveBtn.Click += CancelReserveClicked;

                                Bindings.Add(
                                    new Binding<bool, ViewStates>(_viewModel, () => _viewModel.ShowCancelReserve, cancelReserveBtn, () => cancelReserveBtn.Visibility)
                                        .ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));

                                var reserveInfoBtn = v.FindViewById<ImageView>(Resource.Id.reserveInfoBtn);
                                reserveInfoBtn.Click -= ReserveInfoClicked;
                                reserveInfoBtn.Click += ReserveInfoClicked;
                            }
                            else
                            {
                                canReserveRl.Hide();
                            }
                        }));

            _isReservedRl = v.FindViewById<LinearLayout>(Resource.Id.isReservedll);
            _makerView = v.FindViewById<UserProfileCardView>(Resource.Id.userCard_reservedBy);

            Bindings.Add(
                new Binding<bool, bool>(_viewModel, () => _viewModel.IsReserved)
                    .WhenSourceChanges(
                        () =>
                        {
                            // When IsReserved is true, the reserver's fields are copied from
                            // ReservedBy into a UserProfileArgs for the profile card, tagged with
                            // the Maker referral type. The info icon here reuses
                            // ReserveInfoClicked, so both info icons show the same message.
                            if(_viewModel.IsReserved)
                            {
                                _isReservedRl.Show();

                                var makerInfoBtn = v.FindViewById<ImageView>(Resource.Id.makerInfoBtn);
                                makerInfoBtn.Click -= ReserveInfoClicked;
                                makerInfoBtn.Click += ReserveInfoClicked;

                                var userProfile = new UserProfileArgs
                                {
                                    DisplayName = _viewModel.ReservedBy.DisplayName,
                                    Username = _viewModel.ReservedBy.Username,
                                    IconUrl = _viewModel.ReservedBy.IconUrl,
                                    IsCreator = _viewModel.ReservedBy.IsCreator,
                                    IsMaker = _viewModel.ReservedBy.IsMaker,
                                    IsEarlyAccess = _viewModel.ReservedBy.IsEarlyAccess,
                                    IsInnovator = _viewModel.ReservedBy.IsInnovator,
                                    IsPioneerClub = _viewModel.ReservedBy.IsPioneerClub
                                };

                                _makerView.SetUserProfile(userProfile, PublicProfileFragment.UserProfileReferralType.Maker);
                            }
                            else
                            {
                                _isReservedRl.Hide();
                            }
                        }));
        }

        /// <summary>
        /// When the user is logged in, the tap toggles their request through the view model under
        /// _requestGuard, passing the fragment's cancellation token. When logged out, the tap shows
        /// the login-required dialog and changes nothing.
        /// </summary>
        async void RequestClicked(object sender, EventArgs e)
        {
            if(AppContext.UserLoggedIn)
            {
                await Util.WithoutReentrancyAsync(_requestGuard, async () =>
                {
                    await _viewModel.ToggleRequestTooAsync(CancellationToken);
                });
            }
            else
            {
                ActionDisabledUntilLoginDialog.Show(Context);
            }
        }

        void ReserveClicked(object sender, EventArgs e)
        {
            if(AppContext.UserLoggedIn)
            {
                // The reservation runs only after the user confirms in this dialog. The negative
                // button's empty handler just lets the dialog close.
                var builder = new AlertDialog.Builder(Context);
                builder
                    .SetTitle(I18N.String(I18N.MwReservationDialogTitle))
                    .SetMessage(I18N.String(I18N.MwReservationDialogContent))
                    .SetPositiveButton(I18N.String(I18N.MwReservationDialogPrimaryLabel), async (s, args) =>
                    {
                        // The progress dialog supplies its own cancellation token to the
                        // reservation call. A null result shows nothing, and only a result with
                        // Success false shows its ErrorSummary in a snackbar.
                        var progressDialog = new FullscreenProgressDialog<AsyncResult>(Context, CancellationToken);

                        AsyncResult result = await progressDialog.Show(_viewModel.ReserveMakerWantedRequest(progressDialog.CancellationToken));

                        if(result != null && !result.Success)
                        {
                            this.BuildSnackbar(result.ErrorSummary).Show();
                        }
                    })
                    .SetNegativeButton(I18N.String(I18N.MwReservationDialogCancelLabel), (s, args) =>
                    {
                    })
                    .Show();
            }
            else
            {
                ActionDisabledUntilLoginDialog.Show(Context);
            }
        }

        void CancelReserveClicked(object sender, EventArgs eArgs)
        {
            if(AppContext.UserLoggedIn)
            {
                // Follows the same confirm-then-run pattern as ReserveClicked, but calls
                // CancelReserveMakerWantedRequest. Here the dialog is created explicitly before
                // Show.
                var builder = new AlertDialog.Builder(Context);
                builder.SetPositiveButton(I18N.String(I18N.MwCancelReservationPrimaryLabel),
                    async (obj, e) =>
                    {
                        var progressDialog = new FullscreenProgressDialog<AsyncResult>(Context, CancellationToken);

                        AsyncResult result = await progressDialog.Show(_viewModel.CancelReserveMakerWantedRequest(progressDialog.CancellationToken));

                        if(result != null && !result.Success)
                        {
                            this.BuildSnackbar(result.ErrorSummary).Show();
                        }
                    }).SetNegativeButton(I18N.String(I18N.MwCancelReservationSecondaryLabel),
                        (obj, e) =>
                        {
                        }).SetTitle(I18N.String(I18N.MwCancelReservationTitle)).SetMessage(I18N.String(I18N.MwCancelReservationContent));

                builder.Create().Show();
            }
            else
            {
                ActionDisabledUntilLoginDialog.Show(Context);
            }
        }

        void ReserveInfoClicked(object sender, EventArgs e)
        {
            // A message-only dialog with no buttons and no login check, shared by the reserve info
            // icon and the reserved-by info icon.
            new AlertDialog.Builder(Context)
                .SetMessage(I18N.String(I18N.DefReserveMakerWanted))
                .Show();
        }
    }
}
