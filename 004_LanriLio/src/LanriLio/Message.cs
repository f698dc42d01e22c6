using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanriLio
{
    /// <summary>
    /// A message between the bridge, its UI connections and the edge: format version, source,
    /// destination, type name and a data object. Subclasses add their fields to the data object in
    /// ToJson; GetJson gives the wire form, and the JSON constructors read it back.
    /// </summary>
    public class Message
    {
        protected static readonly string FIELD_DATA = Constants.Field_Data;
        protected const string FIELD_PROTOCOL_ID = "protocolId";
        protected const string FIELD_PROTOCOL_TYPE = "protocolType";
        protected const string FIELD_PROTOCOL_STATE = "protocolState";
        protected const string FIELD_DISCOVERY_ID = "discoveryId";
        protected const string FIELD_SILENCE = "silence";
        protected const string FIELD_WATCH_DEVICES = "watchDevices";
        protected const string FIELD_IS_BRIDGE_CONTROLLER_DEVICE = "isBridgeControllerDevice";

        /// <summary>Field names of the UI connection commands.</summary>
        public static class fields
        {
            public static readonly string DATA = Constants.Field_Data;
            public const string UUID = "uuid";
            public const string CAPABILITIES = "capabilities";
        }

        public int Format { get; set; }
        public string Src { get; set; }
        public string Dst { get; set; }
        public string Type { get; set; }
        public JObject Data { get; set; }
        public JArray Route { get; set; }
        public uint? SessionCookie { get; set; }
        public ulong? Sequence { get; set; }
        public ulong? AckSequence { get; set; }
        public int? ReceiveWindow { get; set; }
        public string Key { get; set; }
        public string DataEnc { get; set; }

        /// <summary>
        /// A null data argument becomes an empty object; the route may stay null.
        /// </summary>
        public Message(int format, string src, string dst, string type, JObject data = null, JArray route = null)
        {
            Format = format;
            Src = src;
            Dst = dst;
            Type = type;
            Data = data ?? new JObject();
            Route = route;
        }

        public Message(string json) : this(JObject.Parse(json)) { }

        /// <summary>
        /// Reads the wire form written by ToJson. A missing format reads as 0, and a missing or
        /// non-object data field as an empty object; the optional fields stay null when absent.
        /// </summary>
        public Message(JObject json)
        {
            Format = (int?)json["format"] ?? 0;
            Src = (string)json["src"];
            Dst = (string)json["dst"];
            Type = (string)json["type"];
            Data = json[FIELD_DATA] as JObject ?? new JObject();
            Route = json["route"] as JArray;
            SessionCookie = (uint?)json["cookie"];
            Sequence = (ulong?)json["seq"];
            AckSequence = (ulong?)json["ack"];
            ReceiveWindow = (int?)json["window"];
            Key = (string)json["key"];
            DataEnc = (string)json["enc"];
        }

        /// <summary>
        /// Shares the Data and Route instances with the other message rather than copying them, so
        /// changing the data object of one changes both.
        /// </summary>
        public Message(Message other)
        {
            Format = other.Format;
            Src = other.Src;
            Dst = other.Dst;
            Type = other.Type;
            Data = other.Data;
            Route = other.Route;
            SessionCookie = other.SessionCookie;
            Sequence = other.Sequence;
            AckSequence = other.AckSequence;
            ReceiveWindow = other.ReceiveWindow;
            Key = other.Key;
            DataEnc = other.DataEnc;
        }

        /// <summary>
        /// Data and Route are deep-cloned so overrides can add fields to the result without
        /// altering the message. Optional fields are written only when set, so they read back as
        /// null.
        /// </summary>
        protected virtual JObject ToJson()
        {
            var json = new JObject
            {
                ["format"] = Format,
                ["src"] = Src,
                ["dst"] = Dst,
                ["type"] = Type,
                [FIELD_DATA] = Data != null ? (JObject)Data.DeepClone() : new JObject(),
            };
            if (Route != null) json["route"] = Route.DeepClone();
            if (SessionCookie.HasValue) json["cookie"] = SessionCookie.Value;
            if (Sequence.HasValue) json["seq"] = Sequence.Value;
            if (AckSequence.HasValue) json["ack"] = AckSequence.Value;
            if (ReceiveWindow.HasValue) json["window"] = ReceiveWindow.Value;
            if (Key != null) json["key"] = Key;
            if (DataEnc != null) json["enc"] = DataEnc;
            return json;
        }

        public JObject GetJson() => ToJson();

        /// <summary>
        /// Compact JSON of the wire form, overrides included.
        /// </summary>
        public override string ToString() => GetJson().ToString(Formatting.None);
    }
}
