/*
 * Runs Android NSD service resolutions one at a time through a single shared queue. Only the head
 * request is started on its NsdManager, and the rest wait behind it. ResolveRequest wraps the
 * caller's listener: when the platform reports success or failure, it forwards the callback and
 * then tells the queue to drop the head and start the next one. All list changes happen under one
 * lock. The running head cannot be removed by Cancel or CancelAll, which only drop waiting
 * requests.
 */
using Android.Net.Nsd;
using LanriLio.Util;
using System;
using System.Collections.Generic;

class NsdResolverQueue
{
    private static NsdResolverQueue _this;

    private static readonly object Lock = new object();

    /// <summary>
    /// Creates the single shared queue lazily under a static lock, so concurrent first calls get
    /// the same instance.
    /// </summary>
    public static NsdResolverQueue Instance()
    {
        lock (Lock)
        {
            if (_this == null)
                _this = new NsdResolverQueue();
            return _this;
        }
    }

    private readonly Logger log = Logger.GetInstance(ResourceStrings.Get(11630), ResourceStrings.Get(7670));
    private readonly object _lock = new object();
    private readonly List<ResolveRequest> _resolveListeners = new List<ResolveRequest>();

    private NsdResolverQueue()
    {
    }

    public ResolveRequest Enqueue(NsdManager nsdManager, NsdServiceInfo serviceInfo, NsdManager.IResolveListener resolveListener)
    {
        lock (_lock)
        {
            var newResolveListener = new ResolveRequest(this, nsdManager, serviceInfo, resolveListener);
            _resolveListeners.Add(newResolveListener);
            // A count of one means the list was empty, so nothing is running and the new request
            // starts at once; otherwise it waits for the head's callback.
            if (_resolveListeners.Count == 1) RunNextResolveListener(); //run this first if necessary
            return newResolveListener;
        }
    }

    public void CancelAll()
    {
        lock (_lock)
        {
            // Walks backwards so that removals don't shift the indexes still to visit; the head
            // stays, because RemoveResolveListener refuses it.
            for (int i = _resolveListeners.Count - 1; i >= 0; i--) //remove all others
            {
                RemoveResolveListener(_resolveListeners[i]);
            }
        }
    }

    private bool RemoveResolveListener(ResolveRequest resolveListener)
    {
        if (_resolveListeners.Count == 0) return false; //we dont have any listeners
        if (_resolveListeners[0] == resolveListener)
        {
            //cannot remove first (already running) resolver
            return false;
        }
        else
        {
            // Returns false when the request is no longer queued, for example because it has
            // already finished.
            return _resolveListeners.Remove(resolveListener);
        }
    }

    private bool SafeRemoveResolveListener(ResolveRequest resolveListener)
    {
        lock (_lock)
        {
            return RemoveResolveListener(resolveListener);
        }
    }

    private void RunNextResolveListener()
    {
        if (_resolveListeners.Count == 0) return;
        _resolveListeners[0].Start();
    }

    private void SafeRemoveFirstResolveListenerAndRunNext()
    {
        lock (_lock)
        {
            // Removes the head, which is the request that was running, then starts the new head if
            // there is one.
            if (_resolveListeners.Count > 0)
            {
                _resolveListeners.RemoveAt(0);
            }

            RunNextResolveListener();
        }
    }

    public class ResolveRequest : Java.Lang.Object, NsdManager.IResolveListener
    {
        private static readonly Logger log = Logger.GetInstance("LanriLio.ZeroConfig.NsdResolveListener", ResourceStrings.Get(7670));

        public readonly NsdManager manager;

        public readonly NsdServiceInfo serviceInfo;

        public readonly NsdManager.IResolveListener listener;

        private readonly NsdResolverQueue _owner;

        public ResolveRequest(NsdResolverQueue owner, NsdManager nsdManager, NsdServiceInfo serviceInfo, NsdManager.IResolveListener resolveListener)
        {
            _owner = owner;

            manager = nsdManager;
            this.serviceInfo = serviceInfo;
            listener = resolveListener;
        }

        public void Start()
        {
            manager.ResolveService(this.serviceInfo, this);
        }

        public void Cancel()
        {
            _owner.SafeRemoveResolveListener(this);
        }

        public void OnResolveFailed(NsdServiceInfo serviceInfo, [Android.Runtime.GeneratedEnum] NsdFailure errorCode)
        {
            listener.OnResolveFailed(serviceInfo, errorCode);

            // Forwards the result first and then advances the queue, so the next resolve starts
            // only after this one has been reported.
            _owner.SafeRemoveFirstResolveListenerAndRunNext();
        }

        public void OnServiceResolved(NsdServiceInfo serviceInfo)
        {
            listener.OnServiceResolved(serviceInfo);

            _owner.SafeRemoveFirstResolveListenerAndRunNext();
        }
    }
}
