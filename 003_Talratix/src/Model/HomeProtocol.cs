/*
 * Holds one bridge protocol's state, parsed from JSON under its id: a status string, pairing
 * flags, an optional config, a list of controllers and an optional error. FromJson resets every
 * part on each call. A later payload that leaves out config, controllers or error therefore clears
 * them instead of keeping the old values. The controller list is rebuilt in JSON order, and the
 * current controller is picked while that list is walked.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp.Extensions;

namespace Talratix.Model
{
    internal class HomeProtocol
    {
        private const string StatusKey = "status";
        private const string SupportsPairingKey = "supportsPairing";
        private const string SupportsUnpairingKey = "supportsUnpairing";
        private const string IsPairingkey = "isPairing";
        private const string IsUnpairingKey = "isUnpairing";
        private const string ConfigKey = "config";
        private const string ControllersKey = "controllers";
        private const string ErrorKey = "error";
        private const string ErrorNameKey = "name";
        private const string ErrorMessageKey = "message";

        private const string StatusEnabled = "enabled";
        private const string StatusDisabled = "disabled";

        // Sent only
        public string Id { get; private set; }

        // Read/write
        public string Status { get; private set; }

        /// <summary>
        /// These are exact string matches, so any status other than "enabled" or "disabled" makes
        /// both false.
        /// </summary>
        public bool IsEnabled => Status == StatusEnabled;
        public bool IsDisabled => Status == StatusDisabled;

        // Read only
        public bool SupportsPairing { get; private set; }

        public bool SupportsUnpairing { get; private set; }

        public bool IsPairing { get; private set; }

        public bool IsUnpairing { get; private set; }

        // Sent by client only

        public HomeProtocolConfig Config { get; private set; }

        public bool HasConfig => Config != null;

        public bool HasCurrentController => CurrentController != null;

        public HomeProtocolController CurrentController { get; private set; }

        public List<HomeProtocolController> Controllers { get; private set; } = new List<HomeProtocolController>();

        public string ErrorName { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool HasError => !string.IsNullOrEmpty(ErrorName);

        /// <summary>
        /// Bluetooth is recognised only by these two fixed ids.
        /// </summary>
        public bool IsBluetooth => Id == "com.dalvadex.bluetoothgatt" || Id == "com.dalvadex.bluetoothspp";

        public HomeProtocol(string id, JObject data)
        {
            Id = id;
            FromJson(id, data);
        }

        public void FromJson(string id, JObject data)
        {
            Id = id;
            // A missing status is treated as disabled.
            Status = data.StringOrDefault(StatusKey, StatusDisabled);
            SupportsPairing = data.BoolOrDefault(SupportsPairingKey, false);
            SupportsUnpairing = data.BoolOrDefault(SupportsUnpairingKey, false);
            IsPairing = data.BoolOrDefault(IsPairingkey, false);
            IsUnpairing = data.BoolOrDefault(IsUnpairingKey, false);

            // Config is created only when the value is a JSON object; otherwise it is null and
            // HasConfig is false.
            if (data[ConfigKey] != null && data[ConfigKey] is JObject)
            {
                Config = new HomeProtocolConfig((JObject)data[ConfigKey]);
            }
            else
            {
                Config = null;
            }

            // Controllers and CurrentController are rebuilt on every load.
            Controllers.Clear();
            CurrentController = null;
            if (data[ControllersKey] != null && data[ControllersKey] is JObject)
            {
                foreach (var entry in (JObject)data[ControllersKey])
                {
                    var controller = new HomeProtocolController(entry.Key, (JObject)entry.Value);

                    Controllers.Add(controller);
                    // If several controllers are active or configured, the last one in JSON order
                    // becomes current. For example, with A active and then B configured, B is
                    // current.
                    if (controller.IsCurrent)
                    {
                        CurrentController = controller;
                    }
                }
            }

            // HasError looks only at ErrorName, so an error object that carries a message but an
            // empty name is not reported.
            if (data[ErrorKey] != null && data[ErrorKey] is JObject)
            {
                var errorJson = (JObject)data[ErrorKey];
                ErrorName = errorJson.StringOrEmpty(ErrorNameKey);
                ErrorMessage = errorJson.StringOrEmpty(ErrorMessageKey);
            }
            else
            {
                // Both are set to empty strings rather than null, so HasError is false once a
                // payload has no error.
                ErrorName = string.Empty;
                ErrorMessage = string.Empty;
            }
        }
    }
}
