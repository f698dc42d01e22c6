/*
 * Models network interfaces and turns interface lists from an IServiceAdvertiser into change
 * notifications. NetworkInterfaceInfo describes one interface with its addresses, and each
 * AddressEntry keeps an address, a prefix length and the mask derived from them. NetworkMonitor2
 * subscribes to the advertiser in StartSearch and keeps the last reported list in a cache. On each
 * ServicesChanged it raises ServiceDiscovered with the new list and the one it replaced.
 * StopSearch detaches from the advertiser and empties the cache, and the advertiser's Refreshed is
 * passed on as SearchCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LanriLio.Network;

internal abstract class NetworkInterfaceInfo : IComparable
{
    internal class AddressEntry
    {
        IPAddress _address;
        int _ipSubnet;
        IPAddress _netMask;

        public IPAddress Address
        {
            get => _address;
            set => _address = value;
        }

        public int IPSubnet
        {
            get => _ipSubnet;
            set
            {
                _ipSubnet = value;
                // NetMask is kept in step with the prefix here, and its setter is private, so this
                // is the only place that changes it.
                NetMask = CidrToMask((byte)_ipSubnet, Address.AddressFamily);
            }
        }

        public IPAddress NetMask
        {
            get => _netMask;
            private set => _netMask = value;
        }

        public AddressEntry(IPAddress address, int ipSubnet)
        {
            Address = address;
            // Address is assigned before IPSubnet because the IPSubnet setter reads
            // Address.AddressFamily to build NetMask.
            IPSubnet = ipSubnet;
        }

        /// <summary>
        /// Equality uses only Address and IPSubnet, since NetMask is derived from them. Except in
        /// AddressSetsEqual relies on this agreeing with GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (GetType() != obj.GetType()) return false;
            var other = (AddressEntry) obj;
            return Address.Equals(other.Address) && IPSubnet == other.IPSubnet;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 13;
                hashCode = hashCode * 7 + Address.GetHashCode();
                hashCode = hashCode * 7 + IPSubnet.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Sets the first cidr bits of a 4-byte array for IPv4 or a 16-byte array for any other
        /// family, high bit first. For 20 on IPv4, bits 0 to 15 fill bytes 0 and 1 with 255 and
        /// bits 16 to 19 give byte 2 the value 0xF0, which yields 255.255.240.0.
        /// </summary>
        private static IPAddress CidrToMask(byte cidr, AddressFamily family)
        {
            byte[] addr;
            switch (family)
            {
                case AddressFamily.InterNetwork:
                    addr = new byte[4];
                    break;
                default:
                    addr = new byte[16];
                    break;
            }

            for (int i = 0; i < cidr; ++i)
            {
                // Bit i lands in byte i / 8 at position 7 - i % 8, so i = 16 sets 0x80 in byte 2.
                addr[i / 8] |= (byte) (1 << (7 - (i % 8)));
            }

            return new IPAddress(addr);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat($"{nameof(Address)}: {Address}");
            stringBuilder.AppendFormat($"{nameof(NetMask)}: {NetMask}");
            stringBuilder.AppendFormat($"{nameof(IPSubnet)}: {IPSubnet}");
            return stringBuilder.ToString();
        }
    }
    public abstract string Name { get; }
    public abstract bool IsActive { get; }
    public abstract IList<AddressEntry> Addresses { get; }
    public abstract NetworkType Type { get; }

    /// <summary>
    /// Identity is Name plus Type only, with addresses and IsActive left to AreEquivalent. Two
    /// snapshots of the same interface are therefore Equal even after its addresses change.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (GetType() != obj.GetType()) return false;
        var other = (NetworkInterfaceInfo) obj;
        return Name == other.Name && Type == other.Type;
    }

    /// <summary>
    /// Stricter than Equals: it also requires the same set of addresses and the same IsActive.
    /// </summary>
    public static bool AreEquivalent(NetworkInterfaceInfo n1, NetworkInterfaceInfo n2)
    {

        return n1.Name == n2.Name
               && n1.Type == n2.Type
               && AddressSetsEqual(n1.Addresses, n2.Addresses)
               && n1.IsActive == n2.IsActive;
    }

    // Basically the Linq function SequenceEqual, but ignoring duplicates 
    static bool AddressSetsEqual(IEnumerable<AddressEntry> left, IEnumerable<AddressEntry> right)
    {
        // Except compares through AddressEntry.Equals and GetHashCode and returns distinct items,
        // so order and repeats are ignored. For example, [A, A, B] and [B, A] leave both
        // differences empty and count as equal.
        var excluded1 = left.Except(right).ToList();
        var excluded2 = right.Except(left).ToList();

        return excluded1.Any() == false
               && excluded2.Any() == false;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = 13;
            hashCode = hashCode * 7 + Name.GetHashCode();
            hashCode = hashCode * 7 + Type.GetHashCode();
            return hashCode;
        }
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendFormat($"{nameof(Name)}: {Name}");
        stringBuilder.AppendFormat($"NetworkType: {Type}");
        stringBuilder.AppendFormat($"IsOperational: {IsActive}");
        stringBuilder.AppendFormat($"IPList: {string.Join(", ", Addresses)}");

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Orders by the text of Type followed by Name, compared ordinally, so interfaces group by type
    /// before name. Null sorts first, and any other non-interface object throws.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj == null) return 1;

        if (obj is NetworkInterfaceInfo other)
        {
            var left = $"{this.Type}{this.Name}";
            var right = $"{other.Type}{other.Name}";
            return string.Compare(left, right, StringComparison.Ordinal);
        }

        throw new ArgumentException("Object is not a NetworkInterfaceListener");
    }
}

internal class NetworkMonitor2 : IServiceDiscoverySession
{
    private readonly IServiceAdvertiser _core;
    private readonly List<NetworkInterfaceInfo> _cache = new List<NetworkInterfaceInfo>();
    private readonly object _lock = new object();

    public event EventHandler<NetworksChangedArgs> ServiceDiscovered;

    public event EventHandler<EventArgs> SearchCompleted;

    public bool IsListening
    {
        get;
        private set;
    }

    /// <summary>
    /// Replaces the cache contents with the incoming list and always returns true. The caller must
    /// hold the _cache lock.
    /// </summary>
    private bool CheckMasterCache(IList<NetworkInterfaceInfo> current)
    {
        _cache.Clear();
        _cache.AddRange(current);
        return true;
    }
    protected NetworkMonitor2(IServiceAdvertiser core)
    {
        _core = core;
    }

    /// <summary>
    /// Asks the advertiser for a fresh list instead of reading the cache, and needs at least one
    /// active Ethernet or Wifi interface.
    /// </summary>
    public bool CanSearch()
    {
        return GetServices().Any(itf => IsPhysical(itf) && itf.IsActive);
    }

    public static bool IsPhysical(NetworkInterfaceInfo itf)
    {
        return itf.Type == NetworkType.Ethernet || itf.Type == NetworkType.Wifi;
    }

    public bool IsAvailable()
    {
        return _core.IsAdvertising();
    }

    public IList<NetworkInterfaceInfo> GetServices()
    {
        return _core.GetAdvertised();
    }

    /// <summary>
    /// The IsListening check under _lock keeps repeated calls from subscribing the handlers twice.
    /// The handlers are attached before Advertise because an advertiser may report its first list
    /// during that call, as SystemNetworkSource does.
    /// </summary>
    public void StartSearch()
    {
        lock (_lock)
        {
            if (IsListening)
                return;

            _core.ServicesChanged += Core_OnServicesChanged;
            _core.Refreshed += Core_OnRefreshed;

            _core.Advertise();

            IsListening = true;
        }
    }

    public void StopSearch()
    {
        lock (_lock)
        {
            if (!IsListening)
                return;

            // Handlers are detached before Withdraw, and the cache is emptied. A later StartSearch
            // then compares its first list against an empty previous list.
            _core.Refreshed -= Core_OnRefreshed;
            _core.ServicesChanged -= Core_OnServicesChanged;

            _core.Withdraw();

            lock (_cache)
                _cache.Clear();

            IsListening = false;
        }
    }

    /// <summary>
    /// Copies the cache as the previous list, replaces the cache, then copies it again as the
    /// current list. All of this happens under the _cache lock so the pair is consistent. The event
    /// is raised after the lock is released, so handlers do not run while holding it, and it fires
    /// even when the list is unchanged.
    /// </summary>
    private void Core_OnServicesChanged(object sender, IList<NetworkInterfaceInfo> interfaces)
    {
        IList<NetworkInterfaceInfo> previous = null;
        IList<NetworkInterfaceInfo> current = null;

        lock (_cache)
        {
            previous = _cache.ToList().AsReadOnly();
            if (CheckMasterCache(interfaces))
                current = _cache.ToList().AsReadOnly();
        }

        if (previous != null && current != null)
            ServiceDiscovered?.Invoke(this, new NetworksChangedArgs(current, previous));
    }

    private void Core_OnRefreshed(object sender, EventArgs e)
    {
        SearchCompleted?.Invoke(this, e);
    }

    /// <summary>
    /// Nested so it can reach the protected constructor. It pairs a monitor with a new
    /// NetworkMonitor instance as its advertiser.
    /// </summary>
    internal static class NetworkMonitorFactory
    {
        public static NetworkMonitor2 Create()
        {
            return new NetworkMonitor2(new NetworkMonitor());
        }
    }
}
