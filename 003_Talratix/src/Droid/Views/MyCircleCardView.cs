/*
 * Shows one member of the user's circle along with the apps and devices shared with them, and
 * carries out the share, resend, delete-item and delete-user actions. The constructor inflates the
 * layout and caches its views. BindViewHolder fills one shared-item row and gives it listeners
 * that call back into private methods of this card. Every destructive action first asks for
 * confirmation in an AlertDialog. It then awaits the view-model call behind a
 * FullscreenProgressDialog and reports failures as snackbars on _coordinatorLayout. The more menu
 * sends its choice back through ExecuteOperation.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using LanriLio.Droid;
using Talratix.Droid.Fragments;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Home;
using Talratix.Droid.Fragments.Home.Operations;
using Talratix.Droid.Fragments.Settings;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Common;
using static Talratix.Droid.Extensions;
using static Talratix.Droid.BindingHelpers;

namespace Talratix.Droid.Views
{
    [Android.Runtime.Preserve(AllMembers = true)]
    partial class MyCircleCardView : BaseHomeCardView, IOperationExecutor
    {
        /// <summary>
        /// The snackbar anchor used by the resend, delete-item and delete-user flows.
        /// </summary>
        private CoordinatorLayout _coordinatorLayout;

        private ImageView _userImg;
        private TextView _userFullNameTxt;
        private ImageView _moreImg;

        private LinearLayout _appsLl;
        private RecyclerView _appList;

        private LinearLayout _devicesLl;
        private RecyclerView _deviceList;

        private LinearLayout _noShareLl;
        private Button _shareBtn;

        /// <summary>
        /// The circle member this card shows. ShareClicked reads its email and username, and
        /// DeleteUserClicked calls DeleteUserAsync on it.
        /// </summary>
        private MyCircleListItemViewModel _viewModel;

        public MyCircleCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            // Because this two-argument Inflate has a non-null root, the layout is attached to
            // this card.
            inflater.Inflate(Resource.Layout.my_circle_card_view, this);

            _userImg = FindViewById<ImageView>(Resource.Id.my_circle_card_user_icon);
            _userFullNameTxt = FindViewById<TextView>(Resource.Id.my_circle_card_user_full_name);
            // The view is found as an ImageButton and kept as its base type, ImageView.
            _moreImg = FindViewById<ImageButton>(Resource.Id.my_circle_card_user_more_btn);
            
            _appsLl = FindViewById<LinearLayout>(Resource.Id.my_circle_shared_app_section);
            _appList = FindViewById<RecyclerView>(Resource.Id.my_circle_card_apps_recycler_view);
            
            _devicesLl = FindViewById<LinearLayout>(Resource.Id.my_circle_shared_device_section);
            _deviceList = FindViewById<RecyclerView>(Resource.Id.my_circle_card_devices_recycler_view);
            
            _noShareLl = FindViewById<LinearLayout>(Resource.Id.my_circle_shared_none_section);
            _shareBtn = FindViewById<Button>(Resource.Id.my_circle_card_share_btn);
        }

        /// <summary>
        /// Share passes nulls because ShareClicked ignores its sender and arguments. Any id other
        /// than the two from MoreClicked returns false.
        /// </summary>
        public bool ExecuteOperation(BaseHostExecutedOperation operation)
        {
            switch (operation.Id)
            {
                case Resource.Id.my_circle_share_item:
                    ShareClicked(null, null);
                    return true;

                case Resource.Id.my_circle_delete_user:
                    DeleteUserClicked();
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Fills one row of the shared-item lists. It is used for both app and device rows, since
        /// it only reads members of the common MyCircleSharedItemViewModel.
        /// </summary>
        void BindViewHolder(CachingViewHolder holder, MyCircleSharedItemViewModel vm, int pos)
        {
            ImageView itemIconImg = holder.FindCachedViewById<ImageView>(Resource.Id.my_circle_card_item_icon);
            ApplyIconUrl(Context, itemIconImg, vm.IconUrl);

            TextView itemNameTxt = holder.FindCachedViewById<TextView>(Resource.Id.my_circle_card_item_name);
            itemNameTxt.Text = vm.Name;
            TextView desTxt = holder.FindCachedViewById<TextView>(Resource.Id.my_circle_card_item_des);
            TextView pendingDesTxt = holder.FindCachedViewById<TextView>(Resource.Id.my_circle_card_item_pending_des);
            TextView resendTxt = holder.FindCachedViewById<TextView>(Resource.Id.my_circle_card_item_resend);

            // Each branch hides the text it does not use and sets the views it uses back to
            // Visible, so a recycled row that was Gone is shown again.
            if (vm.Pending)
            {
                pendingDesTxt.Text = vm.PendingText;
                pendingDesTxt.Visibility = ViewStates.Visible;
                resendTxt.Visibility = ViewStates.Visible;
                desTxt.Visibility = ViewStates.Gone;
                // A new listener is set on every bind and replaces the old one, so a recycled row
                // resends for its current item and not the previous one.
                resendTxt.SetOnClickListener(new ResendClickListener(this, vm));
            }
            else
            {
                desTxt.Text = vm.Shared;
                desTxt.Visibility = ViewStates.Visible;
                pendingDesTxt.Visibility = ViewStates.Gone;
                resendTxt.Visibility = ViewStates.Gone;
            }

            // The view is looked up as an ImageButton but only needs View members here.
            View itemDeleteImg = holder.FindCachedViewById<ImageButton>(Resource.Id.my_circle_card_item_delete);
            itemDeleteImg.SetTooltipText(I18N.String(I18N.CommonCircleCardDeleteTooltipText));
            // The listener is replaced on each bind, just as the resend listener is, so a delete
            // always targets the row's current item.
            itemDeleteImg.SetOnClickListener(new DeleteClickListener(this, vm));
        }

        void MoreClicked(object sender, EventArgs args)
        {
            // Both menu entries take a string resource as their label, whereas the device card's
            // entries take icons.
            BaseOperation operation = new MyCircleCardOperation(new List<BaseOperation> {
                new ConfigurableHostExecutedOperation(this, Resource.Id.my_circle_share_item, Resource.String.settingsCircleCardShareMoreLabel),
                new ConfigurableHostExecutedOperation(this, Resource.Id.my_circle_delete_user, Resource.String.settingsCircleCardDeleteLabel)
            });
            operation.Execute(Context, CancellationToken);
        }

        void ShareClicked(object sender, EventArgs args)
        {
            // The share screen is keyed by the member's email and username.
            BaseFullScreenFragment fragment = MyCircleShareFragment.NewInstance(_viewModel.Circle.Email, _viewModel.Circle.User.Username);
            (Context as IFragmentController).LaunchFragment(fragment, "MyCircleShareFragment");
        }

        private async void ResendClicked(MyCircleSharedItemViewModel vm)
        {
            // The dialog is built from the card's token, while the resend call gets the dialog's
            // own token. Show awaits the call's bool result.
            FullscreenProgressDialog<bool> dialog = new FullscreenProgressDialog<bool>(this.Context, CancellationToken);
            
            // A true result shows a success message that stays until dismissed. A false result
            // shows the generic error briefly.
            if (await dialog.Show(vm.ResendActionItemAsync(dialog.CancellationToken)))
            {
                BaseFragment.BuildSnackbar(_coordinatorLayout, I18N.String(I18N.SettingsCircleCardResendSuccess), Snackbar.LengthIndefinite).Show();
            }
            else
            {
                BaseFragment.BuildSnackbar(_coordinatorLayout, I18N.String(I18N.UtilGenericErrorSummary), Snackbar.LengthShort).Show();
            }
        }

        private void AppClicked(MyCircleAppViewModel vm)
        {
            // Owned picks the stop-sharing wording, formatted with TargetName. Otherwise the
            // remove wording is used, which takes no name.
            string title = vm.Owned ? I18N.Format(I18N.SettingsCircleShareItemAppStopWarningTitle, vm.TargetName) : I18N.String(I18N.SettingsCircleShareItemAppRemoveWarningTitle);
            string message = vm.Owned ? I18N.Format(I18N.SettingsCircleShareItemAppStopWarningContent, vm.TargetName) : I18N.String(I18N.SettingsCircleShareItemAppRemoveWarningContent);
            string positive = vm.Owned ? I18N.String(I18N.SettingsCircleShareItemStopWarningPrimary) : I18N.String(I18N.SettingsCircleRemoveWarningPrimary);

            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            // The delete runs only when the user confirms. A null or successful result shows
            // nothing; only a failed result shows its ErrorSummary.
            builder.SetPositiveButton(positive, async (obj, e) =>
            {
                FullscreenProgressDialog<AsyncResult> dialog = new FullscreenProgressDialog<AsyncResult>(this.Context, CancellationToken);
                AsyncResult result = await dialog.Show(vm.DeletePermitAsync(dialog.CancellationToken));

                if (result != null && !result.Success)
                {
                    BaseFragment.BuildSnackbar(_coordinatorLayout, result.ErrorSummary, Snackbar.LengthShort).Show();
                }
            });
            // Cancelling only closes the dialog.
            builder.SetNegativeButton(I18N.String(I18N.SettingsCircleShareDialogSecondary), (obj, e) =>
            {
                return;
            });

            builder.SetTitle(title).SetMessage(message);
            builder.Show();
        }

        private void DeviceClicked(MyCircleDeviceViewModel vm)
        {
            // Works like AppClicked but uses the device warning texts; the delete step is the same
            // DeletePermitAsync call.
            string title = vm.Owned ? I18N.Format(I18N.SettingsCircleShareItemDeviceStopWarningTitle, vm.TargetName) : I18N.String(I18N.SettingsCircleShareItemDeviceRemoveWarningTitle);
            string message = vm.Owned ? I18N.Format(I18N.SettingsCircleShareItemDeviceStopWarningContent, vm.TargetName) : I18N.String(I18N.SettingsCircleShareItemDeviceRemoveWarningContent);
            string positive = vm.Owned ? I18N.String(I18N.SettingsCircleShareItemStopWarningPrimary) : I18N.String(I18N.SettingsCircleRemoveWarningPrimary);

            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            // As with apps, only a non-null failed result produces a snackbar.
            builder.SetPositiveButton(positive, async (obj, e) =>
            {
                FullscreenProgressDialog<AsyncResult> dialog = new FullscreenProgressDialog<AsyncResult>(this.Context, CancellationToken);
                AsyncResult result = await dialog.Show(vm.DeletePermitAsync(dialog.CancellationToken));

                if (result != null && !result.Success)
                {
                    BaseFragment.BuildSnackbar(_coordinatorLayout, result.ErrorSummary, Snackbar.LengthShort).Show();
                }
            });
            builder.SetNegativeButton(I18N.String(I18N.SettingsCircleShareDialogSecondary), (obj, e) =>
            {
                return;
            });

            builder.SetTitle(title).SetMessage(message);
            builder.Show();
        }

        /// <summary>
        /// Removes the whole member rather than a single shared item, after a fixed warning that
        /// does not depend on ownership.
        /// </summary>
        private void DeleteUserClicked()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            builder.SetPositiveButton(I18N.String(I18N.SettingsCircleRemoveWarningPrimary), async (obj, e) =>
            {
                FullscreenProgressDialog<AsyncResult> dialog = new FullscreenProgressDialog<AsyncResult>(this.Context, CancellationToken);
                // Uses the card's _viewModel, not a row item, so the target is always the member
                // this card shows.
                AsyncResult result = await dialog.Show(_viewModel.DeleteUserAsync(dialog.CancellationToken));

                if (result != null && !result.Success)
                {
                    BaseFragment.BuildSnackbar(_coordinatorLayout, result.ErrorSummary, Snackbar.LengthShort).Show();
                }
            });
            builder.SetNegativeButton(I18N.String(I18N.SettingsCircleRemoveWarningSecondary), (obj, e) =>
            {
                return;
            });

            builder.SetTitle(I18N.String(I18N.SettingsCircleRemoveWarningTitle)).SetMessage(I18N.String(I18N.SettingsCircleRemoveWarningContent));
            builder.Show();
        }

        /// <summary>
        /// SetOnClickListener needs a Java-backed listener, so this class derives from
        /// Java.Lang.Object and holds the card and the row's item.
        /// </summary>
        private class ResendClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly MyCircleCardView _view;
            private readonly MyCircleSharedItemViewModel _vm;

            public ResendClickListener(MyCircleCardView view, MyCircleSharedItemViewModel vm)
            {
                _view = view;
                _vm = vm;
            }

            public void OnClick(View v)
            {
                // Only app and device items are resent. A row item of any other subtype ignores
                // the tap.
                if (_vm is MyCircleAppViewModel || _vm is MyCircleDeviceViewModel)
                {
                    _view.ResendClicked(_vm);
                }
            }
        }

        private class DeleteClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly MyCircleCardView _view;
            private readonly MyCircleSharedItemViewModel _vm;

            public DeleteClickListener(MyCircleCardView view, MyCircleSharedItemViewModel vm)
            {
                _view = view;
                _vm = vm;
            }

            public void OnClick(View v)
            {
                // App items get the app confirmation and device items get the device confirmation.
                // An item of any other subtype does nothing.
                if (_vm is MyCircleAppViewModel)
                {
                    _view.AppClicked(_vm as MyCircleAppViewModel);
                }
                if (_vm is MyCircleDeviceViewModel)
                {
                    _view.DeviceClicked(_vm as MyCircleDeviceViewModel);
                }
            }
        }
    }
}
