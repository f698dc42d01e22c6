/*
 * Event data pairing the current network list with the previous one; both lists are stored by
 * reference as passed, so later changes to them show through the properties.
 */
using System;
using System.Collections.Generic;

class NetworksChangedArgs : EventArgs
{
    private readonly IList<NetworkInterfaceInfo> networks;
    private readonly IList<NetworkInterfaceInfo> previous;

    public IList<NetworkInterfaceInfo> Networks
    {
        get
        {
            return networks;
        }
    }

    public IList<NetworkInterfaceInfo> Previous
    {
        get
        {
            return previous;
        }
    }

    public NetworksChangedArgs(IList<NetworkInterfaceInfo> networks, IList<NetworkInterfaceInfo> previous)
    {
        this.networks = networks;
        this.previous = previous;
    }
}
