/*
 * Gathers names for adapter code. Three enums that Json.NET writes as their EnumMember labels
 * cover alerts, log severity and soft-panel errors. Delegate types cover syscall and create
 * handlers, and constant tables hold API function names, one event name and type labels. The
 * constants are plain strings, so any match with other code is by exact value, case included.
 * SyscallHandler is the delegate type IAdapterRuntime.RegisterSyscall accepts: a handler that gets
 * a self object and JSON arguments and returns a JToken.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace LanriLio.Adapters
{
  [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
  internal enum AdapterAlertTypes
  {
    /// <summary>
    /// The wire label has a space, so JSON must carry "Low Battery", not the member name.
    /// </summary>
    [EnumMember(Value = "Low Battery")]
    LowBattery,

    [EnumMember(Value = "Invalid Configuration")]
    InvalidConfig,

    [EnumMember(Value = "Reset")]
    Reset,
    
    [EnumMember(Value = "Other")]
    Other
  }

  [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
  internal enum AdapterLogSeverity
  {
    /// <summary>
    /// Declared Info, Error, Warn, so the numbers are 0, 1, 2 in that order and do not rise with
    /// severity. JSON carries the strings, so the order only matters to code that compares numeric
    /// values.
    /// </summary>
    [EnumMember(Value = "info")]
    Info,
    
    [EnumMember(Value = "error")]
    Error,
    
    [EnumMember(Value = "warn")]
    Warn
  }

  [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
  internal enum SoftPanelErrorTypes
  {
    /// <summary>
    /// Serialized as labels such as "Not Permitted". Numeric values run from 0 to 5 in declaration
    /// order.
    /// </summary>
    [EnumMember(Value = "Disconnected")]
    Disconnected,

    [EnumMember(Value = "Invalid Parameter")]
    InvalidParameter,

    [EnumMember(Value = "Not Permitted")]
    NotPermitted,

    [EnumMember(Value = "Communication Error")]
    CommunicationError,

    [EnumMember(Value = "Timeout")]
    Timeout,

    [EnumMember(Value = "Other")]
    Other
  }

  /// <summary>
  /// self is typed object, so nothing here fixes its type. args carries the call's arguments as
  /// JSON tokens.
  /// </summary>
  public delegate JToken SyscallHandler (object self, JToken[] args);
  /// <summary>
  /// Returns object rather than JToken, unlike SyscallHandler.
  /// </summary>
  public delegate object CreateHandler(JToken[] args);
}

/// <summary>
/// Declared outside the namespace, so this class and the two below are in the global namespace.
/// Each const is inlined where it is used.
/// </summary>
internal static class ApiNames
{
  /// <summary>
  /// Most names end in API. The utils and crypto names use dotted prefixes instead, and the
  /// entrypoint name ends in an underscore.
  /// </summary>
  public const string AdapterLogInfoApi        = "adapterLogInfoAPI";
  public const string AdapterLogWarnApi        = "adapterLogWarnAPI";
  public const string AdapterLogErrorApi       = "adapterLogErrorAPI";
  public const string ClearStorageApi          = "clearStorageAPI";
  public const string GetStorageAttrApi        = "getStorageAttrAPI";
  public const string RemoveStorageAttrApi     = "removeStorageAttrAPI";
  public const string SetStorageAttrApi        = "setStorageAttrAPI";
  public const string CreateMediaStreamApi     = "createMediaStreamAPI";
  public const string DestroyMediaStreamApi    = "destroyMediaStreamAPI";

  public const string SetSoftPanelAlertApi     = "setSoftPanelAlertAPI";
  public const string ClearSoftPanelAlertApi   = "clearSoftPanelAlertAPI";
  public const string SetSoftPanelErrorApi     = "setSoftPanelErrorAPI";
  public const string SetSoftPanelPVarApi      = "setSoftPanelPVarAPI";
  public const string GetSoftPanelDefApi       = "getSoftPanelDefAPI";
  public const string GetSoftPanelPVarApi      = "getSoftPanelPVarAPI";
  public const string GetSoftPanelHostnamesApi = "getSoftPanelHostnamesAPI";
  public const string DelayDisableApi          = "delayDisableAPI";
  public const string ResumeDisableApi         = "resumeDisableAPI";
  public const string SetSoftPanelConnectionTimeoutApi = "setSoftPanelConnectionTimeoutAPI";

  public const string GetHwPanelDefApi                = "getHwPanelDefAPI";
  public const string RequestSetHwPanelPVarApi        = "requestSetHwPanelPVarAPI";
  public const string RequestExecHwPanelCmdApi        = "requestExecHwPanelCmdAPI";
  public const string RequestHwPanelSubscribePVarUpdateApi   = "requestHwPanelSubscribePVarUpdateAPI";
  public const string RequestHwPanelUnsubscribePVarUpdateApi = "requestHwPanelUnsubscribePVarUpdateAPI";
  public const string RequestRefreshHwPanelPVarApi           = "requestRefreshHwPanelPVarAPI";

  public const string GetProtocolIdApi  = "getProtocolIdAPI";

  public const string GetSessionApi                      = "getSessionAPI";
  public const string GetIsHwPanelConnectedApi           = "getIsHwPanelConnectedAPI";
  public const string GetIsHwPanelReachableApi           = "getIsHwPanelReachableAPI";
  public const string RequestSetConnectedApi             = "requestSetConnectedAPI";
  public const string RequestSetConnectionFailedApi      = "requestSetConnectionFailedAPI";
  public const string GetHardwareIdApi                   = "getHardwareIdAPI";

  /// <summary>
  /// All ten SetListener constants hold the same string, so code comparing by value cannot tell
  /// which one was used.
  /// </summary>
  public const string SetListenerApi = "setListenerAPI";
  public const string SetListenerApi2 = "setListenerAPI";
  public const string SetListenerApi3 = "setListenerAPI";
  public const string SetListenerApi4 = "setListenerAPI";
  public const string SetListenerApi5 = "setListenerAPI";
  public const string SetListenerApi6 = "setListenerAPI";
  public const string SetListenerApi7 = "setListenerAPI";
  public const string SetListenerApi8 = "setListenerAPI";
  public const string SetListenerApi9 = "setListenerAPI";
  public const string SetListenerApi10 = "setListenerAPI";
  
  public const string SetIntervalApi = "setIntervalAPI";
  public const string SetTimeoutApi = "setTimeoutAPI";
  public const string ClearIntervalApi = "clearIntervalAPI";
  public const string ClearTimeoutApi = "clearTimeoutAPI";
  
  public const string RequestExecProtocolCmdApi = "requestExecProtocolCmdAPI";
  
  public const string DeviceFoundApi = "deviceFoundAPI";
  public const string DeviceLostApi = "deviceLostAPI";
  public const string DiscoveryErrorApi = "discoveryErrorAPI";

  public const string UtilsStringToUint8Array = "utils.stringToUint8Array";
  public const string UtilsUint8ArrayToString = "utils.uint8ArrayToString";
  public const string UtilsIsValidEncoding = "utils.isValidEncoding";
  public const string CryptoRandomBytes = "crypto.randomBytes";
  public const string CryptoEncrypt = "crypto.encrypt";
  public const string CryptoDecrypt = "crypto.decrypt";
  public const string CryptoDigest = "crypto.digest";
  public const string CryptoHmac = "crypto.hmac";

  public const string GetEntrypointApi = "getEntrypoint_";
}

internal static class EventNames
{
  /// <summary>
  /// pVarUpdate is the only event name defined here.
  /// </summary>
  public const string PVarUpdate = "pVarUpdate";
}

internal static class TypeNames
{
  /// <summary>
  /// Labels are lowercase and can differ from member names: Text maps to "string" and Bool to
  /// "boolean".
  /// </summary>
  public const string ByteArray = "bytearray";
  public const string Bool = "boolean";
  public const string Number = "number";
  /// <summary>
  /// Integer and Number are separate labels, so a check for one does not match the other.
  /// </summary>
  public const string Integer = "integer";
  public const string Object = "object";
  public const string Text = "string";
}
