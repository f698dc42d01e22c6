/*
 * Tracks Android network availability and reports it through two events: ServicesChanged carries a
 * freshly built list of network snapshots on every change, and Refreshed fires when the tracked
 * set goes from empty to non-empty or back. Advertise subscribes to two callback relays and
 * registers them with the ConnectivityManager. Their handlers keep two dictionaries of networks
 * keyed by handle and rebuild the list through GetAdvertised. Withdraw undoes what Advertise set
 * up. If registration is refused on Android 6.0, the monitor falls back to a limited mode that
 * only listens and only reports the active network.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Net;
using Android.OS;
using LanriLio.Network;
using LanriLio.Util;

class NetworkMonitor : IServiceAdvertiser
{
    private EventHandler<IList<NetworkInterfaceInfo>> networksChanged;
    private EventHandler<EventArgs> availabilityChanged;
    private readonly ConnectivityManager connectivityManager;
    private readonly NetworkCallbackRelay wifiCallback;
    /// <summary>
    /// Set only by the Android 6.0 fallback in Advertise; it makes GetAdvertised report just the
    /// active network and makes Withdraw skip the callback that was not registered.
    /// </summary>
    private bool limited;
    private readonly NetworkCallbackRelay callback;

    public event EventHandler<IList<NetworkInterfaceInfo>> ServicesChanged
    {
        // Subscribing swaps in a combined delegate with compare-and-exchange and retries if
        // another thread changed the field in the meantime, so concurrent add and remove calls
        // lose no handler without taking a lock.
        add
        {
            EventHandler<IList<NetworkInterfaceInfo>> handler;
            EventHandler<IList<NetworkInterfaceInfo>> d = networksChanged;
            do
            {
                handler = d;
                EventHandler<IList<NetworkInterfaceInfo>> combined = (EventHandler<IList<NetworkInterfaceInfo>>)Delegate.Combine(handler, value);
                d = System.Threading.Interlocked.CompareExchange(ref networksChanged, combined, handler);
            } while (d != handler);
        }
        remove
        {
            EventHandler<IList<NetworkInterfaceInfo>> handler;
            EventHandler<IList<NetworkInterfaceInfo>> d = networksChanged;
            do
            {
                handler = d;
                EventHandler<IList<NetworkInterfaceInfo>> combined = (EventHandler<IList<NetworkInterfaceInfo>>)Delegate.Remove(handler, value);
                d = System.Threading.Interlocked.CompareExchange(ref networksChanged, combined, handler);
            } while (d != handler);
        }
    }

    public event EventHandler<EventArgs> Refreshed
    {
        add
        {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> d = availabilityChanged;
            do
            {
                handler = d;
                EventHandler<EventArgs> combined = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
                d = System.Threading.Interlocked.CompareExchange(ref availabilityChanged, combined, handler);
            } while (d != handler);
        }
        remove
        {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> d = availabilityChanged;
            do
            {
                handler = d;
                EventHandler<EventArgs> combined = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
                d = System.Threading.Interlocked.CompareExchange(ref availabilityChanged, combined, handler);
            } while (d != handler);
        }
    }

    /// <summary>
    /// Holds networks reported by callback, keyed by network handle; suspendedNetworks holds those
    /// reported by wifiCallback. Only their combined count is used, to decide when Refreshed fires.
    /// </summary>
    private Dictionary<long, global::Android.Net.Network> availableNetworks = new Dictionary<long, global::Android.Net.Network>();
    private Dictionary<long, global::Android.Net.Network> suspendedNetworks = new Dictionary<long, global::Android.Net.Network>();

    public NetworkMonitor()
    {
        connectivityManager = ConnectivityManager.FromContext(AppHost.AppContext);
        callback = new NetworkCallbackRelay(AppHost.AppContext);
        wifiCallback = new NetworkCallbackRelay(AppHost.AppContext);
    }

    public void Advertise()
    {
        // The request passed to wifiCallback matches networks with the Internet capability; the
        // one passed to callback matches Ethernet or Wi-Fi transport.
        NetworkRequest wifiCapabilities = new NetworkRequest.Builder()
            .AddCapability(NetCapability.Internet)
            .Build();

        NetworkRequest otherCapabilities = new NetworkRequest.Builder()
            .AddTransportType(TransportType.Ethernet)
            .AddTransportType(TransportType.Wifi)
            .Build();

        callback.Available += OnCallbackAvailable;
        callback.Lost += OnCallbackLost;
        callback.LinkChanged += OnCallbackLinkChanged;

        wifiCallback.Available += OnWifiCallbackAvailable;
        wifiCallback.Lost += OnWifiCallbackLost;
        wifiCallback.LinkChanged += OnWifiCallbackLinkChanged;

        try
        {
            connectivityManager.RequestNetwork(wifiCapabilities, wifiCallback);
            connectivityManager.RequestNetwork(otherCapabilities, callback);
        }

        catch (Java.Lang.SecurityException)
        {
            // The SecurityException is absorbed only on Android 6.0; on any other version it
            // propagates to the caller.
            if (Build.VERSION.SdkInt != BuildVersionCodes.M)
                throw;

            limited = true;
            NetworkRequest request = new NetworkRequest.Builder().Build();
            // The fallback listens passively with a default request, and only wifiCallback is
            // registered, so availableNetworks stays empty in this mode.
            connectivityManager.RegisterNetworkCallback(request, wifiCallback);
        }
    }

    private void OnWifiCallbackLost(object sender, global::Android.Net.Network network)
    {
        // Removing an unknown handle changes nothing, yet if both dictionaries were already empty
        // the count check below still raises Refreshed.
        suspendedNetworks.Remove(network.NetworkHandle);

        if (availableNetworks.Count + suspendedNetworks.Count == 0)
            availabilityChanged?.Invoke(this, EventArgs.Empty);

        networksChanged?.Invoke(this, GetAdvertised());
    }

    private void OnWifiCallbackAvailable(object sender, global::Android.Net.Network network)
    {
        // The indexer overwrites a repeated handle, so a duplicate Available leaves the count
        // unchanged. Refreshed fires when the total becomes exactly 1: the first network arrives,
        // the total is 1 and it fires; a second arrives, the total is 2 and it does not.
        suspendedNetworks[network.NetworkHandle] = network;

        if (availableNetworks.Count + suspendedNetworks.Count == 1)
            availabilityChanged?.Invoke(this, EventArgs.Empty);

        networksChanged?.Invoke(this, GetAdvertised());
    }

    private void OnWifiCallbackLinkChanged(object sender, NetworkCallbackRelay.NetworkLinkArgs e)
    {
        // A link change alters addresses but not membership, so only the snapshot list is rebuilt
        // and Refreshed is not raised.
        networksChanged?.Invoke(this, GetAdvertised());
    }

    private void OnCallbackLinkChanged(object sender, NetworkCallbackRelay.NetworkLinkArgs e)
    {
        networksChanged?.Invoke(this, GetAdvertised());
    }

    private void OnCallbackLost(object sender, global::Android.Net.Network network)
    {
        // Refreshed is raised when the last tracked network across both dictionaries disappears; a
        // network reported by both callbacks counts twice and must be lost from both before the
        // total reaches zero.
        availableNetworks.Remove(network.NetworkHandle);

        if (availableNetworks.Count + suspendedNetworks.Count == 0)
            availabilityChanged?.Invoke(this, EventArgs.Empty);

        networksChanged?.Invoke(this, GetAdvertised());
    }

    private void OnCallbackAvailable(object sender, global::Android.Net.Network e)
    {
        availableNetworks[e.NetworkHandle] = e;

        if (availableNetworks.Count + suspendedNetworks.Count == 1)
            availabilityChanged?.Invoke(this, EventArgs.Empty);

        networksChanged?.Invoke(this, GetAdvertised());
    }

    public void Withdraw()
    {
        callback.Available -= OnCallbackAvailable;
        callback.Lost -= OnCallbackLost;
        callback.LinkChanged -= OnCallbackLinkChanged;

        wifiCallback.Available -= OnWifiCallbackAvailable;
        wifiCallback.Lost -= OnWifiCallbackLost;
        wifiCallback.LinkChanged -= OnWifiCallbackLinkChanged;

        // wifiCallback is registered in both normal and limited modes, so it is always
        // unregistered; callback is unregistered only outside limited mode.
        connectivityManager.UnregisterNetworkCallback(wifiCallback);

        if (limited)

            return;

        connectivityManager.UnregisterNetworkCallback(callback);
    }

    public bool IsAdvertising()
    {
        NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;

        // A null ActiveNetworkInfo, meaning no default network, compares unequal to true and gives
        // false.
        return networkInfo?.IsConnected == true;
    }

    public IList<NetworkInterfaceInfo> GetAdvertised()
    {
        IList<NetworkInterfaceInfo> platformNetworks = new List<NetworkInterfaceInfo>();
        global::Android.Net.Network[] networks;

        // In limited mode only the default network is inspected, giving an empty or single-element
        // list.
        if (limited)
        {
            global::Android.Net.Network activeNetwork = connectivityManager.ActiveNetwork;
            networks = activeNetwork != null ? new global::Android.Net.Network[] { activeNetwork } : new global::Android.Net.Network[0];
        }
        else
            networks = connectivityManager.GetAllNetworks();

        foreach (global::Android.Net.Network network in networks)
        {
            NetworkInfo networkInfo = connectivityManager.GetNetworkInfo(network);
            LinkProperties linkProperties = connectivityManager.GetLinkProperties(network);

            // A network can disappear between listing and querying, leaving null info or link
            // properties; such networks are skipped.
            if (networkInfo == null || linkProperties == null)
                continue;

            // ClassifyNetwork throws ArgumentException when the network has no capabilities left;
            // that exception and ArgumentNullException drop just that network from the list.
            try
            {
                NetworkSnapshot platformNetwork = new NetworkSnapshot(network, networkInfo, linkProperties);
                platformNetworks.Add(platformNetwork);
            }

            catch (ArgumentNullException)
            {
            }

            catch (ArgumentException)
            {
            }
        }

        // Each call builds a new list, so handlers receive a snapshot that later changes do not
        // alter.
        return platformNetworks;
    }

    /// <summary>
    /// Forwards the platform's callbacks to public delegate fields, so the monitor can attach and
    /// detach handlers on each relay instance.
    /// </summary>
    private class NetworkCallbackRelay : ConnectivityManager.NetworkCallback
    {
        private ConnectivityManager connectivityManager;
        public EventHandler<global::Android.Net.Network> Available;
        public EventHandler<NetworkLinkArgs> LinkChanged;
        public EventHandler<global::Android.Net.Network> Lost;

        public NetworkCallbackRelay(Context context)
        {
            connectivityManager = (ConnectivityManager)context.ApplicationContext.GetSystemService(Context.ConnectivityService);
        }

        public override void OnAvailable(global::Android.Net.Network network)
        {
            Available?.Invoke(this, network);
        }

        public override void OnLinkPropertiesChanged(global::Android.Net.Network network, LinkProperties linkProperties)
        {
            LinkChanged?.Invoke(this, new NetworkLinkArgs() { Network = network, LinkProperties = linkProperties });
        }

        public override void OnLost(global::Android.Net.Network network)
        {
            Lost?.Invoke(this, network);
        }

        internal class NetworkLinkArgs : EventArgs
        {
            public global::Android.Net.Network Network;
            public LinkProperties LinkProperties;
        }
    }
}
