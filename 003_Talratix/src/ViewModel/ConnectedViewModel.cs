/*
 * Provides a base for view models that load data once, can refresh it, and observe live updates
 * while a session proxy connection is up. InitAsync runs the InitInternalAsync hook under initLock
 * and publishes its outcome through InitTCS. StartObservingAsync and StopObservingAsync await
 * InitTCS before taking observeLock. Once observation has started, the instance subscribes to
 * session proxy connection messages. On connect it restarts observation; on disconnect it stops
 * observation but keeps the subscription. Errors go into ErrorSummary and ErrorDetails through
 * SetError or the handlers given to DataBroker.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Nito.AsyncEx;

namespace Talratix.ViewModel
{
    internal abstract class ConnectedViewModel : BaseViewModel
    {
        protected bool isObserving { get; private set; }

        /// <summary>
        /// Completes with the final Initialized value of the latest InitAsync, and is canceled when
        /// a newer InitAsync begins, so start/stop calls waiting on an older attempt give up. While
        /// it is null, before any InitAsync, start and stop don't wait.
        /// </summary>
        TaskCompletionSource<bool> InitTCS;

        private string errorSummary;
        public bool HasError { get { return !String.IsNullOrEmpty(ErrorSummary); } }
        public string ErrorSummary
        {
            get { return errorSummary; }
            set
            {
                errorSummary = value;
                OnPropertyChanged(nameof(ErrorSummary));
                // HasError has no setter of its own, so it is announced here whenever the summary
                // it is computed from changes.
                OnPropertyChanged(nameof(HasError));
            }
        }

        private string errorDetails;
        public string ErrorDetails
        {
            get { return errorDetails; }
            set
            {
                errorDetails = value;
                OnPropertyChanged(nameof(ErrorDetails));
            }
        }

        private bool initialized;
        public bool Initialized
        {
            get { return initialized; }
            private set
            {
                initialized = value;
                OnPropertyChanged(nameof(Initialized));
            }
        }

        /// <summary>
        /// Keeps the handler from being subscribed twice; set after the first successful start and
        /// cleared only by an explicit stop, never by a proxy disconnection.
        /// </summary>
        bool isSubscribedToSessionProxyListener = false;

        protected string DefaultErrorSummary { get; set; } = I18N.String(I18N.UtilGenericErrorSummary);

        /// <summary>
        /// Derived classes report a version stamp of their data here; the base returns 0, which
        /// keeps LastUpdatedTimestamp at 0 and so disables the catch-up refresh in
        /// StartObservingAsync.
        /// </summary>
        protected virtual long GetLastUpdatedTimestamp() { return 0; }
        long LastUpdatedTimestamp = 0;

        /// <summary>
        /// Token of the last StartObservingAsync that passed the Initialized check; the connect
        /// handler passes it on when restarting observation.
        /// </summary>
        protected CancellationToken EventToken
        {
            get { return eventToken; }
            private set { eventToken = value; }
        }

        /// <summary>
        /// initLock serializes InitAsync, RefreshAsync and both connection handlers; observeLock
        /// serializes the bodies of start and stop, which the handlers call while already holding
        /// initLock.
        /// </summary>
        private readonly AsyncLock initLock = new AsyncLock();
        private readonly AsyncLock observeLock = new AsyncLock();

        protected ConnectedViewModel() : base()
        {
            DefaultErrorHandler = defaultErrorHandler;

            SessionProxyConnectionStatusChangedHandler = Util.GetSessionProxyStateHandler(
                async (cancellationToken) =>
                {
                    // Holding initLock keeps the restart from interleaving with InitAsync or
                    // RefreshAsync; EventToken is passed rather than the callback's own token.
                    using (await initLock.LockAsync())
                    {
                        try
                        {
                            await StartObservingAsync(EventToken);
                        }
                        catch (Exception ex)
                        {
                            Util.LogEx(ex);
                            DebugAlert.Fail("OnConnected handler threw an exception");
                        }
                    }
                },
                async () =>
                {
                    using (await initLock.LockAsync())
                    {
                        try
                        {
                            // Passing true marks a disconnection, so the message subscription
                            // stays in place and the next connect can resume;
                            // AppContext.LogoutToken bounds the stop.
                            await StopObservingAsync(true, AppContext.LogoutToken);
                        }
                        catch (Exception ex)
                        {
                            Util.LogEx(ex);
                            DebugAlert.Fail("OnDisconnected handler threw an exception");
                        }
                    }
                }
            );
        }

        protected DataBroker DataBroker { get; } = new DataBroker();
        public DataBroker.OnErrorHandler DefaultErrorHandler;
        Action<SessionProxyConnectionStateMessage> SessionProxyConnectionStatusChangedHandler;


        /// <summary>
        /// The previous InitTCS is canceled before waiting for initLock, so start/stop calls
        /// blocked on it return false; the new TCS is published first so later calls wait for this
        /// attempt. Exceptions from InitInternalAsync are logged and reported as false, and the
        /// finally block completes the TCS in every case.
        /// </summary>
        public async Task<bool> InitAsync(CancellationToken cancellationToken)
        {
            Initialized = false;

            if (InitTCS != null)
                InitTCS.TrySetCanceled();

            var tcs = new TaskCompletionSource<bool>();
            InitTCS = tcs;
            using (await initLock.LockAsync())
            {
                try
                {
                    bool ret = await InitInternalAsync(cancellationToken);
                    Initialized = ret;
                    return ret;
                }
                catch (Exception ex)
                {
                    Util.LogEx(ex);
                    DebugAlert.Fail("Initialization threw an exception");
                    return false;
                }
                finally
                {
                    tcs.TrySetResult(Initialized);
                }
            }
        }


        public async Task<bool> RefreshAsync(CancellationToken cancellationToken)
        {
            using (await initLock.LockAsync())
            {
                if (Initialized)
                {
                    try
                    {
                        return await RefreshInternalAsync(cancellationToken, force: true);
                    }
                    catch (Exception ex)
                    {
                        Util.LogEx(ex);
                        DebugAlert.Fail("Initialization threw an exception");
                        return false;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// If the latest initialization was superseded, awaiting its canceled task throws
        /// TaskCanceledException and the method returns false; an initialization that returned
        /// false also yields false. Calling while already observing returns true at once. Data that
        /// changed while stopped must be refreshed successfully before observation resumes.
        /// </summary>
        public async Task<bool> StartObservingAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (!((InitTCS == null) || await InitTCS.Task))
                    return false;

                using (await observeLock.LockAsync())
                {
                    if (isObserving)
                        return true;

                    if (Initialized)
                    {
                        EventToken = cancellationToken;

                        try
                        {
                            // Example: stopped when the source reported 100; if it now reports 150
                            // the forced refresh runs and the stamp becomes 150, if it still
                            // reports 100 the refresh is skipped, and a stamp of 0 always skips
                            // it.
                            if ((LastUpdatedTimestamp != 0) && (LastUpdatedTimestamp != GetLastUpdatedTimestamp()))
                            {
                                if (!await RefreshInternalAsync(cancellationToken, force: true))
                                    return false;

                                LastUpdatedTimestamp = GetLastUpdatedTimestamp();
                            }


                            isObserving = await StartObservingInternalAsync(cancellationToken);
                            if (isObserving && !isSubscribedToSessionProxyListener)
                            {
                                SessionProxyConnectionStateMessage.Subscribe(SessionProxyConnectionStatusChangedHandler);
                                isSubscribedToSessionProxyListener = true;
                            }

                            return isObserving;
                        }
                        catch (Exception ex)
                        {
                            Util.LogEx(ex);
                            DebugAlert.Fail("StartObserving threw an exception");
                            return false;
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return false;
            }

            return false;

        }

        public async Task<bool> StopObservingAsync(CancellationToken ctoken)
        {
            return await StopObservingAsync(false, ctoken);
        }

        /// <summary>
        /// An explicit stop unsubscribes even when nothing is being observed. isObserving is
        /// cleared and the data stamp saved before StopObservingInternalAsync runs, so a later
        /// start can tell whether a refresh is needed even if the internal stop fails. Stopping
        /// while not observing counts as success.
        /// </summary>
        private async Task<bool> StopObservingAsync(bool sessionProxyDisconnection, CancellationToken cancellationToken)
        {
            try
            {
                if (!((InitTCS == null) || await InitTCS.Task))
                    return false;

                using (await observeLock.LockAsync())
                {
                    try
                    {
                        if (isSubscribedToSessionProxyListener && !sessionProxyDisconnection)
                        {
                            SessionProxyConnectionStateMessage.Unsubscribe(SessionProxyConnectionStatusChangedHandler);
                            isSubscribedToSessionProxyListener = false;
                        }

                        if (!isObserving)
                            return true;

                        isObserving = false;
                        LastUpdatedTimestamp = GetLastUpdatedTimestamp();
                        return await StopObservingInternalAsync(sessionProxyDisconnection, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        Util.LogEx(ex);
                        DebugAlert.Fail("StopObserving threw an exception");
                        return false;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return false;
            }

            return false;
        }

        public void ClearError()
        {
            ErrorSummary = null;
            ErrorDetails = null;
        }
        CancellationToken eventToken;

        protected void SetError(Exception ex)
        {
            (string summary, string details, _) = Util.ExtractError(ex, DefaultErrorSummary);

            ErrorSummary = summary;
            ErrorDetails = details;

        }

        /// <summary>
        /// The summary is the caller's text; details come from the exception when one is given and
        /// are cleared otherwise, so details from an earlier error don't linger.
        /// </summary>
        protected void SetError(string summary, Exception ex = null)
        {
            ErrorSummary = summary;
            if (ex != null)
            {
                (_, string details, _) = Util.ExtractError(ex, "");
                ErrorDetails = details;
            }
            else
            {
                ErrorDetails = null;
            }
        }

        private bool defaultErrorHandler(DataErrorArgs args)
        {
            SetError(args.Ex);
            Util.LogEx(args.Ex);
            return true;
        }

        protected DataBroker.OnErrorHandler CreateErrorHandler(string errorSummary)
        {
            return (args) =>
            {
                Util.LogEx(args.Ex);
                this.ErrorSummary = errorSummary;
                this.ErrorDetails = Util.ExToString(args.Ex);
                return true;
            };
        }

        /// <summary>
        /// Default hooks report success without doing anything; returning false from
        /// InitInternalAsync leaves Initialized false, and that blocks observation.
        /// </summary>
        protected virtual Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<bool>(true);
        }

        protected virtual Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force) 
        {
            return Task.FromResult<bool>(true);
        }

        protected virtual Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<bool>(true);
        }

        protected virtual Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            return Task.FromResult<bool>(true);
        }

    }
}
