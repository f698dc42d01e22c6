/*
 * Drives app deletion from the UI. TryRemove either shows an information dialog when the view
 * model reports a published studio definition, or asks for confirmation. After confirmation,
 * DeleteAppAsync runs behind a FullscreenProgressDialog, and the outcome goes out through the
 * Removed event. The delete call receives the progress dialog's token, which is cancelled when the
 * dialog is dismissed or when the token given to the constructor is cancelled.
 */
using System.Threading;
using Android.Content;
using Android.Support.V7.App;
using Talratix.ViewModel;

namespace Talratix.Droid.Common
{
    internal class RemoveAppHelper
    {
        public delegate void RemovedHandler(bool success, string errorSummary);

        private readonly Context _context;
        private readonly IDeleteAppInterface _viewModel;
        private readonly CancellationToken _cancellationToken;

        public event RemovedHandler Removed;

        public RemoveAppHelper(Context context, IDeleteAppInterface viewModel, CancellationToken ctoken)
        {
            _context = context;
            _viewModel = viewModel;
            _cancellationToken = ctoken;
        }

        public void TryRemove()
        {
            // A published definition offers no delete option, only an OK button.
            if (_viewModel.IsStudioDefAndPublished)
            {
                ShowUnpublishRequiredDialog();
            }
            else
            {
                ConfirmAndRemoveApp();
            }
        }

        private void ShowUnpublishRequiredDialog()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(_context);
            builder.SetPositiveButton(
                I18N.String(I18N.AdsCannotRemovedPublishedAppPrimaryButtonText), 
                (obj, e) => {}
            ).SetTitle(_viewModel.UnpublishDialogTitle).SetMessage(_viewModel.UnpublishDialogMessage);
            builder.Show();
        }

        private void ConfirmAndRemoveApp()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(_context);
            builder.SetPositiveButton(
                I18N.String(I18N.AdsDeleteDialogPrimaryButton),
                async (obj, e) =>
                {
                    var progressDialog = new FullscreenProgressDialog<AsyncResult>(_context, _cancellationToken);
                    // Show waits for both the delete task and a minimum display time, dismisses
                    // the dialog, then returns the task's result.
                    var result = await progressDialog.Show(_viewModel.DeleteAppAsync(progressDialog.CancellationToken));

                    // A null result counts as success; only a non-null result with Success false
                    // reports failure with its ErrorSummary.
                    if (result != null && !result.Success)
                    {
                        Removed?.Invoke(false, result.ErrorSummary);
                    }
                    else
                    {
                        Removed?.Invoke(true, null);
                    }
                }
            ).SetNegativeButton(
                I18N.String(I18N.AdsDeleteDialogSecondaryButton),
                (obj, e) => {}
            ).SetTitle(_viewModel.DeleteDialogTitle).SetMessage(_viewModel.DeleteDialogMessage);
            builder.Show();
        }
    }
}
