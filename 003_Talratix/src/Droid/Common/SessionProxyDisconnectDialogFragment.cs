/*
 * Shows a non-cancelable dialog while the session proxy connection is down, reflecting the
 * connecting, connected or idle state and letting the user retry. OnStart looks up the dialog's
 * views, subscribes to the connection's PropertyChanged and runs SessionProxyUpdate once so the UI
 * matches the current state; OnStop and OnDismiss unsubscribe and stop any timer. Each change
 * notification is moved onto the UI thread through a Java runnable before SessionProxyUpdate
 * touches the views. Once connected, a two-second timer dismisses the dialog, and a later loss of
 * connection cancels that timer.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Dialog.Abstract;
using static Talratix.Extensions;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Button = Android.Widget.Button;

namespace Talratix.Droid.Common
{
    internal class SessionProxyDisconnectDialogFragment : BaseDialogFragment
    {
        public static string TAG = "SessionProxyDisconnectDialogFragment";

        private TextView _connectedText;
        private ProgressBar _connectingIndicator;
        private Button _retryButton;

        /// <summary>
        /// Pending auto-dismissal after reconnecting; null until the first connected state is seen.
        /// </summary>
        private IAppTimer _connectionEstablishedTimer = null;

        private const int TimeoutSeconds = 2;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Together with SetCancelable and SetCanceledOnTouchOutside, this stops the back key
            // and outside touches from closing the dialog; within this class it closes only
            // through Dismiss in the retry handler or the timer.
            Cancelable = false;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new AlertDialog
                .Builder(Context, Resource.Style.ThemeOverlay_ServiceCallDialog)
                .SetTitle(Resource.String.retry_title)
                .SetView(Resource.Layout.dialog_layout_session_proxy_offline)
                .SetCancelable(false)
                .Create();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Dialog.SetCanceledOnTouchOutside(false);
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();

            if (Dialog != null)
            {
                // Views and the listener are wired only when a connection object exists; otherwise
                // the view fields stay null, and SessionProxyUpdate, which uses them, is not
                // called.
                if (AppContext.AsyncClient?.Connection != null)
                {
                    _connectedText = Dialog.FindViewById<TextView>(Resource.Id.connected_text);
                    _connectingIndicator = Dialog.FindViewById<ProgressBar>(Resource.Id.connecting_indicator);
                    _retryButton = Dialog.FindViewById<Button>(Resource.Id.retry_button);
                    // Removing before adding keeps a single handler when OnStart runs again after
                    // OnStop.
                    _retryButton.Click -= RetryButtonOnClick;
                    _retryButton.Click += RetryButtonOnClick;
                    Serilog.Log.Debug("SessionProxyClient dialog OnStart, listener added");
                    AppContext.AsyncClient.Connection.PropertyChanged += SessionProxy_PropertyChanged;
                    // Null arguments work because SessionProxyUpdate reads state from the
                    // connection, not from its parameters.
                    SessionProxyUpdate(null, null);
                }
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            // Unsubscribing here stops updates while the dialog is not started; OnStart subscribes
            // again.
            if (AppContext.AsyncClient?.Connection != null)
            {
                Serilog.Log.Debug("SessionProxyClient dialog OnStop, listener removed");
                AppContext.AsyncClient.Connection.PropertyChanged -= SessionProxy_PropertyChanged;
            }

            _connectionEstablishedTimer?.Stop();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            if (AppContext.AsyncClient?.Connection != null)
            {
                Serilog.Log.Debug("SessionProxyClient dialog OnDismiss, listener removed");
                AppContext.AsyncClient.Connection.PropertyChanged -= SessionProxy_PropertyChanged;
            }

            _connectionEstablishedTimer?.Stop();
        }

        /// <summary>
        /// Starts a reconnect only when neither connected nor connecting, without awaiting the
        /// returned task. If already connected, it dismisses at once instead of waiting for the
        /// timer; while connecting it does nothing.
        /// </summary>
        private void RetryButtonOnClick(object sender, EventArgs eventArgs)
        {
            Serilog.Log.Information($"Reconnecting SessionProxyClient from dialog retry button: connected: {AppContext.AsyncClient.Connection.IsSessionProxyConnected}, connecting: {AppContext.AsyncClient.Connection.IsSessionProxyConnecting}");
            if (!AppContext.AsyncClient.Connection.IsSessionProxyConnected && !AppContext.AsyncClient.Connection.IsSessionProxyConnecting)
                AppContext.AsyncClient.ConnectSessionProxyAsync().FireAndForget();
            else if (AppContext.AsyncClient.Connection.IsSessionProxyConnected)
            {
                Serilog.Log.Information("Dismissing SessionProxyClient dialog because we are already connected");
                Dismiss();
            }
        }

        private void SessionProxy_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Activity is null once the fragment is detached, and in that case the notification is
            // dropped.
            Activity?.RunOnUiThread(new PropertyChangeRunnable(this, sender, args));
        }

        /// <summary>
        /// Wraps one change notification as a Java runnable so RunOnUiThread can execute it,
        /// holding the dialog, sender and arguments until Run.
        /// </summary>
        private class PropertyChangeRunnable : Java.Lang.Object, Java.Lang.IRunnable
        {
            private readonly SessionProxyDisconnectDialogFragment _dialog;
            private readonly object _sender;
            private readonly PropertyChangedEventArgs _args;

            public PropertyChangeRunnable(SessionProxyDisconnectDialogFragment dialog, object sender,
	            PropertyChangedEventArgs args)
            {
                _dialog = dialog;
                _sender = sender;
                _args = args;
            }

            public void Run()
            {
                _dialog.SessionProxyUpdate(_sender, _args);
            }
        }

        /// <summary>
        /// Sets the views from the connection's current state and ignores sender and args.
        /// </summary>
        public void SessionProxyUpdate(object sender, PropertyChangedEventArgs args)
        {
            Serilog.Log.Information($"SessionProxyClient property changed from from dialog listener: connected: {AppContext.AsyncClient.Connection.IsSessionProxyConnected}, connecting: {AppContext.AsyncClient.Connection.IsSessionProxyConnecting}");
            if (AppContext.AsyncClient.Connection.IsSessionProxyConnected)
            {
                Serilog.Log.Information("SessionProxyClient property changed from from dialog listener: connected, preparing to dismiss dialog");
                _connectedText.Show();
                _connectingIndicator.Invisible();
                _retryButton.Enabled = true;
                // Stopping the old timer before creating a new one keeps a single pending
                // dismissal; each connected notification restarts the 2000 ms wait.
                _connectionEstablishedTimer?.Stop();
                _connectionEstablishedTimer = AppContext.PlatformApp.CreateTimer();
                _connectionEstablishedTimer?.Start(TimeoutSeconds * 1000, timer =>
                {
                    _connectionEstablishedTimer?.Stop();
                    Serilog.Log.Information("Dismissing SessionProxyClient dialog because we reconnected and hit the timer");
                    Dismiss();
                });
            }
            else
            {
                // Cancels a pending dismissal if the connection drops within the two seconds.
                _connectionEstablishedTimer?.Stop();
                if (AppContext.AsyncClient.Connection.IsSessionProxyConnecting)
                {
                    Serilog.Log.Information("SessionProxyClient property changed from from dialog listener: connecting, showing loading UI");
                    _connectingIndicator.Show();
                    _connectedText.Invisible();
                    // Retry is disabled while a connection attempt is in flight.
                    _retryButton.Enabled = false;
                }
                else
                {
                    Serilog.Log.Information("SessionProxyClient property changed from from dialog listener: not connected or connecting, show retry UI");
                    _connectingIndicator.Invisible();
                    _connectedText.Invisible();
                    _retryButton.Enabled = true;
                }
            }
        }
    }
}
