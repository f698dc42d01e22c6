/*
 * Runs one background loop that takes messages from a bounded asynchronous collection and routes
 * each one by type: requests, responses and outgoing messages. A message with a Handler is
 * processed inline on the loop, so the next message waits for it. One without a Handler is passed
 * to the onMessage callback on a thread-pool task that the loop does not wait for. StartAsync
 * builds a fresh queue, collection, token and loop under a lock; StopAsync cancels and awaits that
 * loop, then clears the collection so that EnqueueAsync drops messages until the next start.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using LanriLio;
using LanriLio.Util;
using Nito.AsyncEx;

/// <summary>
/// MessageQueueService
/// The busy intersection of the application
/// </summary>
internal sealed class MessageQueueService
{
    /// <summary>
    /// Wraps _queue; it is null before the first start and after a stop, and EnqueueAsync discards
    /// messages while it is null.
    /// </summary>
    private AsyncCollection<Message> _process;
    private ConcurrentQueue<Message> _queue;
    private CancellationTokenSource _tokenSource;
    private readonly Logger _logger;
    private Task _task;
    private readonly AsyncLock _stateLock = new AsyncLock();
    private bool _active;
    private readonly MessageHandler2 _onMessage;
    /// <summary>
    /// AddAsync waits while this many messages are pending; the shorter constructor passes
    /// int.MaxValue, which leaves the collection practically unbounded.
    /// </summary>
    private readonly int _maxQueueSize;

    public MessageQueueService(MessageHandler2 onMessage, string nm)
        : this(onMessage, int.MaxValue, nm)
    {
    }

    public MessageQueueService(MessageHandler2 onMessage, int maxQueueSize, string nm)
    {
        _maxQueueSize = maxQueueSize;
        _onMessage = onMessage;           
        _logger = Logger.GetInstance("MessageBroker." + nm, "core");
    }

    public int Count
    {
        get
        {
            // StopAsync never clears _queue, so after a stop this still counts untaken messages
            // until the next StartAsync replaces the queue.
            if(this._queue==null)
            {
                return 0;
            }
            return this._queue.Count;
        }
    }

    public async Task StartAsync()
    {
        // The lock makes concurrent start and stop calls run one after another, and _active turns
        // a repeated call into a no-op.
        using (await _stateLock.LockAsync())
        {
            if (_active)
            {
                return;
            }
            _logger.Debug("Starting Message Broker");
            _queue = new ConcurrentQueue<Message>();
            _process = new AsyncCollection<Message>(_queue, maxCount:_maxQueueSize);
            _tokenSource = new CancellationTokenSource();
            _task = process(_tokenSource.Token);
            _active = true;
        }
    }

    public async Task StopAsync()
    {
        using (await _stateLock.LockAsync())
        {
            if (!_active)
            {
                return;
            }
            _active = false;
            _logger.Debug("Stopping Message Broker");
            _tokenSource.Cancel();
            try
            {
                // Waits for the loop to finish its current message and exit before the token
                // source is disposed.
                await _task;
            }
            catch(TaskCanceledException)
            {
                //this is an expected exception
            }
            _tokenSource.Dispose();
            // Messages still in the collection are not processed, and later EnqueueAsync calls
            // drop theirs.
            _process = null;
        }
    }

    public async Task EnqueueAsync(Message m)
    {
        // Reading the field once into a local stops a concurrent StopAsync from nulling it between
        // the check and the AddAsync call.
        var p = _process;
        if (p != null)
        {
            await p.AddAsync(m);
        }
    }

    async Task process(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                // Cancelling the token makes TakeAsync throw OperationCanceledException; it is
                // caught below, so the loop rechecks the token and exits.
                Message m = await _process.TakeAsync(token);
                // Awaited, so messages are taken one at a time and an inline handler delays every
                // message behind it.
                await dispatchMessage(m);
            }
            catch (OperationCanceledException)
            {
                //expected exception
            }
        }
    }

    private async Task dispatchMessage(Message m)
    {
        // All handler exceptions are swallowed here so one failing message cannot end the loop.
        try
        {
            if (m is Request2)
            {
                await handleRequest((Request2)m);
            }
            else if (m is Response2)
            {
                await handleResponse((Response2)m);
            }
            else if (m is Outgoing)
            {
                await handleOutgoing((Outgoing)m);
            }
            else
            {
                _logger.Error("Invalid message type: " + m.GetType().Name);
            }
        }
        catch (Exception)
        {
            //eat the exception here
        }
    }

    /// <summary>
    /// the message contained a request for response
    /// </summary>
    private async Task postRequest(Request2 m)
    {
        Response2 rm;
        try
        {
            rm = await m.SendAsync();
        }
        catch (Exception e)
        {
            _logger.Debug($"Error processing {m.Type}. Message={e.Message}");
            // A failed send still produces a response, so the caller always gets an answer. A
            // LanriLioException keeps its own Error; any other exception is wrapped with its
            // message.
            rm = m.CreateResponse();
            rm.Error = (e is LanriLioException) ? ((LanriLioException)e).Error : new ConfigurationError(e.Message, false);
        }

        // If SendAsync returns null, nothing is passed to onMessage.
        if (rm != null)
        {
            try
            {
                // The callback's task is not awaited, so the loop moves on while the response is
                // still being handled; this catch only sees exceptions thrown before the callback
                // returns its task.
                TaskExtensions2.ObserveExceptions(this._onMessage(rm), true);
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Error during execution of response {0} for request {1}: {2}", m.Type, rm.Type, e));
            }
        }
    }

    private void dispatchRequest(Request2 m)
    {
        // The loop does not wait, so requests without a Handler may run in parallel and finish out
        // of order.
        Task.Run(async () =>
        {
            try
            {
                await this._onMessage(m);
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("error when processing outgoing request {0}:{1}", m.Type, e));
            }
        });
    }

    private async Task handleRequest(Request2 m)
    {
        // With a Handler, the request is sent inline and its response goes back through onMessage;
        // without one, the whole request goes to onMessage.
        if (m.Handler != null)
        {
            await postRequest(m);
        }
        else
        {
            dispatchRequest(m);
        }
    }

    private async Task postResponse(Response2 m)
    {
        try
        {
            await m.Handle();
        }
        catch (Exception e)
        {
            // Failures are logged at Debug level and reach no caller.
            _logger.Debug(string.Format("Error handling response {0}:{1}", m.Type, e));
        }
    }

    /// <summary>
    /// the message is a response handed off to another thread for dispatch
    /// </summary>
    private void dispatchResponse(Response2 m)
    {
        Task.Run(async () =>
        {
            try
            {
                await this._onMessage(m);
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Error during execution of incoming response {0}:{1}", m.Type, e));
            }
        });
    }

    private async Task handleResponse(Response2 m)
    {
        // Same split as handleRequest: a response with a Handler runs Handle inline, and others go
        // to onMessage in the background.
        if (m.Handler != null)
        {
            await postResponse(m);
        }
        else
        {
            dispatchResponse(m);
        }
    }

    private async Task postOutgoing(Outgoing m)
    {
        try
        {
            // Awaited on the loop, so queued messages wait until the send finishes or fails.
            await m.Send();
        }
        catch (Exception e)
        {
            _logger.Debug("Error processing " + m.Type + ". Error=" + e.Message);
        }
    }

    private void dispatchOutgoing(Outgoing m)
    {
        Task.Run(async () =>
        {
            try
            {
                await this._onMessage(m);
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Error during execution of outgoing message {0}:{1}", m.Type, e));
            }
        });
    }

    private async Task handleOutgoing(Outgoing m)
    {
        // Follows the same Handler split as requests and responses.
        if (m.Handler != null)
        {
            await postOutgoing(m);
        }
        else
        {
            dispatchOutgoing(m);
        }
    }
}
