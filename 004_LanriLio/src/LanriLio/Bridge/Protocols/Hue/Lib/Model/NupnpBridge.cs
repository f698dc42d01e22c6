/*
 * Holds a bridge's id, internal IP address and MAC address as plain settable strings.
 */
using System;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model {
    [Serializable]
    class NupnpBridge {
        public string Id { get; set; }
        public string InternalIPAddress { get; set; }
        public string MacAddress { get; set; }
    }
}
