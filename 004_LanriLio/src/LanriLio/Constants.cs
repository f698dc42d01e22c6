namespace LanriLio
{
/// <summary>
/// Names shared across the bridge service: message fields, bundle keys and the Android action and
/// extra names of its services and receivers.
/// </summary>
internal static class Constants
{
    public const string TAG = "LanriLio";
    /// <summary>Key of the local input server list the UI connection manager reports.</summary>
    public const string TPF_msg = "localInputServers";
    public const string LOG_TAG_BASE = "LanriLio";
    public const string BUNDLE_REQUEST = "request";
    public const string ERROR_OSSERVICE_QUERY_FAILED = "osServiceQueryFailed";

    /// <summary>The data object of a message, the key its payload is written under.</summary>
    public static readonly string Field_Data = ResourceStrings.Lookup(6174);
    public const string Field_Src = "src";

    public const string Requests_SetHwPanelPVarCommand_Fields_Membrane = "membrane";
    public const string Requests_SetHwPanelPVarCommand_Fields_Path = "path";
    public const string Requests_SetHwPanelPVarCommand_Fields_Value = "value";
    public const string Requests_RefreshHwPanelPVarsCommand_Fields_Membranes = "membranes";
    public const string Requests_ExecHwPanelCmdCommand_Fields_Path = "path";
    public const string Requests_ExecHwPanelCmdCommand_Fields_Args = "args";
    public const string Requests_UpdateHwPanelPVarPolicyCommand_Fields_Policy = "policy";
    public const string Responses_ExecHwPanelCmd_Fields_Result = "result";
    public const string Responses_HwPanelConnectResponse_Fields_Info = "info";
    public const string Responses_HwPanelProtocolUpdateEvent_Fields_ProtocolName = "protocolName";
    public const string Responses_HwPanelProtocolUpdateEvent_Fields_Data = "data";

    public static class Android
    {
        /// <summary>The intent extra holding the start id; the Firebase services write it as "messageType".</summary>
        public const string BUNDLE_INTENT_ID = "messageType";
        public const string BRIDGE_SERVICE_CHANNEL_ID = "bridgeService";
        public const string ACTION_MY_PACKAGE_REPLACED = "android.intent.action.MY_PACKAGE_REPLACED";
        public const string ACTION_SHUTDOWN = "android.intent.action.ACTION_SHUTDOWN";
        public const string ACTION_NLS_CONNECTED = "LanriLio.NLS_CONNECTED";
        public const string ACTION_NLS_DISCONNECTED = "LanriLio.NLS_DISCONNECTED";
        public const string ACTION_NLS_NOTIFY = "LanriLio.NLS_NOTIFY";
        public const string EXTRA_NLS_NOTIFICATION = "notification";
    }
}
}
