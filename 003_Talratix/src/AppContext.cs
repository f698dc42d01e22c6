/*
 * Holds the platform app and the InitManager passed to Initialize, and exposes them to the rest of
 * the app through static properties. Most properties just forward to fields of the InitManager, so
 * Initialize must run before any of them is read. Session and user values come from the local data
 * model. The auth token, session certificate data and debug host URI are read from or written to
 * local storage under fixed keys. Platform checks compare the string returned by
 * PlatformApp.GetPlatform.
 */
using Talratix.Cloud;
using Talratix.Manager;
using Talratix.SwaggerV2.Client;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Text;
using System.Threading.Tasks;
using RestSharp.Deserializers;

namespace Talratix
{
    internal static class AppContext
    {
        /// <summary>
        /// Signature of the platform's cloud error callback; HandleCloudError is null until
        /// Initialize copies it from the platform app.
        /// </summary>
        public delegate bool CloudErrorHandler(ApiException error);

        public static CloudErrorHandler HandleCloudError { get; private set; }

        /// <summary>
        /// These two dereference LocalDataModel.Session directly and throw if it is null, while the
        /// email and username properties below yield null instead.
        /// </summary>
        public static long CurrentSessionId => LocalDataModel.Session.Id;
        public static string CurrentSessionName => LocalDataModel.Session.SessionName;
        public static string CurrentUserEmail => LocalDataModel?.Session?.UserEmail;
        public static string CurrentUserUsername => LocalDataModel?.Session?.Username;

        /// <summary>
        /// False when the data model or session is missing, or when the email is null or empty.
        /// </summary>
        public static bool UserLoggedIn => !String.IsNullOrEmpty(CurrentUserEmail);

        /// <summary>
        /// Depends only on a stored access token, not on whether a session is loaded.
        /// </summary>
        public static bool LocalAccountExists => HasAuthToken();

        public static bool UseDebugLogin { get; }

        public static IPlatformApp PlatformApp { get; private set; }

        /// <summary>
        /// Maps the three known platform strings to localized names; any other platform gives an
        /// empty string.
        /// </summary>
        public static string PlatformName
        {
            get
            {
                var platform = PlatformApp.GetPlatform();
                if (platform == "PC/Win10") return I18N.String(I18N.CommonPlatformWindows);
                if (platform == "Android") return I18N.String(I18N.CommonPlatformAndroid);
                if (platform == "iOS") return I18N.String(I18N.CommonPlatformiOS);

                return String.Empty;
            }
        }
        public static bool IsWindows => AppContext.PlatformApp.GetPlatform() == "PC/Win10";
        public static bool IsAndroid => AppContext.PlatformApp.GetPlatform() == "Android";
        public static bool IsiOS => AppContext.PlatformApp.GetPlatform() == "iOS";

        public static Client Client => init.Client;
        public static IMessageBus GlobalMessageBus => init.MessageBus;
        public static DataModel DataModel => init.DataModel;
        public static DataModelLocal LocalDataModel => init.LocalDataModel;
        public static LocalStorage LocalStorage => init.LocalStorage;
        public static SwitcherClient AsyncClient => init.AsyncClient;
        public static IManagerModel ManagerModel => init.ManagerModel;
        public static LocalBridge LocalBridge => init.LocalBridge;
        public static System.Threading.CancellationToken LogoutToken => init.LogoutToken;
        public static NewUserMessageController NumController => init.NumController;
        public static VideoUploadPool UploadPool => init.UploadPool;
        /// <summary>
        /// Set only by Initialize; every forwarding property above reads it.
        /// </summary>
        private static InitManager init;

        public static void Initialize(IPlatformApp app, InitManager initManager)
        {
            PlatformApp = app;
            HandleCloudError = app.HandleCloudError;
            init = initManager;
        }

        public static void Dispatch(DispatchedFunc func)
        {
            PlatformApp.Dispatch(func);
        }

        public static bool HasAuthToken()
        {
            // Any stored non-null value counts as a token.
            return LocalStorage.GetString("ACCESS_TOKEN") != null;
        }

        public static string GetAuthToken()
        {
            return LocalStorage.GetString("ACCESS_TOKEN") ;
        }

        public static string GetSessionPfx()
        {
            // The PFX is stored as bytes and decoded as UTF-8; when nothing is stored this returns
            // an empty string, whereas GetSessionCrtChain passes on whatever storage returns.
            var bytes = LocalStorage.GetBytes("SESSION_PFX_BYTES");
            if (bytes == null)
            {
                return "";
            }
            else
            {
                return Encoding.UTF8.GetString(bytes);
            }
        }

        public static string GetSessionCrtChain()
        {
            return LocalStorage.GetString("SESSION_CRT_CHAIN");
        }
        
        public static async Task<string> LoadDebugHostUriAsync()
        {
            var data = await LocalStorage.LoadLoginDebugAsync();
            // Null when no debug login data has been saved.
            return data?.CentralUri;
        }

        public static async Task<bool> SaveDebugHostUriAsync(string centralUri)
        {
            var data = new LoginDebugData {CentralUri = centralUri};
            return await LocalStorage.SaveLoginDebugAsync(data);
        }
    }
}
