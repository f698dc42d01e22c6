/*
 * Describes how the protocol editor behaves for one protocol: whether editing is allowed, whether
 * an API is exposed, and any hardware panel settings. A protocol creates it through Builder, which
 * keeps the owning ProtocolConfig so GetTernUri can build a per-protocol URI. A config built with
 * no setters allows no editing, has no API and has no panel.
 */
using System;

namespace Talratix
{
    /// <summary>
    /// This config helps to define the behaviors of the Protocol Editor.
    /// The config is provided by each protocol config through its Editor property.
    /// See class ProtocolConfig for more information.
    /// </summary>
    internal class EditorConfig
    {
        public bool CanEdit { get; private set; }
        /// <summary>
        /// Derived from the panel config, so setting a panel config is the only way to turn it on.
        /// </summary>
        public bool HasHwPanel => HwPanelConfig != null;
        public bool HasApi { get; private set; }
        public HwPanelConfig HwPanelConfig { get; private set; }

        internal class Builder
        {
            private readonly EditorConfig config;

            public Builder SetCanEdit(bool value)
            {
                config.CanEdit = value;
                return this;
            }

            public Builder SetHasApi(bool value)
            {
                config.HasApi = value;
                return this;
            }

            public Builder SetHwPanelConfig(HwPanelConfig value)
            {
                config.HwPanelConfig = value;
                return this;
            }

            public EditorConfig Build()
            {
                return config;
            }

            /// <summary>
            /// Every config is tied to its protocol from the start; the builder holds one instance
            /// and changes it in place.
            /// </summary>
            public Builder(ProtocolConfig protocol)
            {
                config = new EditorConfig(protocol);
            }
        }

        private readonly ProtocolConfig Protocol;

        private EditorConfig(ProtocolConfig protocol)
        {
            Protocol = protocol;
        }

        private static Uri CreateProtocolTernUri(Uri baseUri, ProtocolConfig protocol)
        {
            // Standard relative URI resolution: a base whose path ends in "/app/" gives
            // ".../app/tern/<id>.json", while a base ending in "/app" replaces the last segment
            // and gives ".../tern/<id>.json".
            return new Uri(baseUri, "tern/" + protocol.Id + ".json");
        }

        /// <summary>
        /// Returns null for protocols without an API, so callers must check for it.
        /// </summary>
        public Uri GetTernUri(Uri baseUri)
        {
            if (!HasApi)
            {
                return null;
            }
            return CreateProtocolTernUri(baseUri, Protocol);
        }
    }
}
