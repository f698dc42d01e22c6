/*
 * Converts Java address objects to .NET IPAddress values and finds local IPv4 addresses.
 * GetLocalAddresses walks the platform's network interfaces and converts the addresses it keeps
 * through ToIPAddress. GetRouteAddress falls back on that list when no remote is given; otherwise
 * it asks the OS which local address routes to the remote. Failures are logged and produce an
 * empty array or null instead of exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Java.Net;
using LanriLio.Util;

static class AddressConversions
{
    public static IPAddress ToIPAddress(this InetAddress address)
    {
        byte[] addressBytes = address.GetAddress();

        if (addressBytes != null)

            return new IPAddress(addressBytes);

        string host = address.ToString();
        return IPAddress.Parse(host.Substring(host.LastIndexOf('/') + 1));
    }
}

static class NetworkAddresses
{
    private static readonly Logger log = Logger.GetInstance("Utils", "Platform.Network");

    public static IPAddress[] GetLocalAddresses()
    {
        List<InterfaceAddress> actualAddresses = new List<InterfaceAddress>();

        try
        {
            Java.Util.IEnumeration interfaces = NetworkInterface.NetworkInterfaces;

            while (interfaces.HasMoreElements)
            {
                NetworkInterface @interface = (NetworkInterface)interfaces.NextElement();

                if (@interface.IsLoopback)

                    continue;

                if (!@interface.IsUp)

                    continue;

                foreach (InterfaceAddress address in @interface.InterfaceAddresses)
                {
                    if (address.Address is Inet4Address)

                        actualAddresses.Add(address);
                }
            }
        }

        catch (Java.Net.SocketException e)
        {
            // A failure during enumeration is only logged, so addresses gathered before it are
            // still converted and returned.
            log.Info("Error in GetLocalAddresses", "Exception message: " + e.Message);
        }

        List<IPAddress> ipAddresses = new List<IPAddress>();

        foreach (InterfaceAddress address in actualAddresses)
        {
            try
            {
                ipAddresses.Add(address.Address.ToIPAddress());
            }

            catch (System.Exception)
            {
                log.Warning("IP address does not match the loopback address: ", address.Address);
            }
        }

        return ipAddresses.ToArray();
    }

    public static IPAddress GetRouteAddress(IPAddress remote)
    {
        if (remote == null)
        {
            IPAddress[] localAddresses = GetLocalAddresses();
            if (localAddresses.Length == 0)

                return null;

            return localAddresses[0];
        }

        try
        {
            using (System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp))
            {
                socket.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0));
                // Connecting a UDP socket sends no packet, but it makes the OS choose a route, so
                // the local endpoint then holds the address of the outgoing interface.
                socket.Connect(new System.Net.IPEndPoint(remote, 80));
                return (socket.LocalEndPoint as System.Net.IPEndPoint).Address;
            }
        }

        catch (System.Exception e)
        {
            log.Error("Failure getting default IP address: " + e);
        }

        return null;
    }
}
