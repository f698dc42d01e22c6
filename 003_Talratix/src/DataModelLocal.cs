/*
 * Holds the app's client-side state: the signed-in session, a list of pending errors, and page
 * states kept only in memory. Action methods change that state; the login, email and account
 * actions write values to AppContext.LocalStorage and then update Session, while logout only
 * resets Session. Errors go through ActionAddError, which raises OnError, and the static
 * ErrorTitle, ErrorContent and ErrorCanRetry describe any stored entry. Page states live in two
 * dictionaries keyed by HomeObjectKey for app and device pages, and in the PageStates JObject,
 * whose reserved "NavStates" child holds navigation states.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix
{
	internal class DataModelLocal
	{
		public event ModelErrorHandler OnError;
		public int ErrorCount { get { return errors.Count; } }
		/// <summary>
		/// Entries may be of any type; the static helpers below tell CloudBroker, ApiException and
		/// other Exception instances apart.
		/// </summary>
		private List<object> errors = new List<object>();
		public readonly Model.Session Session = new Model.Session();
		public readonly DebugSettings DebugSettings = new DebugSettings();
		public Message.DashboardMessage.TargetPage SelectedDashboardTab { get; set; } = Message.DashboardMessage.TargetPage.Apps;
		/// <summary>
		/// The "NavStates" child is created only here, so calling SavePageState or ClearPageState
		/// with that key would replace or remove it and break the nav-state methods.
		/// </summary>
		private JObject PageStates { get; } = new JObject()
		{
			["NavStates"] = new JObject()
		};
		public object ErrorAt(int index)
		{
			// Indexes at or past ErrorCount give null instead of an exception.
			if (index >= errors.Count)
			{
				return null;
			}
			return errors[index];
		}
		public void ActionAddError(object error)
		{
			errors.Add(error);
			// Raised after the add, so handlers already see the new entry counted in ErrorCount.
			OnError?.Invoke(this, new ErrorEventArgs() { Error = error });
		}
		public void ActionRemoveErrorAt(int index)
		{
			errors.RemoveAt(index);
		}
		public void ActionClearErrors()
		{
			errors.Clear();
		}
		public static string ErrorTitle(object error)
		{
			// The first matching test wins; a CloudBroker title uses its Id.
			if (error is CloudBroker)
			{
				var broker = error as CloudBroker;
				return "Fetch " + broker.Id;
			}
			else if (error is SwaggerV2.Client.ApiException)
			{
				return "ApiException";
			}
			else if (error is System.Exception)
			{
				return "Exception";
			}
			else
			{
				return "Unknown error";
			}
		}
		private static string ExceptionContent(object obj)
		{
			if (obj is System.Exception)
			{
				return Util.ExToString(obj as System.Exception);
			}
			else
			{
				// Non-exception values are shown through their ToString.
				return obj.ToString();
			}
		}
		public static string ErrorContent(object error)
		{
			if (error is CloudBroker)
			{
				// A CloudBroker is unwrapped, so the text comes from its wrapped Error value.
				return ExceptionContent((error as CloudBroker).Error);
			}
			else
			{
				return ExceptionContent(error);
			}
		}
		public static bool ErrorCanRetry(object error)
		{
			// Only CloudBroker entries count as retryable.
			return error is CloudBroker;
		}
		public void TearDown()
		{
		}
		private Dictionary<HomeObjectKey, JObject> appPageStates = new Dictionary<HomeObjectKey, JObject>();
		private Dictionary<HomeObjectKey, JObject> devicePageStates = new Dictionary<HomeObjectKey, JObject>();
		public Uri TermsUri()
		{
			return new Uri(Session.CentralUri + "terms-of-service.html");
		}
		public Uri PrivacyPolicyUri()
		{
			// CentralUri is joined as text, so it needs a trailing slash for the file name to
			// follow it; each policy link is the terms page plus one of the anchors below.
			return new Uri(Session.CentralUri + "terms-of-service.html" + "#" + PrivacyPolicyUriAnchor);
		}
		public Uri ContentGuidelinesUri()
		{
			return new Uri(Session.CentralUri + "terms-of-service.html" + "#" + ContentGuidelinesUriAnchor);
		}
		public Uri CopyrightPolicyUri()
		{
			return new Uri(Session.CentralUri + "terms-of-service.html" + "#" + CopyrightPolicyUriAnchor);
		}
		public const string PrivacyPolicyUriAnchor = "PrivacyPolicy";
		public const string ContentGuidelinesUriAnchor = "ContentGuideline";
		public const string CopyrightPolicyUriAnchor = "CopyrightPolicy";
		public void ActionCentralUri(Uri uri)
		{
			Session.CentralUri = uri;
		}
		public void ActionEmailChange(string email)
		{
			AppContext.LocalStorage.PutString("USER_EMAIL", email);
			Session.UserEmail = email;
		}
		/// <summary>
		/// Storage is written before the in-memory session; AutoLoginAsync reads all of it back.
		/// </summary>
		public void ActionLoginOk(string username, string email, string authToken, long sessionId, string sessionPfx, string sessionCrtChain)
		{
			AppContext.LocalStorage.PutString("ACCESS_TOKEN", authToken);
			AppContext.LocalStorage.PutString("USER_EMAIL", email);
			AppContext.LocalStorage.PutLong("SESSION_ID", sessionId);
			// The PFX string is kept as UTF-8 bytes, so reading it back needs the same decoding.
			AppContext.LocalStorage.PutBytes("SESSION_PFX_BYTES", System.Text.Encoding.UTF8.GetBytes(sessionPfx));
			AppContext.LocalStorage.PutString("SESSION_CRT_CHAIN", sessionCrtChain);
			AppContext.LocalStorage.PutString("USERNAME", username);

			Session.Username = username;
			Session.Id = sessionId;
			Session.UserAccessToken = authToken;
			Session.Pfx = sessionPfx;
			Session.CrtChain = sessionCrtChain;
			Session.LoggedIn = true;
			Session.UserEmail = email;
		}
		public void ActionLoginRotateOk(string sessionPfx, string sessionCrtChain)
		{
			// Writes the same storage keys as ActionLoginOk, so a later reload picks up the
			// rotated certificate.
			AppContext.LocalStorage.PutBytes("SESSION_PFX_BYTES", System.Text.Encoding.UTF8.GetBytes(sessionPfx));
			AppContext.LocalStorage.PutString("SESSION_CRT_CHAIN", sessionCrtChain);

			Session.Pfx = sessionPfx;
			Session.CrtChain = sessionCrtChain;
		}
		// Per user,either as first time login, or registration then login
		public void ActionCompleteAccountOk(string username)
		{
			AppContext.LocalStorage.PutString("USERNAME", username);
			Session.Username = username;
		}
		public void ActionLogoutOk()
		{
			// Only the in-memory session is reset; Id, CrtChain and the values in LocalStorage are
			// left as they were.
			Session.Username = string.Empty;
			Session.UserAccessToken = "";
			Session.Pfx = "";
			Session.LoggedIn = false;
			Session.UserEmail = null;
		}
		public void ActionEdgeHost(string host)
		{
			Session.EdgeHost = host;
		}
		public object ActionGetCommandHistoryItem(string key)
		{
			// History items are stored as serialized strings under "command." plus the key; a
			// missing entry gives null.
			var res = AppContext.LocalStorage.GetString("command." + key);
			if (res != null)
			{
				return Util.DeserializeObject(res);
			}
			return null;
		}
		public void ActionInsertCommandHistoryItem(string key, object item)
		{
			// A null item is not written, so any earlier entry for the key stays.
			if (item != null)
			{
				AppContext.LocalStorage.PutString("command." + key, Util.SerializeObject(item, false));
			}
		}
		public JObject GetAppPageState(string appName, string ownerName)
		{
			var key = new HomeObjectKey(appName, ownerName);
			if (appPageStates.ContainsKey(key))
			{
				return appPageStates[key];
			}
			else
			{
				// An unknown key yields a fresh empty JObject that is not stored; changes to it
				// persist only after SaveAppPageState.
				return new JObject();
			}
		}
		public void SaveAppPageState(string appName, string ownerName, JObject state)
		{
			var key = new HomeObjectKey(appName, ownerName);
			appPageStates[key] = state;
		}
		public JObject GetDevicePageState(string deviceName, string ownerName)
		{
			var key = new HomeObjectKey(deviceName, ownerName);
			if (devicePageStates.ContainsKey(key))
			{
				return devicePageStates[key];
			}
			else
			{
				return new JObject();
			}
		}
		public void SaveDevicePageState(string deviceName, string ownerName, JObject state)
		{
			var key = new HomeObjectKey(deviceName, ownerName);
			devicePageStates[key] = state;
		}
		// Used to store page states, “cross page states”, that are temporal (could be lost when app or device is shut down).
		public JObject GetPageState(string key)
		{
			// Missing keys and non-object values both give null here, which is replaced by an
			// unstored empty JObject.
			var res = PageStates[key] as JObject;
			if (res == null)
			{
				res = new JObject();
			}
			return res;
		}

		public void SavePageState(string key, JObject state)
		{
			PageStates[key] = state;
		}
		public void ClearPageState(string key)
		{
			PageStates.Remove(key);
		}
		// Nav states are for dynamic list in upper level navigation
		// Only one state for an item since it's for the immidate destination going back
		public JObject GetPageNavState(string key)
		{
			// The JObject indexer gives null for a missing key, so an unknown key returns an
			// empty, unstored JObject.
			var res = PageStates["NavStates"][key] as JObject;
			if (res == null)
			{
				res = new JObject();
			}
			return res;
		}

		public void SavePageNavState(string key, JObject state)
		{
			// Saving again under the same key overwrites, keeping one state per item.
			PageStates["NavStates"][key] = state;
		}
		public void ClearPageNavState(string key)
		{
			(PageStates["NavStates"] as JObject).Remove(key);
		}
		/// <summary>
		/// RemoveAll empties the "NavStates" object but keeps it in PageStates.
		/// </summary>
		public void ClearAllNavStates()
		{
			(PageStates["NavStates"] as JObject).RemoveAll();
		}
	}
}
