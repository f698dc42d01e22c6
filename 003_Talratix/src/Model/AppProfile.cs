/*
 * Holds the user's app profile as three sections, each built by its own class from a sub-object of
 * the profile JSON and exposed through properties that raise change notifications. A missing
 * sub-object gives empty contents and a version of 1. Merge swaps in another profile's sections.
 * ToJson writes back only the message states and preferences. The three query methods check names
 * against the auto-added lists in the read-only section.
 */
using Talratix.ViewModel;

using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.Reflection;

using Newtonsoft.Json;
using System.Linq;

namespace Talratix.Model
{
	internal class AppProfile : BaseObservable
	{
		private const string NewUserMessagesKey = "newUserMessages";
		private const string PreferencesKey = "preferences";
		private const string ReadOnlyKey = "readOnly";

		private NewUserMessageStates newUserMessages;
		public NewUserMessageStates NewUserMessages {
			get
			{
				return newUserMessages;
			}
			private set
			{
				newUserMessages = value;
				OnPropertyChanged(nameof(NewUserMessages));
			}
		}

		private Preferences preferences;
		public Preferences Preferences {
			get
			{
				return preferences;
			}
			private set
			{
				preferences = value;
				OnPropertyChanged(nameof(Preferences));
			}
		}

		private ReadOnly readOnly;
		public ReadOnly ReadOnly {
			get
			{
				return readOnly;
			}
			private set
			{
				readOnly = value;
				OnPropertyChanged(nameof(ReadOnly));
			}
		}

		/// <summary>
		/// json itself must not be null, since its indexer is used directly. A missing key yields
		/// null, which each section handles, but a key holding a non-object value fails the JObject
		/// cast.
		/// </summary>
		public AppProfile(JObject json)
		{
			NewUserMessages = new NewUserMessageStates((JObject) json[NewUserMessagesKey]);
			Preferences = new Preferences((JObject) json[PreferencesKey]);
			ReadOnly = new ReadOnly((JObject)json[ReadOnlyKey]);
		}

		/// <summary>
		/// JObject.FromObject follows the JsonProperty attributes, so the private MessageStates
		/// dictionary is included. The readOnly section is read on input but not written here.
		/// </summary>
		public JObject ToJson()
		{

			return new JObject
			{
				{ NewUserMessagesKey, JObject.FromObject(NewUserMessages) },
				{ PreferencesKey, JObject.FromObject(Preferences) }
			};
		}

		/// <summary>
		/// Takes the other profile's section objects by reference instead of copying their
		/// contents, so both profiles then share them. Each assignment raises its own change
		/// notification.
		/// </summary>
		public void Merge(AppProfile p)
		{
			NewUserMessages = p.NewUserMessages;
			Preferences = p.Preferences;
			ReadOnly = p.ReadOnly;
		}

		public bool HasNonDefaultApps(IList<BaseViewModel> appsList)
		{
			if (ReadOnly?.AutoAddedToHome != null)
			{
				// Entries are cast with as, so one that is not a dashboard app view model yields a
				// null name and counts as non-default unless the auto-added lists contain null. An
				// empty list gives false.
				return appsList.Select(baseViewModel => baseViewModel as DashboardAppViewModel)
							.Any(homeApp => !ReadOnly.AutoAddedToHome.Contains(homeApp?.App?.Name));
			}
			return false;
		}

		public bool HasNonDefaultDevices(IList<BaseViewModel> devicesList)
		{
			if (ReadOnly?.AutoAddedToHome != null)
			{
				return devicesList.Select(baseViewModel => baseViewModel as DashboardDeviceViewModel)
					.Any(homeDevice => !ReadOnly.AutoAddedToHome.Contains(homeDevice?.Device?.Name));
			}
			return false;
		}

		public bool IsDefaultAppOrDevice(string name)
		{
			return ReadOnly?.AutoAddedToHome != null && ReadOnly.AutoAddedToHome.Contains(name);
		}
	}

	[Obfuscation(Feature = "renaming", Exclude = true)]
	internal class ReadOnly
	{
		public int Version { get; }

		readonly int CURRENT_VERSION = 1;

		[JsonProperty(PropertyName = "autoAddedDApps", NullValueHandling = NullValueHandling.Ignore)]
		public AutoAddedToHomeContainer AutoAddedToHome { get; set; }

		/// <summary>
		/// Null input or a missing version key leaves Version at 1; otherwise the stored number is
		/// used, e.g. version 3 gives 3. AutoAddedToHome stays null without an autoAddedToHome key,
		/// which the query methods treat as having no defaults.
		/// </summary>
		public ReadOnly(JObject json)
		{
			if(json == null)
			{
				Version = CURRENT_VERSION;
				return;
			}

			JToken autoAddedToHomeToken = json["autoAddedToHome"];
			if (autoAddedToHomeToken != null)
			{
				AutoAddedToHome = new AutoAddedToHomeContainer(autoAddedToHomeToken);
			}

			JToken versionToken = json["version"];
			if (versionToken == null)
			{
				Version = CURRENT_VERSION;
				return;
			}

			Version = versionToken.ToObject<int>();
		}

		internal class AutoAddedToHomeContainer
		{
			public PlatformAutoAddedContainer PC_Win10 { get; set; }
			public PlatformAutoAddedContainer Android { get; set; }

			public AutoAddedToHomeContainer(JToken json)
			{
				PC_Win10 = new PlatformAutoAddedContainer(json["PC/Win10"]);
				Android = new PlatformAutoAddedContainer(json["Android"]);
			}

			/// <summary>
			/// The constructor always creates both platform containers, so no null check is needed.
			/// A name matches if it is in either platform's apps or devices.
			/// </summary>
			public bool Contains(string name)
			{
				return PC_Win10.Contains(name) || Android.Contains(name);
			}
			
			internal class PlatformAutoAddedContainer
			{
				public List<string> Apps;
				public List<string> Devices;

				public PlatformAutoAddedContainer(JToken json)
				{
					if (json == null)
					{
						Apps = new List<string>();
						Devices = new List<string>();
						return;
					}

					Apps = json["apps"]?.ToObject<List<string>>() ?? new List<string>();
					Devices = json["devices"]?.ToObject<List<string>>() ?? new List<string>();
				}
				public bool Contains(string name)
				{
					return Apps.Contains(name) || Devices.Contains(name);
				}
			}
		}
	}

	[Obfuscation(Feature = "renaming", Exclude = true)]
	internal class Preferences
	{
		[JsonProperty(PropertyName = "version")]
		public int Version { get; }

		readonly int CURRENT_VERSION = 1;

		[JsonProperty(PropertyName = "activityLastSeen", NullValueHandling = NullValueHandling.Ignore)]
		public ActivityTimestamp ActivityLastSeenTimestamp { get; set; }

		public Preferences(JObject prefs)
		{
			if(prefs == null)
			{
				Version = CURRENT_VERSION;
				return;
			}

			JToken versionToken = prefs["version"];
			if (versionToken == null)
			{
				Version = CURRENT_VERSION;
			}
			else
			{
				Version = versionToken.ToObject<int>();
			}

			ActivityLastSeenTimestamp = prefs["activityLastSeen"]?.ToObject<ActivityTimestamp>();
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		internal class ActivityTimestamp
		{
			
			[JsonProperty(PropertyName = "timestamp")]
			public long Timestamp { get; set; }
			[JsonProperty(PropertyName = "order")]
			public long Order { get; set; }
		}
	}

	[Obfuscation(Feature = "renaming", Exclude = true)]
	internal class NewUserMessageStates
	{
		[JsonProperty(PropertyName = "version")]
		public int Version { get; }

		readonly int CURRENT_VERSION = 1;

		[JsonProperty(PropertyName = "MessageStates")]
		Dictionary<string, MessageState> MessageStates { get; set; }

		public NewUserMessageStates(JObject obj)
		{
			JToken versionToken = obj?["version"];
			// Also covers a null object: obj?[...] yields null, so Version falls back to 1 and
			// MessageStates to an empty dictionary.
			Version = versionToken?.ToObject<int>() ?? CURRENT_VERSION;

			MessageStates = obj?["MessageStates"]?.ToObject<Dictionary<string, MessageState>>() ?? new Dictionary<string, MessageState>();
		}

		public bool HasBeenSeen(NewUserMessage.Key key)
		{
			return MessageStates.ContainsKey(key.ToString());
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so a key already seen is left alone. Keys are
		/// stored in their ToString form, the same form HasBeenSeen looks up.
		/// </summary>
		public void MarkSeen(NewUserMessage.Key key)
		{
			if (MessageStates.ContainsKey(key.ToString()))
			{
				return;
			}

			MessageStates.Add(key.ToString(), new MessageState());
		}

		public void ClearStates()
		{
			MessageStates = new Dictionary<string, MessageState>();
		}

		internal class MessageState
		{
			internal const string SEEN = "seen";

			[JsonProperty(PropertyName = "status")]
			public string Status { get; set; }

			/// <summary>
			/// Used when deserializing, so a stored entry keeps its status. New entries from
			/// MarkSeen get seen.
			/// </summary>
			[JsonConstructor]
			public MessageState(string status = SEEN)
			{
				Status = status;
			}
		}
	}
}
