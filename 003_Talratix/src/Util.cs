/*
 * Turns cloud-side values into text and plain values the app can use. It converts
 * epoch-millisecond cloud times into relative labels, maps error and health codes to localized
 * strings, and breaks API and async-handler exceptions down into a (summary, details, name) triple
 * for display and logging. It also holds null-coalescing helpers, filtered JSON comparison, unique
 * name generation, reentrancy guards, and JSON (de)serialization that keeps date-like strings as
 * strings. Most helpers are independent static calls; only the session-proxy handler keeps state,
 * a cancellation source and a lock captured per returned delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Talratix;
using Talratix.Model;
using Talratix.Message;
using Talratix.SwaggerV2.Api;
using Talratix.SwaggerV2.Client;
using Talratix.SwaggerV2.Model;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Util = Talratix.Util;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Exception = System.Exception;
using String = System.String;

namespace Talratix
{
    internal static class Util
    {
        /// <summary>
        /// Sorts version strings newest first by parsing both into SemVersion and comparing y to x,
        /// so sorting ["1.5.0", "2.0.0"] gives ["2.0.0", "1.5.0"].
        /// </summary>
        internal class StudioVersionSortOrderComparer : Comparer<string>
        {
            public override int Compare(string x, string y)
            {
                // A null version sorts before any non-null one, so nulls lead the list ahead of
                // the newest release.
                if (x == null && y != null) return -1;
                if (y == null && x != null) return 1;
                var xSemVersion = new SemVersion(x);
                var ySemVersion = new SemVersion(y);

                // descending order
                return ySemVersion.CompareTo(xSemVersion);
            }
        }

        /// <summary>
        /// Treats the input as milliseconds since the Unix epoch: 86400000 ms becomes 1970-01-02
        /// 00:00, and ToLocalTime then shifts it to the device's zone because a DateTime built
        /// without a Kind is taken as UTC by that call.
        /// </summary>
        public static DateTime ConvertFromCloudTime(long ticksInMs)
        {
            return (new DateTime(1970, 1, 1) + TimeSpan.FromTicks(ticksInMs * TimeSpan.TicksPerMillisecond)).ToLocalTime();
        }

        /// <summary>
        /// Maps an adapter error type string to localized text; the match is exact and
        /// case-sensitive, so "timeout" falls to the default branch.
        /// </summary>
        public static string GetDefaultAdapterErrorMessage(string errorType) {
            switch (errorType) {
                case "Disconnected":
                    return I18N.String(I18N.AdapterErrorDisconncected);
                case "Invalid Parameter":
                    return I18N.String(I18N.AdapterErrorInvalidParam);
                case "Not Permitted":
                    return I18N.String(I18N.AdapterErrorNotPermitted);
                case "Communication Error":
                    return I18N.String(I18N.AdapterErrorCommunicationError);
                case "Timeout":
                    return I18N.String(I18N.AdapterErrorTimeout);
                case "Other":
                    return I18N.String(I18N.AdapterErrorOther);
                // These two cases reuse the device-alert strings rather than adapter-specific
                // ones, so their wording matches GetDefaultDeviceAlertMessage.
                case "Invalid Configuration":
                    return I18N.String(I18N.DeviceAlertInvalidConfig);
                case "Reset":
                    return I18N.String(I18N.DeviceAlertReset);
                default:
                    // An unmapped type raises a debug alert and yields an empty string, so callers
                    // still get a non-null value to show.
                    DebugAlert.Fail("Missing a type");
                    return "";
            }
        }

        /// <summary>
        /// Health types here are lowercase ("failed", "lost", ...), unlike the capitalized adapter
        /// and alert types, and unknown ones yield an empty string after a debug alert.
        /// </summary>
        public static string GetDeviceHealthMessage(string type) {
            switch (type) {
                case "failed":
                    return I18N.String(I18N.DeviceHealthFailed);
                case "lost":
                    return I18N.String(I18N.DeviceHealthLost);
                case "reconnected":
                    return I18N.String(I18N.DeviceHealthReconnected);
                case "connected":
                    return I18N.String(I18N.DeviceHealthConnected);
                case "disconnected":
                    return I18N.String(I18N.DeviceHealthDisconnected);
                case "disabled":
                    return I18N.String(I18N.DeviceHealthDisabled);
                case "reset":
                    return I18N.String(I18N.DeviceHealthReset);
                default:
                    DebugAlert.Fail("Missing a type");
                    return "";
            }
        }

        /// <summary>
        /// The device label goes through GetHomeDisplayName first, so when two homes share a name
        /// the message can carry an owner abbreviation; the label is built even for
        /// tooManyResources, which does not use it.
        /// </summary>
        public static string GetAppHealthMessage(string type, string deviceName, string deviceOwner, string deviceOwnerDisplayName) {
            var deviceNameDisplay = GetHomeDisplayName(deviceName, deviceOwner, deviceOwnerDisplayName);
            switch (type) {
                case "tooManyResources":
                    return I18N.String(I18N.ActAppHealthTooManyResources);
                case "deviceLostConnection":
                    return I18N.Format(I18N.ActAppHealthDeviceLostConnection, deviceNameDisplay);
                case "deviceNeedsAttention":
                    return I18N.Format(I18N.ActAppHealthDeviceNeedsAttention, deviceNameDisplay);
                case "deviceReconnected":
                    return I18N.Format(I18N.ActAppHealthDeviceReconnected, deviceNameDisplay);
                default:
                    DebugAlert.Fail("Missing a type");
                    return "";
            }
        }

        /// <summary>
        /// Device alert types share "Invalid Configuration" and "Reset" with the adapter mapping
        /// above and add low-battery and other; any other value gives an empty string.
        /// </summary>
        public static string GetDefaultDeviceAlertMessage(string type) {
            switch (type) {
                case "Invalid Configuration":
                    return I18N.String(I18N.DeviceAlertInvalidConfig);
                case "Reset":
                    return I18N.String(I18N.DeviceAlertReset);
                case "Low Battery":
                    return I18N.String(I18N.DeviceAlertLowBattery);
                case "Other":
                    return I18N.String(I18N.DeviceAlertOther);
                default:
                    DebugAlert.Fail("Missing a type");
                    return "";
            }
        }

        /// <summary>
        /// Inverse of ConvertFromCloudTime: the time is moved to UTC first, then the tick
        /// difference from the epoch is divided by 10000 ticks per millisecond, so sub-millisecond
        /// precision is dropped by integer division.
        /// </summary>
        public static long ConvertToCloudTime(DateTime time)
        {
            return (time.ToUniversalTime() - new DateTime(1970, 1, 1)).Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Cloud timestamps are milliseconds since the epoch; they are turned into local DateTime
        /// values before the relative formatting below.
        /// </summary>
        public static string GenerateTimestampString(long timestamp)
        {
            return GenerateTimestampString(ConvertFromCloudTime(timestamp));
        }

        /// <summary>
        /// Picks the coarsest useful label by checking from newest to oldest: under a minute, under
        /// an hour, today, yesterday, this year, or a full date.
        /// </summary>
        public static string GenerateTimestampString(DateTime timestamp)
        {
            var now = DateTime.Now;
            var localDt = timestamp.ToLocalTime();
            var timeAgo = now.Subtract(localDt);
            // A timestamp in the future gives a negative span, which is also under 60 seconds, so
            // it is shown as "now".
            if (timeAgo.TotalSeconds < 60)
            {
                return I18N.String(I18N.UtilNowTimestamp);
            }
            
            if (timeAgo.TotalMinutes < 60)
            {
                // Minutes are truncated, not rounded: 119 seconds ago shows as 1 minute.
                return I18N.Format(I18N.UtilMinsTimestamp, (int)timeAgo.TotalMinutes);
            }
            
            // Reached only when at least an hour has passed, so a time earlier today shows as a
            // clock time, e.g. 09:15 when it is now 14:00.
            if (localDt.Date == now.Date)
            {
                return localDt.ToString(I18N.String(I18N.CommonShortTimeStringFormat));
            }
            
            // Compares calendar dates, so 23:50 yesterday seen at 00:30 today is under an hour old
            // and has already returned as minutes above; only older items reach this branch.
            if (localDt.Date == now.Date.Subtract(TimeSpan.FromDays(1)))
            {
                return I18N.Format(I18N.UtilYesterdayTimestamp, localDt.ToString(I18N.String(I18N.CommonShortTimeStringFormat)));
            }
            
            if (now.Year == localDt.Year)
            {
                return localDt.ToString(I18N.String(I18N.CommonLongDateNoYearStringFormat));
            }
            
            return localDt.ToString(I18N.String(I18N.CommonLongDateStringFormat));
        }

        /// <summary>
        /// Null or empty gives an empty string; otherwise it keeps at most the first five
        /// characters and trims them, so "abcdefgh" becomes "abcde" and "ab cdefg" becomes "ab cd".
        /// </summary>
        public static string GetFullNameAbbreviation(string fullName)
        {
            if (String.IsNullOrEmpty(fullName))
            {
                return "";
            }

            return fullName.Substring(0, Math.Min(5, fullName.Length)).Trim();
        }

        /// <summary>
        /// The owner suffix is added only when the data model reports another home with the same
        /// name and the home is not the current user's; the user's own home keeps its plain name
        /// even in a conflict.
        /// </summary>
        public static string GetHomeDisplayName(string name, string ownerUsername, string ownerDisplayName)
        {
            var homeIsCurrentUsers = ownerUsername == AppContext.CurrentUserUsername;
            if (AppContext.DataModel.HasHomeNameConflict(name))
            {
                // With a conflict, another owner's home named "Home" with owner display name
                // "abcdefg" becomes "Home (abcde)".
                return !homeIsCurrentUsers
                    ? name + " (" + GetFullNameAbbreviation(ownerDisplayName) + ")"
                    : name;
            }

            return name;
        }

        /// <summary>
        /// Maps a cloud error name to localized text; names not listed fall back to the default
        /// error string, so the result is never empty except in the PanelCommandFailed case.
        /// </summary>
        public static string MapErrorName(string name, string errorMessage = null)
        {
            switch (name)
            {
                case "RequestFailed":
                    // I18N: The request failed during execution in the cloud.
                    return I18N.String(I18N.ErrorDefault);
                case "ServiceUnavailable":
                    // I18N: Our service is in maintenance mode.
                    return I18N.String(I18N.ErrorServiceUnavailable);
                case "SystemBusy":
                    // I18N: Our service is experiencing unusually high load right now.
                    return I18N.String(I18N.ErrorSystemBusy);
                case "DevDeviceDefInUse":
                    // I18N: A unique instance of the device you are modifying is still used by another party that you no longer have the permission to manage.
                    return I18N.String(I18N.ErrorDevDeviceDefInUse);
                case "EmailAddressAlreadyExists":
                    // I18N: This email address is already in use by an existing user.
                    return I18N.String(I18N.ErrorEmailExists);
                case "UserAlreadyExists":
                    // I18N: The email address or username is already in use by an existing user.
                    return I18N.String(I18N.ErrorUserExists);
                case "UsernameAlreadyExists":
                    // I18N: This username is already in use by an existing user.
                    return I18N.String(I18N.ErrorUserNameExists);
                case "InvalidLogin":
                    // I18N: The password entered does not match the user.
                    return I18N.String(I18N.ErrorInvalidPassword);
                case "NameAlreadyExists":
                    // I18N: This name is already in use.
                    return I18N.String(I18N.ErrorNameExists);
                case "DeviceOwned":
                    return I18N.String(I18N.ErrorDeviceOwned);
                case "DeviceLocked":
                    // I18N: This device cannot be renamed.  This can happen for sensor resources.
                    return I18N.String(I18N.ErrorDeviceLocked);
                case "DeviceLockedCannotChangeAppDeviceLinks":
                    // I18N: The linking status of this app for this device cannot be changed.
                    return I18N.String(I18N.ErrorDeviceLockedCantChangeLinks);
                case "DeviceUnreachable":
                    // I18N: A remote command to a device failed because it's offline.
                    return I18N.String(I18N.ErrorDeviceUnreachable);
                case "DeviceActionFailed":
                    // I18N: A remote command to a device failed because of an unknown error.
                    return I18N.String(I18N.ErrorDeviceActionFailed);
                case "ActionItemExpired":
                    // I18N: The sharing request you are responding to is no longer valid.  Perhaps the sharing request was cancelled.
                    return I18N.String(I18N.ErrorActionItemExpired);
                case "AppStillRunning":
                    // I18N: An app cannot be deleted if it is running.
                    return I18N.String(I18N.ErrorAppStillRunning);
                case "AppStillShared":
                    // I18N: An app cannot be deleted if it is shared.
                    return I18N.String(I18N.ErrorAppStillShared);
                case "SoftDeviceStillShared":
                    // I18N: A soft device cannot be deleted if it is
                    return I18N.String(I18N.ErrorSoftDeviceStillShared);
                case "AppShareOnlyWithOwnedDevices":
                    // I18N: Apps can only be shared with devices owned by the recipient. This error.
                    return I18N.String(I18N.ErrorShareAppOwnedDevicesOnly);
                case "SessionInvalid":
                    // I18N: Your app has been logged out because the user has logged in on another client.
                    return I18N.String(I18N.ErrorSessionInvalid);
                case "UpgradeRequired":
                    return I18N.String(I18N.ErrorUpgradeRequired);
                case "NameAlreadyPublished":
                    // I18N: The name you have selected is already taken by another community member.
                    return I18N.String(I18N.ErrorNameAlreadyPublished);
                case "UnqualifiedToVote":
                    // I18N: You are not qualified to vote for this candidate.
                    return I18N.String(I18N.ErrorUnqualifiedToVote);
                case "VerificationCodeInvalid":
                    // I18N: Your verification code is incorrect. Check to see that you entered it correctly.
                    return I18N.String(I18N.ErrorInvalidVerificationCode);
                case "NewUserAgreement":
                    // I18N: There is a new user agreement. You need to log out of your account and log back in to view and accept it.
                    return I18N.String(I18N.ErrorNewUserAgreement);
                case "ReserveOnlyOne":
                    // I18N: Only one member of each household can reserve a username.
                    return I18N.String(I18N.ErrorReserveOnlyOne);
                case "CompileFailed":
                    // I18N: App could not be compiled in the cloud.
                    return I18N.String(I18N.ErrorCompileFailed);
                // Only this case returns the caller's errorMessage as is, which may be null when
                // none was given; the async-handler path in GetErrorSummary turns that null into
                // an empty string.
                case "PanelCommandFailed":
                    // Any error sent from Panel.Update() should be shown to the user.
                    return errorMessage;
                case "AppStartFailed":
                    // I18N: App was saved, but failed to launch.  Please try again to start your app manually.
                    return I18N.String(I18N.ErrorAppStartFailed);
                case "InvalidVideoAspectRatio":
                    // I18N: Devices can only display videos with certain resolutions.  The video uploaded was not supported.
                    return I18N.String(I18N.ErrorInvalidVideoAspectRatio);
                case "BridgeUnreachable":
                    // I18N: Bridge is not reachable
                    return I18N.String(I18N.BridgeErrorUnreachable);
                case "BridgeController":
                    // I18N: Error working with the bridge controller
                    return I18N.String(I18N.BridgeErrorController);
                case "BridgeControllerUnsupported":
                    // I18N: Operation not supported by the bridge controller
                    return I18N.String(I18N.BridgeErrorControllerUnsupported);
                case "BridgeControllerDisconnected":
                    // I18N: Bridge is not connected
                    return I18N.String(I18N.BridgeErrorControllerDisconnected);
                case "BridgeDevice":
                    //I18N: Error working with the bridged device
                    return I18N.String(I18N.BridgeErrorDevice);
                case "BridgeProtocolUnsupported":
                    // I18N: Protocol is not supported by this bridge or bridge controller
                    return I18N.String(I18N.BridgeErrorProtocolUnsupported);
                case "BridgePermissionDenied":
                    // I18N: Access to manage bridge controllers is restricted to administrators.  You do not have permissions
                    return I18N.String(I18N.BridgeErrorPermissionDenied);
                case "BridgeHueBridgeLinkNotPressed":
                    // I18N: Hue Bridge link button is not pressed
                    return I18N.String(I18N.BridgeErrorLinkButtonNotPressed);
                case "BridgeHueBridgeNotFound":
                    // I18N: The connection settings do not point to existing Hue Bridge.
                    return I18N.String(I18N.BridgeErrorHueBridgeNotFound);
                case "BridgeHueBridgeAuth":
                    // I18N: Hue Bridge auth error
                    return I18N.String(I18N.BridgeErrorHueBridgeAuth);
                case "BridgeHueBridgeFWVersion":
                    // I18N: Hue Bridge firmware version is not supported
                    return I18N.String(I18N.BridgeErrorHueBridgeFWVersion);
                case "BridgeBluetoothGattWindowsHang":
                    // I18N: Windows hang
                    return I18N.String(I18N.BridgeErrorBluetoothGattWindowsHang);
                // Both invalid-args and invalid-operation names share one generic message.
                case "BridgeInvalidArgsError":
                case "BridgeInvalidOperationError":
                    // I18N: Generic invalid operation error
                    return I18N.String(I18N.BridgeErrorInvalidOperation);
                case "BridgeInternalError":
                    // I18N: An internal error occurred. Please contact support if you believe this is an error
                    return I18N.String(I18N.BridgeErrorInternal);

                default:
                    return I18N.String(I18N.ErrorDefault);
            }
        }

        /// <summary>
        /// Reads the "name" field of the JSON error body; a non-string body, invalid JSON or a
        /// non-object root all end up in the catch and give null, as does a body without "name".
        /// </summary>
        public static string GetErrorName(ApiException ex) {
            try {
                var jsonError=JObject.Parse((string)ex.ErrorContent);

                return (string)jsonError["name"];
            } catch (Exception) {
                return null;
            }
        }
        /// <summary>
        /// Returns (name, summary) for an API error: name is null whenever the body gives none, and
        /// summary is always a localized string chosen by the checks below in order.
        /// </summary>
        public static Tuple<string, string> GetErrorSummary(ApiException ex)
        {
            try
            {
                // Error code 0 is treated as the cloud not being reached at all, so no body is
                // inspected.
                if (ex.ErrorCode == 0)
                {
                    return new Tuple<String, String>(null,
                        I18N.String(I18N.ErrorCloudUnreachable));
                }

                if (ex.ErrorContent == null)
                {
                    return new Tuple<String, String>(null,
                        I18N.String(I18N.ErrorDefaultNoContent));
                }
                // Parsing here, even though GetErrorName parses again, lets malformed JSON throw
                // into the JsonReaderException catch and report a decode failure instead of the
                // "no name" message.
                var jsonError = JObject.Parse((string)ex.ErrorContent);
                var name = GetErrorName(ex);
                if (name == null)
                {
                    return new Tuple<String, String>(null,
                        I18N.String(I18N.ErrorDefaultNoName));
                }
                
                // Any name ending in "Error" gets the generic message and skips MapErrorName, so
                // names such as BridgeInternalError get their specific text only through the
                // async-handler path.
                if (name.EndsWith("Error"))
                {
                    return new Tuple<String, String>(name,
                        I18N.String(I18N.ErrorDefaultGenericError));
                }
                return new Tuple<String, String>(name,
                    MapErrorName(name));

            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                // I18N: Exception of some kind is being thrown while trying to decode the error response from the cloud.
                return new Tuple<String, String>(null,
                    I18N.String(I18N.ErrorExceptionThrownGettingError));
            }
            catch (Exception ex2)
            {
                // Unexpected failures while decoding are logged in full before falling back to the
                // same decode-failure message as a JSON read error.
                LogEx(ex2);
                // I18N: Exception of some kind is being thrown while trying to decode the error response from the cloud.
                return new Tuple<String, String>(null,
                    I18N.String(I18N.ErrorExceptionThrownGettingError));
            }
        }
        /// <summary>
        /// Dispatches by exception type: API errors are decoded from their body, async-handler
        /// errors are mapped from their own name and message, and anything else gets the caller's
        /// default summary; the name item is filled only in the API case.
        /// </summary>
        private static Tuple<String, String> GetErrorSummary(Exception ex, String defaultSummary)
        {
            if (ex is ApiException) return GetErrorSummary((ApiException)ex);
            if (ex is AsyncMessageHandlerErrorException)
            {
                var aex = (AsyncMessageHandlerErrorException) ex;
                // The null-coalescing guard covers PanelCommandFailed with no message, so the
                // summary is an empty string rather than null.
                var errorStr = MapErrorName(aex.ErrorName, aex.ErrorMessage) ?? "";
                return new Tuple<String, String>(null, errorStr);
            }
            return new Tuple<String, String>(null,
                defaultSummary);
        }
        /// <summary>
        /// Builds a multi-line dump with the HTTP error code; inner exceptions are rendered through
        /// ExToString, so a chain of mixed exception types is printed with the right formatter at
        /// each level.
        /// </summary>
        private static string ApiExToString(ApiException ex)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Type: " + ex.GetType());
            sb.AppendLine("ErrorCode: " + ex.ErrorCode);
            sb.AppendLine("Message: " + ex.Message);
            sb.AppendLine("Source: " + ex.Source);
            sb.AppendLine("StackTrace: " + ex.StackTrace);
            if (ex.InnerException != null)
            {
                sb.AppendLine("Inner exception");
                sb.AppendLine(ExToString(ex.InnerException));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Adds the handler's JSON, error name, message and reason ahead of the standard fields,
        /// and recurses into inner exceptions the same way as the other formatters.
        /// </summary>
        private static String AsyncExToString(AsyncMessageHandlerErrorException ex)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Type: " + ex.GetType());
            sb.AppendLine("Json: " + ex.JsonString());
            sb.AppendLine("ErrorName: " + ex.ErrorName);
            sb.AppendLine("ErrorMessage: " + ex.ErrorMessage);
            sb.AppendLine("Reason: " + ex.Reason);
            sb.AppendLine("Message: " + ex.Message);
            sb.AppendLine("Source: " + ex.Source);
            sb.AppendLine("StackTrace: " + ex.StackTrace);
            if (ex.InnerException != null)
            {
                sb.AppendLine("Inner exception");
                sb.AppendLine(ExToString(ex.InnerException));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Fallback formatter with only type, message, source and stack trace, plus any inner
        /// chain.
        /// </summary>
        private static String BaseExToString(Exception ex)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Type: " + ex.GetType());
            sb.AppendLine("Message: " + ex.Message);
            sb.AppendLine("Source: " + ex.Source);
            sb.AppendLine("StackTrace: " + ex.StackTrace);
            if (ex.InnerException != null)
            {
                sb.AppendLine("Inner exception");
                sb.AppendLine(ExToString(ex.InnerException));
            }
            return sb.ToString();
        }
        /// <summary>
        /// The async-handler check comes first so that type is always printed with its own fields;
        /// a type matching neither check uses the base formatter.
        /// </summary>
        public static String ExToString(Exception ex)
        {
            if (ex is AsyncMessageHandlerErrorException) return AsyncExToString((AsyncMessageHandlerErrorException)ex);
            if (ex is ApiException) return ApiExToString((ApiException)ex);
            return BaseExToString(ex);
        }
        /// <summary>
        /// Writes the same dumps as ExToString at Error level, wrapped in begin and end marker
        /// lines named after the exception kind so one exception can be picked out of the log; null
        /// is ignored.
        /// </summary>
        public static void LogEx(Exception ex) {
            if (ex == null) {
                return;
            }
            if (ex is AsyncMessageHandlerErrorException) {
                AsyncMessageHandlerErrorException aex = (AsyncMessageHandlerErrorException)ex;
                Serilog.Log.Error("--- Begin Async Exception ---");
                Serilog.Log.Error(AsyncExToString(aex));
                Serilog.Log.Error("--- End Async Exception ---");
            } else if(ex is ApiException) {
                ApiException aex = (ApiException)ex;
                Serilog.Log.Error("--- Begin ApiException ---");
                Serilog.Log.Error(ApiExToString(aex));
                Serilog.Log.Error("--- End ApiException ---");
            } else {
                Serilog.Log.Error("--- Begin Exception ---");
                Serilog.Log.Error(BaseExToString(ex));
                Serilog.Log.Error("--- End Exception ---");
            }
            
        }
        /// <summary>
        /// Combines the display summary with the full text dump; note the reordering to (summary,
        /// details, name), where name is non-null only for API errors whose body carries one.
        /// </summary>
        public static Tuple<String, String, String> ExtractError(Exception ex, String defaultSummary)
        {
            var result = GetErrorSummary(ex, defaultSummary);
            var name = result.Item1;
            var summary = result.Item2;
            var details = Util.ExToString(ex);
            return new Tuple<string, string, string>(summary, details, name);
        }

        /// <summary>
        /// Serializes with indentation and default settings; jsonSettings is not used here.
        /// </summary>
        public static string AsJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }

        /// <summary>
        /// Leaves date-like strings as plain strings when reading JSON, so values such as
        /// timestamps round-trip unchanged instead of becoming DateTime objects; shared by the
        /// DeserializeObject overloads.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
        {
            DateParseHandling = DateParseHandling.None,
        };

        /// <summary>
        /// Null input gives null through the conditional call; every occurrence of "localhost" in
        /// the URL is replaced, not only the host part.
        /// </summary>
        public static string GetLocalUrl(string url)
        {
            // Translate "localhost" URLs into an IP address that's resolvable from a different device. (e.g., the primary video link image from the device returns a localhost URL)
            return url?.Replace("localhost", AppContext.LocalDataModel.Session.CentralUri.Host);
        }

        /// <summary>
        /// Appends width and height path segments in that order using each value's string form, so
        /// any object type, including null, can be passed.
        /// </summary>
        public static string GetImageSizeFormattedUrl(string baseUrl, object width, object height)
        {
            // example: http://localhost/local/devices/80/apps/1537/files/images/captures/animated/816fae2ef918d54c0a5e8aa462416f2b/w/400/h/300
            return string.Format("{0}/w/{1}/h/{2}", baseUrl, width, height);
        }

        // Escapes all format parameters in the message (e.g., {0}) so that the string
        // can safely be passed on as a format string.
        public static string GetFormatEscapedString(string value) {
            if (value==null) {
                return value;
            }
            // Each brace is doubled, so "a{0}b" becomes "a{{0}}b", which a later string.Format
            // prints back as "a{0}b"; null is passed through unchanged.
            value=value.Replace("{", "{{");
            value=value.Replace("}", "}}");
            return value;
        }
        /// <summary>
        /// Only null is replaced; an empty string is returned as is.
        /// </summary>
        public static String StringOrDefault(String value, String defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }

            return value;
        }
        public static String StringOrEmpty(String value)
        {
            if (value == null)
            {
                return "";
            }

            return value;
        }
        /// <summary>
        /// Returns the first non-null of the two, or "" when both are null; an empty aa still wins
        /// over bb.
        /// </summary>
        public static String FirstOrEmpty(String aa, String bb)
        {
            if (aa != null)
            {
                return aa;
            }

            if (bb != null)
            {
                return bb;
            }

            return "";
        }
        /// <summary>
        /// Null becomes 0, so callers cannot tell a missing value from a real zero.
        /// </summary>
        public static long LongOrZero(Int64? value)
        {
            if (value == null)
            {
                return 0;
            }

            return value.Value;
        }
        /// <summary>
        /// Prefers aa, then bb, then 0; an aa of 0 is kept even when bb has a value.
        /// </summary>
        public static long FirstOrZero(Int64? aa, Int64? bb)
        {
            if (aa != null)
            {
                return aa.Value;
            }

            if (bb != null)
            {
                return bb.Value;
            }

            return 0;
        }
        public static int IntOrZero(Int32? value)
        {
            if (value == null)
            {
                return 0;
            }

            return (int)value;
        }
        /// <summary>
        /// Same precedence as the long version: the first non-null value, or 0 when both are null.
        /// </summary>
        public static int FirstOrZero(Int32? aa, Int32? bb)
        {
            if (aa != null)
            {
                return (int)aa;
            }

            if (bb != null)
            {
                return (int)bb;
            }

            return 0;
        }
        public static bool BoolOrFalse(bool? value)
        {
            if (value == null)
            {
                return false;
            }

            return value.Value;
        }
        /// <summary>
        /// A missing flag counts as true here, unlike BoolOrFalse.
        /// </summary>
        public static bool BoolOrTrue(bool? value)
        {
            if (value == null)
            {
                return true;
            }

            return value.Value;
        }
        /// <summary>
        /// An aa of false is kept even when bb is true; false is used only when both are null.
        /// </summary>
        public static bool FirstOrFalse(bool? aa, bool? bb)
        {
            if (aa != null) {
                return aa.Value;
            }

            if (bb != null) {
                return bb.Value;
            }

            return false;
        }
        /// <summary>
        /// For a non-nullable value type T, aa is never null, so aa is returned as is:
        /// FirstOrDefault(0, 5) gives 0; the fallback to bb only matters for reference and nullable
        /// types.
        /// </summary>
        public static T FirstOrDefault<T>(T aa, T bb)
        {
            if (aa != null)
            {
                return aa;
            }

            if (bb != null)
            {
                return bb;
            }

            return default(T);
        }

        /// <summary>
        /// Gives an already completed task for callers that need a Task but have no work to do.
        /// </summary>
        public static Task NopTask() {
            return Task.FromResult<object>(null);
        }
        /// <summary>
        /// Returns the child token stored under the given key, or null when there is none.
        /// </summary>
        private static JToken GetOps(JToken ops, String token)
        {
            if (ops[token] != null)
            {
                return ops[token];
            }

            return null;
        }
        /// <summary>
        /// A service counts as hidden when it has no variables or when every entry's "advanced"
        /// lookup, defaulting to false, is true; the first entry not marked advanced makes it
        /// visible.
        /// </summary>
        public static bool ServiceIsEmptyOrHidden(JObject pvars)
        {
            if (pvars.Count == 0)
            {
                return true;
            }
            foreach (var entry in pvars)
            {
                if (!entry.Value.BoolOrDefault("advanced", false))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool ContainsKey(JObject obj, String key) {
            JToken token;
            return obj.TryGetValue(key, out token);
        }
        /// <summary>
        /// Compares two objects while ignoring excluded keys: first each side's keys must exist on
        /// the other, then values are compared with DeepEquals, e.g. {x:1,t:5} and {x:1,t:9} are
        /// equal when "t" is excluded.
        /// </summary>
        public static bool DeepEqualsFiltered(JObject a, JObject b, ISet<string> excludedKeys)
        {
            // Exactly one null side is unequal, two nulls are equal; excludedKeys must be non-null
            // once both objects are present.
            if ((a == null && b != null) || (b == null && a != null))
            {
                return false;
            }
            if (a == null && b == null) { return true; }

            foreach (var entry in a)
            {
                if (!excludedKeys.Contains(entry.Key) && !ContainsKey(b, entry.Key))
                {
                    Serilog.Log.Debug("Key " + entry.Key + " not contained in b");
                    return false;
                }
            }

            // The reverse key check is needed because the value pass below walks only a, so a key
            // present only in b would otherwise go unnoticed.
            foreach (var entry in b)
            {
                if (!excludedKeys.Contains(entry.Key) && !ContainsKey(a, entry.Key))
                {
                    Serilog.Log.Debug("Key " + entry.Key + " not contained in a");
                    return false;
                }
            }

            foreach (var entry in a)
            {
                // By now every non-excluded key of a exists in b, so b[entry.Key] finds the
                // matching token; an explicit JSON null on one side differs from a value on the
                // other.
                if (!excludedKeys.Contains(entry.Key) && !JToken.DeepEquals(entry.Value, b[entry.Key]))
                {
                    Serilog.Log.Debug("Object under key " + entry.Key + " differs between a and b");
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Returns a new top-level object without the excluded keys; nested values are not
        /// filtered, and a null input gives null.
        /// </summary>
        public static JObject Filtered(JObject obj, ISet<string> excludedKeys)
        {
            if (obj == null)
                return null;

            var result = new JObject();
            foreach (var entry in obj)
            {
                if (!excludedKeys.Contains(entry.Key))
                {
                    result[entry.Key] = entry.Value;
                }
            }
            return result;
        }
        // object, array, or string with no values
        // null
        public static bool IsNullOrEmpty(JToken token) {
            // Only these five cases count as empty: numbers, booleans, zero, false and a
            // whitespace-only string such as " " are not.
            return (token == null) ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues) ||
                   (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
                   (token.Type == JTokenType.Null);
        }
        /// <summary>
        /// Widens each element to long?, keeping order and length; a null list stays null.
        /// </summary>
        public static List<long?> GetNullableList(List<long> list) {
            if (list==null) {
                return null;
            }
            List<long?> nullList=new List<long?>();
            foreach (long number in list) {
                nullList.Add(number);
            }
            return nullList;
        }
        /// <summary>
        /// Null elements are dropped, so [1, null, 3] becomes [1, 3] and the result can be shorter
        /// than the input.
        /// </summary>
        public static List<long> GetNonNullableList(List<long?> list) {
            if (list == null) {
                return null;
            }
            List<long> nonNullList=new List<long>();
            foreach (long? number in list) {
                if (number!=null) {
                    nonNullList.Add(number.Value);
                }
            }
            return nonNullList;
        }
        /// <summary>
        /// Returns baseToken if it is not in existing, otherwise appends separator and the next
        /// free number; existing must not be null, and separator is placed into the regex
        /// unescaped, so its characters are read as pattern syntax.
        /// </summary>
        public static string UniqueToken(IEnumerable<string> existing, string baseToken, string separator)
        {
            // A set gives constant-time lookups in the loop below, and duplicate entries in
            // existing collapse into one.
            var existingHash = new HashSet<string>();
            foreach (string existingToken in existing) {
                existingHash.Add(existingToken);
            }
            var token = baseToken;
            if (existingHash.Contains(token))
            {
                long start;
                var finished = false;
                // Checks whether the token already ends in separator plus digits, so a taken
                // "Light 3" continues numbering from 3 instead of becoming "Light 3 1".
                var match = Regex.Match(token, separator + @"\d+$");
                if (match.Success)
                {
                    // A suffix too long for a long fails to parse, so numbering starts at 1 and
                    // the suffix stays part of the base.
                    if (!long.TryParse(Regex.Match(token, @"\d+$").Value, out start))
                    {
                        start = 1;
                    }
                    else
                    {
                        // Drop the suffix
                        baseToken = token.Substring(0, match.Index);
                    }
                }
                else
                {
                    start = 1;
                }

                // With existing {"Light", "Light 1"} and separator " ": "Light" is taken, giving
                // "Light 1", also taken, giving "Light 2", which is free and returned; for {"Light
                // 3"} the suffix is dropped and the loop tries "Light 3", then returns "Light 4".
                do
                {
                    if (existingHash.Contains(token))
                    {
                        token = string.Format("{0}{1}{2}", baseToken, separator, start);
                        start++;
                    }
                    else
                    {
                        finished = true;
                    }
                } while (!finished);
            }
            return token;
        }
        /// <summary>
        /// Truncates a string if it exceeds 24 characters, otherwise returns it unmodified.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string TruncateStringTo24(string text) {
            if(text == null)
            {
                return "";
            }
            else if(text.Length > 24)
            {
                // Keeps the first 10 and last 11 characters around "...", so a 30-character string
                // becomes exactly 24 characters; null gives an empty string.
                return string.Concat(text.Substring(0, 10), "...", text.Substring(text.Length - 11, 11));
            }
            else
            {
                return text;
            }
        }
        /// <summary>
        /// A name that is null, empty or only whitespace is replaced by email, which itself
        /// defaults to an empty string.
        /// </summary>
        public static string GetPublicUserDisplayName(string fullName, string email = "")
        {
            if (string.IsNullOrWhiteSpace(fullName))
            {
                return email;
            }
            return fullName;
        }
        /// <summary>
        /// Builds an anchored pattern that accepts any characters, newlines included, within the
        /// length bounds; a negative bound is treated as absent, e.g. (2, 8) gives ^[\s\S]{2,8}$
        /// and (2, null) gives ^[\s\S]{2,}$.
        /// </summary>
        public static string MatchAnyCharRegex(long? minLength, long? maxLength) {
            if (minLength != null && minLength.Value >= 0 && maxLength != null && maxLength.Value >= 0) {
                return $"^[\\s\\S]{{{minLength.Value},{maxLength.Value}}}$";
            } else if(minLength != null && minLength.Value >= 0) {
                return $"^[\\s\\S]{{{minLength.Value},}}$";
            }
            
            // Reached when minLength is absent or negative, so only the upper bound is applied,
            // e.g. maxLength 8 gives ^[\s\S]{0,8}$.
            return $"^[\\s\\S]{{0,{maxLength.Value}}}$";
        }

        /// <summary>
        /// Runs call only when the guard exists and is not busy; a call made while another is in
        /// flight returns at once without running, and a null guard also skips the call.
        /// </summary>
        public static async System.Threading.Tasks.Task WithoutReentrancyAsync(ReentrancyGuard guard, Func<System.Threading.Tasks.Task> call) {
            if (guard == null || guard.Busy) {
                return;
            }

            // Busy is set before the first await so a second caller arriving while call is pending
            // sees it and returns.
            guard.Busy = true;
            try {
                if (call != null) {
                    await call();
                }
            }
            catch (Exception ex) {
                // Exceptions from call are logged and swallowed, so callers never see a failure;
                // finally clears Busy so later calls can run again.
                LogEx(ex);
            }
            finally {
                guard.Busy = false;
            }
        }

        /// <summary>
        /// Same guard as the non-generic version, but reports outcomes as values: busyValue when
        /// skipped or when call is null, failureValue when call throws, otherwise call's result.
        /// </summary>
        public static async System.Threading.Tasks.Task<T> WithoutReentrancyAsync<T>(ReentrancyGuard guard, Func<System.Threading.Tasks.Task<T>> call, T busyValue, T failureValue) {
            if (guard == null || guard.Busy) {
                return busyValue;
            }

            guard.Busy = true;
            try {
                if (call != null) {
                    return await call();
                } else {
                    return busyValue;
                }
            }
            catch (Exception ex) {
                LogEx(ex);
                return failureValue;
            }
            finally {
                guard.Busy = false;
            }
        }

        /// <summary>
        /// All three overloads read with jsonSettings, so ISO-like date strings in the payload stay
        /// strings.
        /// </summary>
        public static object DeserializeObject(string json) {
            return JsonConvert.DeserializeObject(json, jsonSettings);
        }

        public static T DeserializeObject<T>(string json) {
            return JsonConvert.DeserializeObject<T>(json, jsonSettings);
        }

        public static object DeserializeObject(string json, Type type) {
            return JsonConvert.DeserializeObject(json, type, jsonSettings);
        }

        /// <summary>
        /// Writing does not use jsonSettings; indentation is the only option.
        /// </summary>
        public static string SerializeObject(object obj, bool indent = false) {
            return JsonConvert.SerializeObject(obj, indent ? Formatting.Indented : Formatting.None);
        }

        /// <summary>
        /// Converts with a serializer set like jsonSettings to keep date strings unparsed; null
        /// gives null rather than an exception.
        /// </summary>
        public static JObject FromObject(object obj) {
            if (obj == null) {
                return null;
            }
            JsonSerializer serializer = new JsonSerializer {
                DateParseHandling = DateParseHandling.None
            };
            return JObject.FromObject(obj, serializer);
        }

        /// <summary>
        /// Same as FromObject but for values that serialize to a JSON array.
        /// </summary>
        public static JArray ArrayFromObject(object obj) {
            if (obj == null) {
                return null;
            }
            JsonSerializer serializer = new JsonSerializer {
                DateParseHandling = DateParseHandling.None
            };
            return JArray.FromObject(obj, serializer);
        }

        /// <summary>
        /// Accepts any value, giving whichever token type it serializes to; null gives null.
        /// </summary>
        public static JToken TokenFromObject(object obj) {
            if (obj == null) {
                return null;
            }
            JsonSerializer serializer = new JsonSerializer {
                DateParseHandling = DateParseHandling.None
            };
            return JToken.FromObject(obj, serializer);
        }

        public delegate Task SessionProxyConnectedHandler(System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Returns a handler whose captured tokenSource and asyncLock persist across every message
        /// it receives, so each handler built here tracks one connection's life.
        /// </summary>
        public static Action<SessionProxyConnectionStateMessage> GetSessionProxyStateHandler(
            SessionProxyConnectedHandler onConnected,
            Action onDisconnected) {
            var tokenSource=null as System.Threading.CancellationTokenSource;
            var asyncLock=new AsyncLock();
            return (async msg => {
                // Disconnected does not take the lock, so it can cancel an onConnected run still
                // in progress through that run's token before calling onDisconnected.
                if (msg.ConnectionStatus == SessionProxyConnectionStateMessage.Status.Disconnected) {
                    if (tokenSource!=null) {
                        tokenSource.Cancel();
                        tokenSource=null;
                    }

                    if (onDisconnected!=null) {
                        onDisconnected();
                    }
                }
                else if(msg.ConnectionStatus==SessionProxyConnectionStateMessage.Status.Connected){
                    // Each Connected run takes the shared asyncLock, gets a fresh token source
                    // that is disposed when the run ends, and clears the field afterwards so a
                    // later Disconnected does not cancel a disposed source.
                    using (await asyncLock.LockAsync()) {
                        using (tokenSource = new System.Threading.CancellationTokenSource()) {
                            if (onConnected != null) {
                                await onConnected(tokenSource.Token);
                            }
                        }
                        tokenSource=null;
                    }
                }
            });
        }

        /// <summary>
        /// Builds {primarySig: {platform}, secondarySig: {}, uniqueSig: {systemId}} from the
        /// platform app; secondarySig is always an empty object.
        /// </summary>
        public static JObject CurrentMachineHwId() {
            var platform = AppContext.PlatformApp.GetPlatform();
            var hwId = new JObject();
            var primarySig = new JObject();
            primarySig["platform"] = platform;
            var secondarySig = new JObject();
            var systemId = AppContext.PlatformApp.GetUniqueSystemId();
            var uniqueSig = new JObject();
            uniqueSig["systemId"] = new JValue(systemId);
            hwId["primarySig"] = primarySig;
            hwId["secondarySig"] = secondarySig;
            hwId["uniqueSig"] = uniqueSig;
            return hwId;
        }
    }
}
