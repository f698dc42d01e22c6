/*
 * Describes protocol actions and parses them from request messages. ActionCommandData is the JSON
 * shape of one action, mapped by its JsonProperty names. ProtocolActionRequestBase reads the
 * actions array into a list of these, plus the optional integers repeat and repeatDelayMs.
 * Subclasses such as InvokeProtocolActionCommand build on it.
 */
using System;
using System.Collections.Generic;

using LanriLio;
using LanriLio.Bridge.Protocols;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanriLio.Bridge.Protocols {
    internal sealed class ActionCommandData {
        [JsonProperty("action")]
        public String Action { get; set; }

        [JsonProperty("data")]
        public JObject Data { get; set; }

        /// <summary>
        /// Int32 properties stay 0 when their key is missing from an action object.
        /// </summary>
        [JsonProperty("postDelayMs")]
        public Int32 PostDelayMs { get; set; }

        [JsonProperty("repeats")]
        public Int32 Repeats { get; set; }
    }
}

internal abstract class ProtocolActionRequestBase : ProtocolMessageBase {
    List<ActionCommandData> _actions;
    Int32 _repeat;
    Int32 _repeatDelayMs;

    public ProtocolActionRequestBase(Message msg) : base(msg) {
        // If the entries of the actions array cannot be mapped onto ActionCommandData, the list is
        // left empty instead of the request failing.
        try {
            _actions = ((JArray)msg.Data["actions"]).ToObject<List<ActionCommandData>>();
        }
        catch (JsonSerializationException) {
            _actions = new List<ActionCommandData>();
        }
        // When repeat or repeatDelayMs is absent, it keeps the default of 0.
        if (msg.Data["repeat"] != null) {
            _repeat = (Int32)msg.Data["repeat"];
        }
        if (msg.Data["repeatDelayMs"] != null) {
            _repeatDelayMs = (Int32)msg.Data["repeatDelayMs"];
        }
    }

    public List<ActionCommandData> actions {
        get {
            return _actions;
        }
        private set {
            _actions = value;
        }
    }

    public Int32 repeat {
        get {
            return _repeat;
        }
        private set {
            _repeat = value;
        }
    }

    public Int32 PostDelayMs => _repeatDelayMs;

    public Int32 Repeats {
        get {
            return _repeatDelayMs;
        }
        private set {
            _repeatDelayMs = value;
        }
    }
}

internal class ProtocolActionResponseBase : Response2 {
    public ProtocolActionResponseBase(ProtocolActionRequestBase request) : base(request) { }
}
