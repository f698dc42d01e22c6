/*
 * Captures a protocol's reported state and turns it into JSON for responses and events.
 * ProtocolState copies the version, support flags, produced services, controller status and error
 * from a ProtocolBase at construction; active and Restarted can be set afterwards through their
 * setters. ToJson emits a flat object and adds producedServices, controllerStatus and error only
 * when they are present. ProtocolStateMap gathers several states into one object keyed by protocol
 * id.
 */
using System;
using System.Collections.Generic;

using LanriLio;
using LanriLio.Bridge.Protocols;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class SettingsMap : Dictionary<string, string> { }

class ProtocolState {
    bool _isActive;
    Dictionary<string, ProtocolControllerInfo> _controllerStatus;
    string _version;
    bool _pairingSupport;
    bool _unpairingSupport;
    bool _supportsNotify;
    bool _supportsValueQuery;
    SettingsMap _producedServices;
    LanriLioError _error;

    /// <summary>
    /// active is not read from the protocol, so it stays false until it is assigned.
    /// </summary>
    public ProtocolState(ProtocolBase protocol) {
        _version = protocol.Version;
        ControllerStatus = protocol.ControllerStatus;
        _pairingSupport = protocol.SupportsPairing;
        _unpairingSupport = protocol.SupportsUnpairing;
        _supportsNotify = protocol.SupportsNotify;
        _supportsValueQuery = protocol.SupportsValueQuery;
        _producedServices = protocol.ProducedServices;
        _error = protocol.Error;
    }

    /// <summary>Set when the state is handed to a restart.</summary>
    public bool Restarted { get; set; }

    public bool active {
        get {
            return _isActive;
        }
        set {
            _isActive = value;
        }
    }

    public Dictionary<string, ProtocolControllerInfo> ControllerStatus {
        get {
            return _controllerStatus;
        }
        set {
            _controllerStatus = value;
        }
    }

    public Newtonsoft.Json.Linq.JObject ToJson() {
        Newtonsoft.Json.Linq.JObject res = new Newtonsoft.Json.Linq.JObject();
        res["version"] = new JValue(_version);
        res["active"] = new JValue(_isActive ? true : false);
        res["pairingSupport"] = new JValue(_pairingSupport);
        res["unpairingSupport"] = new JValue(_unpairingSupport);
        res["notifySupport"] = new JValue(_supportsNotify);
        res["valueQuerySupport"] = new JValue(_supportsValueQuery);

        // Each pair (k, v) becomes a string property "k": "v" inside producedServices; with no
        // entries the key is left out.
        if (_producedServices.Count > 0) {
            res["producedServices"] = new Newtonsoft.Json.Linq.JObject();
            foreach (var item in _producedServices) {
                res["producedServices"][item.Key] = item.Value;
            }
        }

        if (ControllerStatus != null) {
            // Null members are dropped and AxJsonConverter takes part, so each controller appears
            // under its dictionary key with its name and status only; HwId is excluded by its
            // JsonIgnore attribute.
            JsonSerializer serializer = new JsonSerializer {
                NullValueHandling = NullValueHandling.Ignore
            };
            serializer.Converters.Add(new AxJsonConverter());
            res["controllerStatus"] = JObject.FromObject(
                ControllerStatus,
                serializer
            );
        }

        if (_error != null) {
            Newtonsoft.Json.Linq.JObject err_obj = new Newtonsoft.Json.Linq.JObject();
            err_obj["name"] = new JValue(_error.Name);
            err_obj["message"] = new JValue(_error.Message);
            res["error"] = err_obj;
        }

        return res;
    }
}

class ProtocolStateMap {
    public Dictionary<string, ProtocolState> protocols;

    /// <summary>
    /// Keeps a reference to the given dictionary, so later changes to it show up in the next
    /// ToJson.
    /// </summary>
    public ProtocolStateMap(Dictionary<string, ProtocolState> protocolInfoMap) {
        protocols = protocolInfoMap;
    }

    public Newtonsoft.Json.Linq.JObject ToJson() {
        Newtonsoft.Json.Linq.JObject res = new Newtonsoft.Json.Linq.JObject();
        foreach (var item in protocols) {
            res[item.Key] = item.Value.ToJson();
        }
        return res;
    }
}
