/*
 * Supplies interface lists from the operating system through System.Net.NetworkInformation.
 * Advertise reports the current list at once and then sends a full fresh enumeration on every
 * address change. Availability changes are passed on as Refreshed. SystemNetworkInterface turns
 * each NetworkInterface into a NetworkInterfaceInfo snapshot taken at construction.
 */
extern alias IPNetwork2;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using LanriLio.Network;

internal class SystemNetworkSource : IServiceAdvertiser
{
    public event EventHandler<IList<NetworkInterfaceInfo>> ServicesChanged;

    public event EventHandler<EventArgs> Refreshed;

    public void Advertise()
    {
        // Reporting before subscribing gives listeners an initial list without waiting for the
        // first address change.
        NetworkChange_NetworkAddressChanged(this, EventArgs.Empty);
        NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
    }

    public void Withdraw()
    {
        NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
        NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
    }

    void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
    {
        ServicesChanged?.Invoke(this, GetAdvertised());
    }

    /// <summary>
    /// Builds a new list on each call and drops interfaces whose type maps to Other, such as
    /// loopback or tunnel adapters.
    /// </summary>
    public IList<NetworkInterfaceInfo> GetAdvertised()
    {
        var result = new List<NetworkInterfaceInfo>();
        NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

        foreach (NetworkInterface face in interfaces)
        {
            var hnd = new SystemNetworkInterface(face);
            if (hnd.Type != NetworkType.Other)
            {
                result.Add(hnd);
            }
        }
        return result;
    }

    void NetworkChange_NetworkAvailabilityChanged(object sender, EventArgs e)
    {
        // Forwards the original sender, not this source.
        Refreshed?.Invoke(sender, EventArgs.Empty);
    }

    public bool IsAdvertising()
    {
        return NetworkInterface.GetIsNetworkAvailable();
    }
}

internal class SystemNetworkInterface : NetworkInterfaceInfo
{
    string _name;
    bool _isValid;
    List<AddressEntry> _ips = new List<AddressEntry>();
    NetworkType _type;

    public override string Name
    {
        get { return _name; }
    }

    public override bool IsActive
    {
        get { return _isValid; }
    }

    public override IList<AddressEntry> Addresses
    {
        get { return _ips.AsReadOnly(); }
    }

    public override NetworkType Type
    {
        get { return _type; }
    }

    public SystemNetworkInterface(NetworkInterface i)
    {
        _type = GetTypeFromInterface(i.NetworkInterfaceType);

        _name = i.Name;

        foreach (UnicastIPAddressInformation ip in i.GetIPProperties().UnicastAddresses)
        {
            int _ipSubnet = IPNetwork2::System.Net.IPNetwork.ToCidr(ip.IPv4Mask);
            _ips.Add(new AddressEntry(ip.Address, _ipSubnet));
        }

        // An interface counts as active only when it is Up and has at least one unicast address.
        this._isValid = i.OperationalStatus == OperationalStatus.Up && this.Addresses.Count > 0;
    }

    /// <summary>
    /// Only Ethernet, Wifi and mobile broadband kinds are kept. Every other kind returns Other and
    /// is filtered out by GetAdvertised.
    /// </summary>
    static NetworkType GetTypeFromInterface(NetworkInterfaceType interfaceType)
    {
        switch (interfaceType)
        {
            case NetworkInterfaceType.Ethernet:
            case NetworkInterfaceType.GigabitEthernet:
                return NetworkType.Ethernet;
            case NetworkInterfaceType.Wireless80211:
                return NetworkType.Wifi;
            case NetworkInterfaceType.Wman:
            case NetworkInterfaceType.Wwanpp:
            case NetworkInterfaceType.Wwanpp2:
                return NetworkType.Mobile;
        }

        return NetworkType.Other;
    }
    
}
