using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.Droid.Common
{
    /// <summary>
    /// This class represents a dialog used to manage async functions.
    /// </summary>
    internal class FullscreenProgressDialog : ProgressDialog, IDialogInterfaceOnDismissListener
    {
        /// <summary>
        /// Minimum time in milliseconds the dialog stays up, so a fast task does not make it flash.
        /// </summary>
        protected const int DefaultMinDisplayDuration = 500;

        protected CancellationTokenSource CancellationTokenSource;

        /// <summary>
        /// This property contains the token that is passed to the awaited async function.
        /// This allows the called function to know when the dialog has been closed.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get { return CancellationTokenSource.Token; }
        }

        public FullscreenProgressDialog(Context context, CancellationToken linkToken, string title = null, string message = null)
            : base(context)
        {
            message = message ?? I18N.String(I18N.CommonAsyncDialogPrimaryActionLabelDefault);
            SetTitle(title);
            SetMessage(message);

            // Linked to the caller's token: cancelling that token also cancels the token given to
            // the awaited work, and so does dismissing the dialog.
            CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(linkToken);
            SetCanceledOnTouchOutside(false);
        }

        /// <summary>
        /// Shows the spinner until both the task and the minimum delay finish, then dismisses. A
        /// faulted task still throws from the await, after the dialog is dismissed.
        /// </summary>
        public async Task Show(Task task, int minDisplayDurationMs = DefaultMinDisplayDuration)
        {
            // Only logged; the dialog is still shown, and with a cancelled token the delay ends at
            // once.
            if (CancellationTokenSource.IsCancellationRequested)
            {
                Serilog.Log.Error("FullscreenProgressDialog Show(Task, int) method was called when its token source was already cancelled.");
            }

            Indeterminate = true;
            SetProgressStyle(ProgressDialogStyle.Spinner);
            this.SetOnDismissListener(this);

            this.Show();
            try
            {
                await Task.WhenAll(new Task[]{task, Delay(minDisplayDurationMs)});
            }
            finally
            {
                this.Dismiss();
            }
        }

        public void OnDismiss(IDialogInterface dialog)
        {
            // Dismissal, including by back button, cancels the work's token; the source is then
            // disposed, so the token must not be read after dismissal.
            CancellationTokenSource.Cancel();
            CancellationTokenSource.Dispose();
        }

        ~FullscreenProgressDialog()
        {
            CancellationTokenSource.Dispose();
        }

        /// <summary>
        /// Cancellation only ends the wait early, so WhenAll does not fault from the delay when the
        /// dialog is dismissed.
        /// </summary>
        protected async Task Delay(int delayInMs)
        {
            try
            {
                await Task.Delay(delayInMs, CancellationToken);
            }
            catch (TaskCanceledException)
            {
                // none issue
            }
        }
    }

    /// <summary>
    /// This class implements base functionality for the <see cref="FullscreenProgressDialog"/> class.
    /// It allows to display a loading dialog while an awaited function is executing.
    /// The <see cref="T"/> type is the awaited function's return type.
    /// </summary>
    internal class FullscreenProgressDialog<T> : FullscreenProgressDialog
    {
        public FullscreenProgressDialog(Context context, CancellationToken linkToken = default(CancellationToken), string title = null, string message = null)
            : base(context, linkToken, title, message)
        {
        }

        public async Task<T> Show(Task<T> task, int minDisplayDurationMs = DefaultMinDisplayDuration)
        {
            if (CancellationTokenSource.IsCancellationRequested)
            {
                Serilog.Log.Error("FullscreenProgressDialog<T> Show(Task<T>, int) method was called when its token source was already cancelled.");
            }

            Indeterminate = true;
            SetProgressStyle(ProgressDialogStyle.Spinner);
            this.SetOnDismissListener(this);

            this.Show();
            try
            {
                await Task.WhenAll(new Task[]{task, Delay(minDisplayDurationMs)});
            }
            finally
            {
                this.Dismiss();
            }

            // The task has completed by this point, so Result does not block.
            return task.Result;
        }
    }
}
