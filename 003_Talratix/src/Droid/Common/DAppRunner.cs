/*
 * Drives starting and stopping one app described by an IRunApp view model, and turns each outcome
 * into dialogs and snackbars on the host activity. A start first checks for missing device links
 * and offers a linking dialog. Otherwise a fresh ConnectingDevicesViewModel is initialized and
 * asked to start the app, with ShowLockedDevicesDialog passed as the callback for locked devices.
 * An accepted start opens a modal connecting dialog that stays up until the view model reports a
 * start transition; from it the user can retry or stop. Stopping runs under a fullscreen progress
 * dialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Talratix.Model;
using Talratix.ViewModel;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Home;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Views;
using Newtonsoft.Json;

namespace Talratix.Droid.Common
{
    internal class DAppRunner
    {
        private readonly Context _context;
        private readonly IRunApp _appViewModel;
        /// <summary>
        /// Replaced on each start attempt; the connecting dialog's buttons read this field when
        /// clicked, so they act on the most recent view model.
        /// </summary>
        private CancellationToken _cancellationToken;
        private ConnectingDevicesViewModel _connectingViewModel;

        /// <summary>
        /// Raised by the empty-links dialog's primary button; when there is no subscriber, the
        /// runner opens AppDeviceLinkFragment itself.
        /// </summary>
        public event DAppOnLinkHandler OnLink;
        public delegate void DAppOnLinkHandler();

        public DAppRunner(Context context, IRunApp appVm, CancellationToken cancellationToken)
        {
            _context = context;
            _appViewModel = appVm;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Discards the result; callers that need to know whether the start succeeded, was canceled
        /// or failed use StartAppWithResultAsync.
        /// </summary>
        public void StartAppAsync()
        {
            StartAppWithResultAsync().FireAndForget();
        }

        public async Task<AsyncResult> StartAppWithResultAsync()
        {
            // No start is attempted when there are no linked devices: the user gets the linking
            // dialog and the caller gets Cancel rather than Error.
            if (_appViewModel.ShouldShowEmptyLinksDialog())
            {
                ShowEmptyLinksDialog();
                return new AsyncResult(AsyncResult.Status.Cancel);
            }
            return await TryStartWithResult();
        }

        public async Task StopApp()
        {
            await StopAppWithResultAsync();
        }

        public async Task<AsyncResult> StopAppWithResultAsync()
        {
            // Null when the context is not an ICoordinatorBasedActivity; it is used only as the
            // snackbar host.
            var hostCoordinatorLayout = (_context as ICoordinatorBasedActivity)?.GetBaseLayout();

            var fullscreenProgress = new FullscreenProgressDialog<AsyncResult>(_context, _cancellationToken);
            // The stop call receives the progress dialog's own token rather than
            // _cancellationToken directly.
            var result = await fullscreenProgress.Show(_appViewModel.StopAppAsync(fullscreenProgress.CancellationToken));

            if (!result.Success && !result.Canceled)
            {
                BaseFragment.BuildSnackbar(hostCoordinatorLayout, _appViewModel.ErrorSummary, Snackbar.LengthLong).Show();
            }
            return result;
        }

        private async Task TryStart()
        {
            await TryStartWithResult();
        }

        private async Task<AsyncResult> TryStartWithResult()
        {
            var hostCoordinatorLayout = (_context as ICoordinatorBasedActivity)?.GetBaseLayout();

            // Init loading
            _connectingViewModel = new ConnectingDevicesViewModel(_appViewModel);
            // A failure here reports the connecting view model's ErrorSummary, whereas later
            // failures report the app view model's.
            if (!await _connectingViewModel.InitAsync(_cancellationToken))
            {
                BaseFragment.BuildSnackbar(hostCoordinatorLayout, _connectingViewModel.ErrorSummary, Snackbar.LengthLong).Show();
                return new AsyncResult(AsyncResult.Status.Error);
            }

            // Attempt connect
            if (await _connectingViewModel.StartAppAsync(ShowLockedDevicesDialog, false, _cancellationToken))
            {
                // Success is returned as soon as the connecting dialog is shown; the outcome of
                // the start itself arrives later through OnAppStartingTransition.
                ShowConnectingDevicesDialog(_cancellationToken);
                return new AsyncResult(AsyncResult.Status.Success);
            }

            // Fail and show digest
            if (_appViewModel.ErrorSummary != null)
            {
                BaseFragment.BuildSnackbar(hostCoordinatorLayout, _appViewModel.ErrorSummary, Snackbar.LengthLong).Show();
            }
            // Error is returned even when ErrorSummary is null and no snackbar is shown.
            return new AsyncResult(AsyncResult.Status.Error);
        }

        private void ShowEmptyLinksDialog()
        {
            var builder = new AlertDialog.Builder(_context);
            builder.SetPositiveButton(I18N.String(I18N.AdpNoDevicesLinkedDialogPrimaryLabel), (obj, e) =>
            {
                if (OnLink != null)
                {
                    OnLink();
                }
                else
                {
                    // Fallback when OnLink has no subscriber: the fragment is launched only if the
                    // context implements IFragmentController.
                    var nextEntryFragment = AppDeviceLinkFragment.NewInstance(_appViewModel.AppName, _appViewModel.OwnerUsername);
                    (_context as IFragmentController)?.LaunchFragment(nextEntryFragment, "AppDeviceLinkFragment");
                }

            });
            builder.SetNeutralButton(I18N.String(I18N.AdpNoDevicesLinkedDialogCancelLabel), (obj, e) => { });
            builder.SetTitle(I18N.String(I18N.AdpNoDevicesLinkedDialogTitle));
            builder.SetMessage(I18N.String(I18N.AdpNoDevicesLinkedDialogContent));

            var createdDialog = builder.Create();
            createdDialog.Show();
        }

        private void ShowConnectingDevicesDialog(CancellationToken ctoken)
        {
            var hostCoordinatorLayout = (_context as ICoordinatorBasedActivity)?.GetBaseLayout();
            var builder = new AlertDialog.Builder(_context);
            // Retry: calls StartAppAsync again, this time with true as its second argument, under
            // a fullscreen progress dialog, and shows ErrorSummary only on a false result where a
            // summary exists.
            builder.SetPositiveButton(I18N.String(I18N.AdpConnectingDevicesDialogPrimaryAction), async (obj, e) =>
            {
                var fullscreenProgress = new FullscreenProgressDialog<bool>(_context, ctoken);
                var result = await fullscreenProgress.Show(_connectingViewModel.StartAppAsync(ShowLockedDevicesDialog, true, fullscreenProgress.CancellationToken));
                if (!result && _appViewModel.ErrorSummary != null)
                {
                    BaseFragment.BuildSnackbar(hostCoordinatorLayout, _appViewModel.ErrorSummary, Snackbar.LengthLong).Show();
                }
            });
            // Stop: a canceled stop shows nothing, the same as in StopAppWithResultAsync.
            builder.SetNegativeButton(I18N.String(I18N.AdpConnectingDevicesDialogSecondaryAction), async (obj, e) =>
            {
                var fullscreenProgress = new FullscreenProgressDialog<AsyncResult>(_context, ctoken);
                var result = await fullscreenProgress.Show(_connectingViewModel.StopAppAsync(fullscreenProgress.CancellationToken));
                if (!result.Success && !result.Canceled)
                {
                    BaseFragment.BuildSnackbar(hostCoordinatorLayout, _appViewModel.ErrorSummary, Snackbar.LengthLong).Show();
                }
            });
            builder.SetTitle(I18N.String(I18N.AdpConnectingDevicesDialogTitle));
            builder.SetMessage(I18N.String(I18N.AdpConnectingDevicesDialogDesc));
            // Neither the back button nor an outside touch closes this dialog, so it ends only
            // through a button or through the transition handler below.
            builder.SetCancelable(false);

            var createdDialog = builder.Create();
            createdDialog.SetCanceledOnTouchOutside(false);
            createdDialog.Show();

            // Subscribed after the dialog is shown and never removed. On Started, the dialog stays
            // up for 500 ms and then closes; any other status shows the failure snackbar and
            // closes it at once.
            _connectingViewModel.OnAppStartingTransition += async (sender, args) =>
            {
                if (args.Status == AppStatus.Started)
                {
                    await Task.Delay(500);
                }
                else
                {
                    BaseFragment.BuildSnackbar(hostCoordinatorLayout, I18N.String(I18N.AdpConnectingDevicesFailedMessage), Snackbar.LengthLong).Show();
                }
                createdDialog.Cancel();
            };
        }

        /// <summary>
        /// This is async void, so the view model that calls it back does not wait for the dialog.
        /// </summary>
        private async void ShowLockedDevicesDialog(DevicesLockedViewModel lockedVm)
        {
            var hostCoordinatorLayout = (_context as ICoordinatorBasedActivity)?.GetBaseLayout();

            var fullscreenProgress = new FullscreenProgressDialog<bool>(_context, _cancellationToken);
            var initResult = await fullscreenProgress.Show(lockedVm.InitAsync(fullscreenProgress.CancellationToken));
            // If the locked-devices view model cannot initialize, no dialog is built and only the
            // snackbar appears.
            if (!initResult)
            {
                BaseFragment.BuildSnackbar(hostCoordinatorLayout, _appViewModel.ErrorSummary, Snackbar.LengthLong).Show();
                return;
            }

            var builder = new AlertDialog.Builder(_context);
            var lockedDeviceDialogView = new DeviceLockedDialogView(_context, lockedVm);

            // Primary button
            if (lockedVm.PrimaryActionLabel != null)
            {
                // A button exists only when its label is non-null; if PrimaryAction is null, the
                // button only closes the dialog.
                builder.SetPositiveButton(lockedVm.PrimaryActionLabel, async (obj, e) =>
                {
                    if (lockedVm.PrimaryAction != null)
                    {
                        var fullscreenProgressResponse = 
                            new FullscreenProgressDialog<AsyncResult>(_context, _cancellationToken);
                        fullscreenProgressResponse.SetCancelable(false);
                        var response = await fullscreenProgressResponse.Show(lockedVm.PrimaryAction());

                        // Handle Fail
                        if (response != null && !response.Success && !response.Canceled)
                        {
                            // A null response, a success or a cancellation shows nothing.
                            BaseFragment.BuildSnackbar(hostCoordinatorLayout, _appViewModel.ErrorSummary,
                                Snackbar.LengthLong).Show();
                        }
                    }
                });
            }

            // Secondary button
            if (lockedVm.SecondaryActionLabel != null)
            {
                builder.SetNegativeButton(lockedVm.SecondaryActionLabel, async (obj, e) =>
                {
                    if (lockedVm.SecondaryAction != null)
                    {
                        var fullscreenProgressResponse = 
                            new FullscreenProgressDialog<AsyncResult>(_context, _cancellationToken);
                        fullscreenProgressResponse.SetCancelable(false);
                        var response = await fullscreenProgressResponse.Show(lockedVm.SecondaryAction());

                        // Handle Fail
                        if (response != null && !response.Success && !response.Canceled)
                        {
                            BaseFragment.BuildSnackbar(hostCoordinatorLayout, _appViewModel.ErrorSummary,
                                Snackbar.LengthLong).Show();
                        }
                    }
                });
            }

            // Tertiary button
            if (lockedVm.TertiaryActionLabel != null)
            {
                // The tertiary action runs synchronously, with no progress dialog or error
                // snackbar, and it is skipped when TertiaryAction is null.
                builder.SetNeutralButton(lockedVm.TertiaryActionLabel, (obj, e) => { lockedVm.TertiaryAction?.Invoke(); });
            }

            builder.SetTitle(lockedVm.Title);
            builder.SetView(lockedDeviceDialogView);
            // Like the connecting dialog, this one cannot be dismissed with the back button or an
            // outside touch.
            builder.SetCancelable(false);

            var createdDialog = builder.Create();
            createdDialog.SetCanceledOnTouchOutside(false);
            createdDialog.Show();
        }
    }
}
