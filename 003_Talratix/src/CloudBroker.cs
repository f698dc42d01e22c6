using Talratix.Cloud;
using Talratix.SwaggerV2.Api;
using Talratix.SwaggerV2.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix
{
    /// <summary>
    /// Return data from fetching an n-stage request
    /// </summary>
    internal class BrokerResult
    {
        /// <summary>
        /// Cancel is the default value, so a result status that is never set reads as cancelled
        /// rather than as success or error.
        /// </summary>
        public enum ResultStatus { Cancel, Success, Error };
        public bool Succeeded { get { return Status == ResultStatus.Success; } }
        public bool Failed { get { return Status == ResultStatus.Error; } }
        public bool Cancelled { get { return Status == ResultStatus.Cancel; } }

        public object Data { get; private set; }
        public ResultStatus Status { get; private set; }

        /// <summary>
        /// Only a successful result must carry data. Cancel and Error results are always built with
        /// null data in this file.
        /// </summary>
        public BrokerResult(ResultStatus status, object result)
        {
            Status = status;
            // Status is assigned first because Succeeded reads it. Moving this check above the
            // assignment would test the default Cancel status.
            if (Succeeded && result == null)
                throw new System.ArgumentNullException("Successful BrokerResult must always have non-null result data");
            Data = result;
        }
    }

    /// <summary>
    /// Cloud operation broker
    /// </summary>
    /// <remarks>
    /// Handles an n-stage cloud operation request,
    /// automatically raising UI busy notifier at start of fetching and ending it when done.
    /// Provides option to catch cloud fetch errors and store them in model.
    /// </remarks>
    internal class CloudBroker : ICloudCallContext, System.IDisposable
    {
        ICloudBrokerParent parent;

        CancellationTokenSource internalSource, linkedSource;
        CancellationToken externalToken;
        private object initialData;

        /// <summary>
        /// Next broker fetch ID to be served. When we serve one we increase this.
        /// Every new instance of CloudBroker has a unique ID so that if multiple
        /// instances are running at the same time we can keep track of how many are
        /// in progress by counting the unique ID's in our <see cref="CloudBrokerPool.brokers"/>
        /// counter.
        /// </summary>
        private static long fetchIdCounter = 1;

        /// <summary>
        /// Allocates the next available fetch ID, used to coordinate fetches between instances.
        /// The ID is unique.
        /// </summary>
        /// <returns>A new unique ID</returns>
        private static long AllocFetchId()
        {
            // Returns the value before the increment, so the first broker gets ID 1. The counter
            // is not guarded by a lock, so two brokers created at once on different threads could
            // receive the same ID.
            long id = fetchIdCounter;

            //Every fetch gets a unique (higher) ID
            fetchIdCounter++;

            //If we've reset 64 bit value to zero, set it to 1
            if (fetchIdCounter == 0)
                fetchIdCounter = 1;

            return id;
        }

        /// <summary>
        /// Get the associated data model
        /// </summary>
        public DataModel Model { get { return parent.Model; } }

        /// <summary>
        /// Get the fetch id
        /// </summary>
        public long Id { get; private set; }

        /// <summary>
        /// Indicates whether the broker is currently fetching something (including waiting).
        /// </summary>
        public bool Pending { get; private set; }

        /// <summary>
        /// Manual error handling.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Test if the broker has an error handler for manual handling.
        /// </summary>
        public bool HasError { get { return (Error != null); } }

        /// <summary>
        /// Get the cancellation token associated with this broker, if it exists.
        /// </summary>
        public CancellationToken CancelToken { get; private set; }

        /// <summary>
        /// List of functions that want to fetch something.
        /// </summary>
        private List<RequestFn> fetchers = new List<RequestFn>();

        /// <summary>
        /// A default CancellationToken means "no external token". In that case only the internal
        /// source is used, and no linked source is created.
        /// </summary>
        public CloudBroker(ICloudBrokerParent parent, CancellationToken ctoken)
        {
            this.parent = parent;
            externalToken = ctoken;
            Id = AllocFetchId();
            Pending = false;
            Error = null;

            internalSource = new CancellationTokenSource();
            // When an external token is supplied, the linked source lets either the caller or
            // Cancel() stop the fetch through a single CancelToken.
            if (ctoken != default(CancellationToken))
            {
                linkedSource = CancellationTokenSource.CreateLinkedTokenSource(ctoken, internalSource.Token);
                CancelToken = linkedSource.Token;
            } else
                CancelToken = internalSource.Token;
        }

        /// <summary>
        /// Dispose the broker
        /// </summary>
        public void Dispose()
        {
            DisposeToken(false);
            if (this.parent != null)
            {
                this.parent.DeregisterBroker(this);
                this.parent = null;
            }
        }

        /// <summary>
        /// Dispose the associated cancellation token.
        /// </summary>
        /// <remarks>
        /// In turn, this prevents further attempts to retry fetches (until the broker is reset).
        /// Handlers should check if this method is called so that they do not try to retry.
        /// </remarks>
        /// <param name="cancel">Whether to cancel fetcher operation as well as disposing token</param>
        private void DisposeToken(bool cancel)
        {
            // Each source is detached from its field before it is cancelled and disposed, so a
            // second call finds null and does nothing.
            var source = internalSource;
            internalSource = null; //purposefully set this _before_ cancel() call, so that HasCancellationToken can test for this
            if (source != null)
            {
                if (cancel)
                    source.Cancel();
                source.Dispose();
            }
            source = linkedSource;
            linkedSource = null;
            if (source != null)
                source.Dispose();
            // After disposal CancelToken is the default token, which can never be cancelled.
            // Fetchers that run afterwards therefore cannot observe a cancel.
            CancelToken = new CancellationToken();
        }

        /// <summary>
        /// Create an error result for preinitialized error handling broker
        /// </summary>
        /// <param name="id">id number</param>
        /// <param name="e">exception</param>
        internal CloudBroker(long id, Exception e)
        {
            // This constructor sets no parent, sources or token. Dispose on such an instance only
            // clears nulls.
            this.Id = id;
            this.Error = e;
        }

        /// <summary>
        /// Retry current fetch, if it exists
        /// </summary>
        /// <remarks>
        /// Requires that <see cref="ExecAsync(Talratix.Cloud.DataBroker.OnErrorHandler, object)">ExecAsync</see>
        /// must have been called previously.
        /// </remarks>
        /// <param name="onError"></param>
        /// <returns>Result of retry</returns>
        public async Task<BrokerResult> RetryAsync(DataBroker.OnErrorHandler onError)
        {
            // The data last passed to ExecAsync is replayed, and the same fetcher list is run
            // again from the first stage.
            return await ExecAsync(onError, initialData);
        }

        /// <summary>
        /// Add a new fetcher in sequence of multi-stage fetch request
        /// </summary>
        /// <param name="fn">fetch function to add</param>
        public void Add(RequestFn fn)
        {
            fetchers.Add(fn);
        }

        /// <summary>
        /// Execute a fetch
        /// </summary>
        /// <param name="onError">optional error handler. Can also be null. Will prevent automatic data model error taint on failed fetch.</param>
        /// <param name="initialData">Initial data to pass to fetcher</param>
        /// <returns>data broker result</returns>
        public async Task<BrokerResult> ExecAsync(DataBroker.OnErrorHandler onError, object initialData = null)
        {
            // While the pool-wide CancelAll flag is set, nothing is registered with the pool and
            // Error keeps its previous value.
            if (CloudBrokerPool.CancelAll)
            {
                return new BrokerResult(BrokerResult.ResultStatus.Cancel, null);
            }
            //reset errors
            Error = null;

            Pending = true;
            // The broker is registered under its Id, and Dictionary.Add throws if that Id is
            // already present. Calling ExecAsync again on a broker that is still pending therefore
            // throws before the try block is entered.
            CloudBrokerPool.BeginFetch(this);
            this.initialData = initialData;

            object fetched = initialData;
            try
            {                
                // Each stage receives the previous stage's output. With no fetchers, the initial
                // data becomes the result, and a null initial value makes the Success constructor
                // throw; that throw is caught below and reported as an error.
                foreach (var fetcher in fetchers)
                    fetched = await fetcher(this, fetched);
                Pending = false;
                var result = new BrokerResult(BrokerResult.ResultStatus.Success, fetched);
                CloudBrokerPool.CompleteFetch(this);
                return result;
            }
            catch (OperationCanceledException)
            {
                CloudBrokerPool.CompleteFetch(this);
                return new BrokerResult(BrokerResult.ResultStatus.Cancel, null);
            }
            catch (Exception e)
            {
                Error = e;
                var aex = e as ApiException;
                if (aex != null)
                {
                    AppContext.HandleCloudError(aex);
                }

                bool? handled = null;
                // The broker leaves the pool before the handler runs, so the handler may retry it.
                // The handler's return value decides whether the error is added to the data
                // model. A null handler, or a false result, means the error is added.
                CloudBrokerPool.CompleteFetch(this);
                handled = (onError != null ? onError(new DataErrorArgs { Ex = e }) : (bool?)null);
                if (handled == null || !handled.Value)
                    AppContext.LocalDataModel?.ActionAddError(e);
                Util.LogEx(e);
                return new BrokerResult(BrokerResult.ResultStatus.Error, null);
            }
            finally
            {
                // Pending is cleared on every exit path, including the error and cancel paths,
                // which do not clear it themselves.
                Pending = false;
            }

        }

        public void Cancel()
        {
            // Once cancelled, the broker's token can no longer be cancelled again, because
            // DisposeToken replaces it with a default token.
            DisposeToken(true); //this will also cancel the associated request task
        }
    }

    /// <summary>
    /// Keep track of outstanding broker requests
    /// </summary>
    internal static class CloudBrokerPool
    {
        /// <summary>
        /// The dictionary is keyed by fetch ID and has no locking, so it assumes all fetches begin
        /// and end on one thread.
        /// </summary>
        private static Dictionary<long, CloudBroker> brokers = new Dictionary<long, CloudBroker>();
        public static bool CancelAll { get; set; }

        public static void BeginFetch(CloudBroker broker)
        {
            brokers.Add(broker.Id, broker);
            
        }

        public static void CompleteFetch(CloudBroker broker)
        {
            brokers.Remove(broker.Id);
        }

        public static void CancelFetches()
        {
            // A snapshot is taken with ToArray because Cancel can cause fetches to complete and
            // remove themselves from the dictionary during the loop.
            foreach (var kv in brokers.ToArray())
                kv.Value.Cancel();
        }
    }
}
