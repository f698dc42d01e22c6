/*
 * Removes a device only after the user confirms it, reporting the outcome through the Removed
 * event. TryRemove asks the view model which apps the device is bound to. If there are any, it
 * first shows a warning listing them, and only the proceed button continues.
 * ConfirmAndRemoveDevice then initializes a RemoveDeviceViewModel and shows the removal dialog.
 * Its remove button runs the deletion behind a fullscreen progress dialog. Removed is raised on an
 * initialization failure, a deletion failure or success; it is not raised when either dialog is
 * cancelled.
 */
using Android.Content;
using Talratix.ViewModel;
using I18N = Talratix.I18N;
using System.Threading;
using System.Threading.Tasks;
using Android.Support.V7.App;

namespace Talratix.Droid.Common
{
    /// <summary>
    /// A helper for removing a device. This class shows a confirmation prompt before removing, 
    /// and shows a loading spinner while the removal is ongoing. 
    /// The caller is expected to do any visual updates from within the Removed event handler.
    /// </summary>
    class RemoveDeviceHelper
    {
        /// <summary>
        /// On failure the summary is the RemoveDeviceViewModel's ErrorSummary; on success it is
        /// null.
        /// </summary>
        public delegate void RemovedHandler(bool success, string errorSummary);

        public event RemovedHandler Removed;

        private readonly Context _context;
        private readonly IDeleteDeviceInterface _viewModel;
        /// <summary>
        /// Handed to the progress dialog, whose own token cancels the deletion; initialization uses
        /// the app-wide logout token instead.
        /// </summary>
        private readonly CancellationToken _cancellationToken;

        public RemoveDeviceHelper(Context context, IDeleteDeviceInterface viewModel, CancellationToken ctoken)
        {
            _context = context;
            _viewModel = viewModel;
            _cancellationToken = ctoken;
        }

        public void TryRemove()
        {
            // Must run before GetMyBoundApps, otherwise the bound-apps list is not filled in.
            _viewModel.PrepareForShare(); // Retrieves device info. Needed to populate 'MyBoundApps'

            var boundApps = _viewModel.GetMyBoundApps();
            var boundAppsCount = boundApps.Count;
            if (boundAppsCount > 0)
            {
                // The app is sharing this device, warn the user.
                string prompt = I18N.String(I18N.DdsDeleteDeviceInUse);
                string message;

                // The message names at most two apps and counts the rest; for example, five bound
                // apps show the first two names and the number 3.
                if (boundAppsCount == 1)
                    message = I18N.Format(I18N.DdsDeleteUnshareMessageSingleApp, boundApps[0].Name);
                else if (boundAppsCount == 2)
                    message = I18N.Format(I18N.DdsDeleteUnshareMessageTwoApps, boundApps[0].Name, boundApps[1].Name);
                else
                    message = I18N.Format(I18N.DdsDeleteUnshareMessageThreePlusApps, boundApps[0].Name, boundApps[1].Name, boundAppsCount - 2);

                var builder = new AlertDialog.Builder(_context);
                // The removal flow starts without waiting for it. Cancelling this dialog ends the
                // flow without raising Removed.
                builder.SetPositiveButton(I18N.String(I18N.DdsDeleteDeviceInUseProceed), (obj, e) => { ConfirmAndRemoveDevice().FireAndForget();  })
                       .SetNegativeButton(I18N.String(I18N.DdsDeleteDeviceInUseCancel), (obj, e) => { })
                       .SetTitle(prompt)
                       .SetMessage(message);
                builder.Show();
            }
            else
            {
                // The app is not sharing this device, proceed.
                ConfirmAndRemoveDevice().FireAndForget();
            }
        }

        private async Task ConfirmAndRemoveDevice()
        {
            var vm = new RemoveDeviceViewModel(_viewModel.DeviceName, _viewModel.OwnerUsername, true);
            // On an initialization failure the event fires with false before any confirmation
            // dialog appears.
            bool success = await vm.InitAsync(Talratix.AppContext.LogoutToken);
            if (!success)
            {
                Removed?.Invoke(false, vm.ErrorSummary);
                return;
            }

            var builder = new AlertDialog.Builder(_context);
            // Handlers take no return value, so this async lambda runs unobserved. It reuses the
            // captured success variable for the deletion result.
            builder.SetPositiveButton(I18N.String(I18N.RmdDialogPrimaryButtonTextRemove), async (obj, e) =>
            {
                var ldialog = new FullscreenProgressDialog<bool>(_context, _cancellationToken);
                // The progress dialog's Show awaits the deletion task, which is given the dialog's
                // token, and returns its boolean result.
                success = await ldialog.Show(vm.DeleteDeviceAsync(ldialog.CancellationToken), 500);
                if (!success)
                {
                    Removed?.Invoke(false, vm.ErrorSummary);
                    return;
                }

                Removed?.Invoke(true, null);
            })
            .SetNegativeButton(I18N.String(I18N.RmdDialogSecondaryButtonText), (obj, e) => { })
            .SetTitle(vm.DeleteDialogTitle)
            .SetMessage(vm.DeleteDialogMessage);
            builder.Show();
        }
    }
}
