/*
 * Describes a bridge from a JSON object: its identity, version, connection state, network
 * addresses and the protocols it offers. FromJson can be called again to refresh an existing
 * instance; it overwrites every property and rebuilds the protocol list. Protocol lookups search
 * that list by id. Whether the bridge is local is decided by comparing its session id with the
 * app's local session. Equality and hashing use only Name and OwnerName, so a refreshed bridge
 * still matches its earlier entry in sets and dictionaries.
 */
using LanriLio;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp.Extensions;
using System.Linq;

namespace Talratix.Model
{
    internal class HomeBridge : ISortable
    {
        private const string NameKey = "name";
        private const string OwnerNameKey = "ownerName";
        private const string PlatformKey = "platform";
        private const string VersionKey = "version";
        private const string ApiVersionKey = "apiVersion";
        private const string ConnectedKey = "connected";
        private const string SessionIdKey = "sessionId";
        private const string ProtocolsKey = "protocols";
        private const string OwnedKey = "owned";
        private const string RelayServerURIKey = "relayServerURI";
        private const string PrivateIpKey = "privateIp";
        private const string PublicIpKey = "publicIp";
        private const string LocalInputPortKey = "localInputPort";

        public string Name { get; private set; }

        public string OwnerName { get; private set; }

        public string Platform { get; private set;  }

        public string Version { get; private set; }

        public int ApiVersion { get; private set; }

        public bool Connected { get; private set; }

        /// <summary>
        /// This is evaluated on each read, so it follows the current local session id.
        /// </summary>
        public bool IsLocal => AppContext.LocalDataModel.Session.Id == SessionId;

        public long SessionId { get; private set; }

        public List<HomeProtocol> Protocols { get; } = new List<HomeProtocol>();

        public bool Owned { get; private set; }

        public string RelayServerURI { get; private set; }

        public string PrivateIp { get; private set; }

        public string PublicIp { get; private set; }

        public int LocalInputPort { get; private set; }

        public bool SupportsRemoteConfig { get; private set; }

        /// <summary>
        /// The local bridge gets 0 and every other bridge gets 1.
        /// </summary>
        public long SortOrder => IsLocal ? 0 : 1;

        public HomeBridge(JObject data)
        {
            FromJson(data);
        }

        public void FromJson(JObject data)
        {
            Name = data.StringOrEmpty(NameKey);
            OwnerName = data.StringOrEmpty(OwnerNameKey);
            Platform = data.StringOrEmpty(PlatformKey);
            Version = data.StringOrEmpty(VersionKey);
            var version = new SemVersion(Version);
            // Remote config needs version 1.5 or later: "1.4.9" gives false, while "1.5.0" and
            // "2.0.0" give true.
            SupportsRemoteConfig = version.Major > 1L || (version.Major == 1L && version.Minor >= 5L);
            // When the key is absent, the API version defaults to 3.
            ApiVersion = data.IntOrDefault(ApiVersionKey, 3);
            Connected = data.BoolOrDefault(ConnectedKey, false);
            SessionId = data.LongOrZero(SessionIdKey);

            // The list is cleared first so that a repeated FromJson replaces the protocols instead
            // of appending to them.
            Protocols.Clear();

            // Protocols arrive as an object keyed by protocol id. Each value is cast to JObject
            // and parsed by HomeProtocol; any other shape under the key leaves the list empty.
            if (data[ProtocolsKey] != null && data[ProtocolsKey] is JObject)
            {
                foreach (var entry in (JObject)data[ProtocolsKey])
                {
                    var protocol = new HomeProtocol(entry.Key, (JObject)entry.Value);
                    Protocols.Add(protocol);
                }
            }
            Owned = data.BoolOrDefault(OwnedKey, false); // off by default
            RelayServerURI = data.StringOrEmpty(RelayServerURIKey);
            PrivateIp = data.StringOrEmpty(PrivateIpKey);
            PublicIp = data.StringOrEmpty(PublicIpKey);
            LocalInputPort = data.IntOrZero(LocalInputPortKey);
        }

        /// <summary>
        /// The first protocol with a matching id decides the result; an id that is not in the list
        /// gives false.
        /// </summary>
        public bool IsProtocolEnabled(string protocolId)
        {          
            foreach(var p in Protocols)
            {
                if(p.Id == protocolId)
                {
                    return p.IsEnabled;
                }
            }
            return false;
        }

        /// <summary>
        /// A protocol counts as supported when it is present at all, whatever its status.
        /// </summary>
        public bool IsProtocolSupported(string protocolId)
        {
            return Protocols.FirstOrDefault(p => p.Id == protocolId) != null;
        }
            
        public Dictionary<string, HomeProtocol> ProtocolMap()
        {
            var protMap = new Dictionary<string, HomeProtocol>();

            // Map protocol ids to HomeProtocol objects for this bridge.
            foreach (var protocol in Protocols)
            {
                // Ids come from the keys of one JSON object, so they are distinct here;
                // Dictionary.Add would throw on a repeated id.
                protMap.Add(protocol.Id, protocol);
            }

            return protMap;
        }

        public HomeProtocol GetProtocol(string id)
        {
            // Returns null when no protocol has this id.
            return Protocols.FirstOrDefault(x => x.Id == id);
        }

        public bool IsOnLAN()
        {
            // The bridge is on the LAN when it is local itself, or when its public IP equals that
            // of the local bridge in the data model's list. SingleOrDefault throws if that list
            // holds more than one local bridge.
            return IsLocal || PublicIp == AppContext.DataModel.GetHomeBridgeList().SingleOrDefault(b => b.IsLocal)?.PublicIp;
        }

        public override bool Equals(object obj)
        {
            var bridge = obj as HomeBridge;
            // Two bridges are equal when both Name and OwnerName match; other fields such as the
            // session id are ignored.
            return bridge != null && Name == bridge.Name && OwnerName == bridge.OwnerName;
        }

        public override int GetHashCode()
        {
            // Combines the hashes of the same two fields that Equals compares, so equal bridges
            // hash alike. The multiply-add wraps on overflow in the default unchecked context, and
            // a null name hashes without throwing.
            var hashCode = 607827781;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OwnerName);
            return hashCode;
        }
    }
}
