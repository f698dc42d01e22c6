/*
 * Models a soft device: its name, protocol id, release status, adapter, soft and hardware panel
 * JSON, and attributes. It is built either from parts, as a "development" device with no hardware
 * panel, or from JSON through FromJson, which can also reload an existing instance. ToJson writes
 * only the adapter, the soft panel and the short form of the attributes. AllToJson writes every
 * field along with the full attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Talratix.Model {
    class StudioSoftDeviceContent {
        public const string NameKey = "name";
        public const string ProtocolIdKey = "protocolId";
        public const string ReleaseStatusKey = "releaseStatus";
        public const string AdapterKey = "adapter";
        public const string SoftPanelKey = "softPanel";
        public const string HwPanelKey = "hwPanel";
        public const string AttrsKey = "attrs";

        public string Name { get; private set; }
        public string ProtocolId { get; private set; }
        public string ReleaseStatus { get; private set; }
        public StudioAdapter Adapter { get; set; }
        public JObject SoftPanel { get; set; }
        public JObject HwPanel { get; set; }
        public SoftDeviceAttrs Attrs { get; private set; }

        public bool HasHwPanel { get => HwPanel != null; }

        public StudioSoftDeviceContent(string name, string protocolId, JObject softPanel, JObject adapter) {
            Name = name;
            ProtocolId = protocolId;
            ReleaseStatus = "development";
            // The adapter JSON must be a non-null version-2 object, since the StudioAdapter
            // constructor throws otherwise.
            Adapter = new StudioAdapter(adapter);
            SoftPanel = softPanel;
            HwPanel = null;
            Attrs = new SoftDeviceAttrs(protocolId);
        }

        public StudioSoftDeviceContent(JObject json) {
            if (json == null) {
                throw new ArgumentNullException(nameof(json));
            }
            FromJson(json);
        }

        public void FromJson(JObject json) {
            Name = json.StringOrEmpty(NameKey);
            ProtocolId = json.StringOrEmpty(ProtocolIdKey);
            ReleaseStatus = json.StringOrEmpty(ReleaseStatusKey);
            // A missing adapter gives an empty default adapter. A present one goes through the
            // version check, which may throw.
            if (json[AdapterKey] != null) {
                Adapter = new StudioAdapter((JObject)json[AdapterKey]);
            } else {
                Adapter = new StudioAdapter();
            }
            // A panel whose key is absent stays null, so HasHwPanel is false. A value that is not
            // an object makes the cast throw.
            SoftPanel = (JObject)json[SoftPanelKey];
            HwPanel = (JObject)json[HwPanelKey];
            if (json[AttrsKey] != null) {
                Attrs = new SoftDeviceAttrs(ProtocolId, (JObject)json[AttrsKey]);
            } else {
                Attrs = new SoftDeviceAttrs(ProtocolId);
            }
        }

        /// <summary>
        /// Leaves out the name, protocol id, release status and hardware panel. The attributes add
        /// only their config service, and only when one is set.
        /// </summary>
        public JObject ToJson() {
            return new JObject {
                [AdapterKey] = Adapter.ToJson(),
                [SoftPanelKey] = SoftPanel,
                [AttrsKey] = Attrs.ToJson()
            };
        }

        public JObject AllToJson() {
            JObject json = new JObject {
                [NameKey] = Name,
                [ProtocolIdKey] = ProtocolId,
                [ReleaseStatusKey] = ReleaseStatus,
                [AdapterKey] = Adapter.ToJson(),
                [SoftPanelKey] = SoftPanel,
                [AttrsKey] = Attrs.AllToJson()
            };
            // The hardware panel key is written only when a panel exists, so a device without one
            // reloads through FromJson with HwPanel null.
            if (HwPanel != null) {
                json[HwPanelKey] = HwPanel;
            }
            return json;
        }

        /// <summary>
        /// Returns the top-level property names of the soft panel in document order. The list is
        /// empty when there is no soft panel.
        /// </summary>
        public List<string> GetServiceNames() {
            var names = new List<string>();
            if (SoftPanel != null) {
                foreach (var service in SoftPanel) {
                    names.Add(service.Key);
                }
            }
            return names;
        }

        // Return the softpanel from the overall results (not from the soft device content).
        public static JObject GetSoftPanel(JObject json) {
            return (JObject)json[SoftPanelKey];
        }

        // Return the adapter from the overall results (not from the soft device content).
        public static JObject GetAdapter(JObject json) {
            return (JObject)json[AdapterKey];
        }
    }
}
