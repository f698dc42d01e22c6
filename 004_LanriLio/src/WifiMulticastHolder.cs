/*
 * Shares one Android Wi-Fi multicast lock among several owners. Each owner object is tracked in a
 * set, so it adds at most one reference to the reference-counted lock however often it calls
 * Acquire. Release drops that reference only if the owner holds one, and Dispose releases every
 * remaining reference and forgets all owners.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Net.Wifi;

internal class WifiMulticastHolder : IDisposable
{
    public static WifiMulticastHolder Instance { get; } = new WifiMulticastHolder(ResourceStrings.Lookup(11726));
    readonly HashSet<object> _multicastAcquired = new HashSet<object>();
    readonly string _tag;
    WifiManager _wifiManager;
    WifiManager.MulticastLock _multicastLock;
    volatile bool _isDisposed;

    public WifiMulticastHolder(string tag)
    {
        _tag = "[MulticastBalancer]" + tag;
    }

    public void Acquire(object obj) {
        lock (this) {
            // The WifiManager is fetched on every call. If the service is unavailable, the call
            // returns without recording the owner.
            _wifiManager = (WifiManager)AppHost.AppContext.GetSystemService(Context.WifiService);
            if (this._wifiManager == null)
                return;
            if (this._multicastLock == null)
            {
                this._multicastLock = this._wifiManager.CreateMulticastLock(this._tag);
                this._multicastLock.SetReferenceCounted(true);
            }
            if (_multicastAcquired.Add(obj))
            {
                this._multicastLock.Acquire();
            }
        }
    }

    public void Release(object obj)
    {
        lock (this)
        {
            if (this._multicastAcquired.Remove(obj))
            {
                if (this._multicastLock == null)
                    return;
                this._multicastLock.Release();
            }
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (this._isDisposed)
            return;
        if (disposing)
        {
            lock (this)
            {
                // Because the lock is reference counted, it is released repeatedly until IsHeld
                // reports false.
                while (this._multicastLock != null && this._multicastLock.IsHeld)
                    this._multicastLock.Release();
                this._multicastAcquired.Clear();
                this._multicastLock = null;
                this._wifiManager = null;
            }
        }
        this._isDisposed = true;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }
}
