/*
 * Base class for per-protocol settings, with a static registry that maps protocol ids to one
 * shared instance each. For returns the registered config, or a default one for unknown ids. Known
 * reports whether an id is registered. Subclasses override only the virtual members they need; the
 * rest keep the defaults declared here.
 */
using System;
using System.Collections.Generic;

namespace Talratix
{
    /// <summary>
    /// This class is the base class of protocol configs.
    /// By default, all the extensible behavior in this class works with the default values in the base class.
    /// The extensible members that a protocol would override are marked as virtual.
    /// </summary>
    internal abstract class ProtocolConfig
    {
        #region Static Fields, Methods

        /// <summary>
        /// Unknown ids fall back to the shared default config. A null id makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static ProtocolConfig For(string protocolId)
        {
            if (Configs.ContainsKey(protocolId))
            {
                return Configs[protocolId];
            }
            return defaultProtocolConfig;
        }

        public static bool Known(string protocolId)
        {
            return Configs.ContainsKey(protocolId);
        }

        /// <summary>
        /// All eleven configs are created when the class is first used. Field initializers such as
        /// HueProtocol's call I18N.String, which reads AppContext.PlatformApp, so
        /// AppContext.Initialize has to run before this class is first touched.
        /// </summary>
        private static Dictionary<string, ProtocolConfig> Configs = new Dictionary<string, ProtocolConfig>
        {
            {"com.dalvadex.app.android", new AndroidAppProtocol("com.dalvadex.app.android") },
            {"com.dalvadex.bluetoothgatt", new BluetoothGattProtocol("com.dalvadex.bluetoothgatt") },
            {"com.dalvadex.bluetoothspp", new BluetoothSppProtocol("com.dalvadex.bluetoothspp") },
            {"com.dalvadex.builtin", new BuiltinProtocol("com.dalvadex.builtin") },
            {"com.dalvadex.debugext", new DebugProtocol("com.dalvadex.debugext") },
            {"com.dalvadex.hue", new HueProtocol("com.dalvadex.hue") },
            {"com.dalvadex.insteonplm", new InsteonProtocol("com.dalvadex.insteonplm") },
            {"com.dalvadex.lan", new LanProtocol("com.dalvadex.lan") },
            {"com.dalvadex.notification", new NotificationProtocol("com.dalvadex.notification") },
            {"com.dalvadex.openzwave", new ZwaveProtocol("com.dalvadex.openzwave") },
            {"com.dalvadex.connector", new ConnectorProtocol("com.dalvadex.connector") }
        };

        /// <summary>
        /// Its Id is an empty string, and its editor has no API, so GetTernUri returns null for it.
        /// </summary>
        private static ProtocolConfig defaultProtocolConfig = new DefaultProtocol(String.Empty);

        #endregion

        #region  Abstract and Virtual Properties 
        public readonly string Id;
        public virtual string DisplayName => null;
        public virtual string Description => null;
        /// <summary>
        /// The help topic key is turned into a string on each read.
        /// </summary>
        public virtual string HelpTopic => I18N.TopicDeviceDef.ToString();
        public virtual bool SupportsPairing => false;
        public virtual bool SuspendsWhilePairing => false;
        public virtual bool InteractiveUnpairing => false;
        public virtual bool AutomaticUnpairing => false;
        public virtual bool Suspendable => false;
        public virtual bool UsesCOM => false;
        public virtual bool SupportsDisable => false;
        public virtual bool Hidden => false;
        public virtual bool StayAwakeWhileGenerating => false;
        public virtual bool AllowUserSelectSoftDevice => false;
        public virtual bool ShowDiscoveryDebugLog => false;
        public virtual bool KnowsDeviceIdentity => true;
        public virtual bool AllowOwnershipTransfer => true;
        public virtual ControllerConfig Controllers => null;
        public virtual bool SupportsTemplate => false;
        public virtual bool EnforceUniqueSignature => false;
        /// <summary>
        /// Subclasses that override Editor return their own config, and this base field is ignored
        /// for them.
        /// </summary>
        public virtual EditorConfig Editor => editor;
        public virtual ShowroomConfig Showroom => showroom;
        public virtual ProtocolInstructionConfig Instructions => null;
        #endregion

        #region Concrete Virtual Properties
        public virtual string ConnectionHelpTopic => "topicDefaultDeviceConnectionHelp";
        public virtual bool DiscoveryFromHome => true;
        #endregion

        #region Concrete Fields
        /// <summary>
        /// One ShowroomConfig per instance, with the showroom link off and everything else at its
        /// default.
        /// </summary>
        private readonly ShowroomConfig showroom = new ShowroomConfig(false);
        private readonly EditorConfig editor;
        #endregion

        #region Concrete Methods
        public ProtocolConfig(string id)
        {
            Id = id;
            // The default editor allows no editing and has no API and no hardware panel. It keeps
            // this protocol so GetTernUri can use its Id.
            editor = new EditorConfig.Builder(this).Build();
        }
        #endregion
    }
}
