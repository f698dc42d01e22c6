/*
 * Captures one Android network at construction time as a NetworkInterfaceInfo: its handle as the
 * name, its connection state, its classified type, and its address ranges with prefix lengths.
 * Nothing is refreshed later, so a changed network needs a new snapshot, which GetAdvertised
 * builds on each call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.Net;
using LanriLio.Network;
using NetworkType = LanriLio.Network.NetworkType;

class NetworkSnapshot : NetworkInterfaceInfo
{
    private List<AddressEntry> addressRanges = new List<AddressEntry>();
    private readonly global::Android.Net.Network network;
    private readonly string id;
    private bool connected = false;
    private readonly NetworkType networkType;

    public NetworkSnapshot(global::Android.Net.Network network, NetworkInfo networkInfo, LinkProperties linkProperties)
    {
        this.network = network;
        id = network.NetworkHandle.ToString();
        connected = networkInfo.IsConnected;
        // Classification runs before the addresses are read, and its exceptions escape the
        // constructor, so a vanished network yields no snapshot.
        networkType = ClassifyNetwork(network);

        // A null address list leaves the snapshot with no ranges rather than failing.
        if (linkProperties.LinkAddresses != null)

            foreach (LinkAddress linkAddress in linkProperties.LinkAddresses)
                addressRanges.Add(new AddressEntry(linkAddress.Address.ToIPAddress(), linkAddress.PrefixLength));
    }

    public global::Android.Net.Network Network => network;

    public override string Name => id;

    public override bool IsActive => connected;

    /// <summary>
    /// Callers get a read-only wrapper over the internal list, so they cannot add or remove ranges.
    /// </summary>
    public override IList<AddressEntry> Addresses => addressRanges.AsReadOnly();

    public override NetworkType Type => networkType;

    /// <summary>
    /// Gets the type of a network based on its transport
    /// type.
    /// </summary>
    /// <returns>
    /// The <see cref="NetworkType"/> value.
    /// </returns>
    public static NetworkType ClassifyNetwork(global::Android.Net.Network network)
    {
        if (network == null)
            throw new ArgumentNullException(nameof(network));

        NetworkCapabilities capabilities = ConnectivityManager.FromContext(AppHost.AppContext).GetNetworkCapabilities(network);

        if (capabilities == null)
            throw new ArgumentException("Network does not exist", nameof(network));

        // Checks run in priority order: a network with both Ethernet and Wi-Fi transports counts
        // as Ethernet, and a Wi-Fi network with the P2P capability falls through to the cellular
        // check and then to Other.
        if (capabilities.HasTransport(TransportType.Ethernet))
            return NetworkType.Ethernet;

        if (capabilities.HasTransport(TransportType.Wifi) &&
            !capabilities.HasCapability(NetCapability.WifiP2p))
                return NetworkType.Wifi;

        if (capabilities.HasTransport(TransportType.Cellular))
            return NetworkType.Mobile;

        return NetworkType.Other;
    }
}
