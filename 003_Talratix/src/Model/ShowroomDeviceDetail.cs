using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
	/// <summary>
	/// Create a showroom device detail object that is used when showing details about a showroom device to a user.
	/// </summary>
	internal class ShowroomDeviceDetail : ShowroomItemDetail
	{
		private const string KeyFeaturesKey = "keyFeatures";

		private const string ProductURIsKey = "productURIs";

		private const string DeviceCountKey = "deviceCount";

		private const string ProtocolIdKey = "protocolId";

		private const string AutoDiscoverableKey = "autoDiscoverable";

		private const string ManufacturerKey = "manufacturer";

		private const string ModelKey = "model";

		private const string ModelNumberKey = "modelNumber";

		private const string ReleaseStatusKey = "releaseStatus";

		private const string AvailableReleaseStatusesKey = "availableReleaseStatuses";

		private const string ContributorsKey = "contributors";

		private const string ConnectionInstructionsKey = "connectionInstructions";

		private const string DisconnectionInstructionsKey = "disconnectionInstructions";

		private const string RelatedAppsKey = "relatedApps";

		private const string SoftPanelKey = "softPanel";

		private const string AttrsKey = "attrs";

		private const string PVarsKey = "pVars";

		private const string DriverAppIdKey = "driverAppId";

		private const string HostnamesKey = "hostnames";

		private const string AttachmentsKey = "attachments";

		private const string ApiVersionKey = "apiVersion";

		private const string YesVotesKey = "yesVotes";

		private const string NoVotesKey = "noVotes";

		/// <summary>
		/// Important phrases or buzzwords about this device.
		/// </summary>
		public string KeyFeatures { get; }

		/// <summary>
		/// How many of this device there are.
		/// </summary>
		public long DeviceCount { get; }

		/// <summary>
		/// Specify the protocol to be used to talk to this device.
		/// </summary>
		public string ProtocolId { get; }

		/// <summary>
		/// Is this device automatically discoverable?
		/// </summary>
		public bool AutoDiscoverable { get; }

		/// <summary>
		/// Device maker in question.
		/// </summary>
		public string Manufacturer { get; }

		/// <summary>
		/// Model of this device.
		/// </summary>
		public string Model { get; }

		/// <summary>
		/// Model number of this device.
		/// </summary>
		public string ModelNumber { get; }

		/// <summary>
		/// URLs related to this device, such as its product page.
		/// </summary>
		public List<string> ProductURIs { get; } = new List<string>();

		/// <summary>
		///  Release status of this device.
		/// </summary>
		public string ReleaseStatus { get; }

		/// <summary>
		/// List of the possible release statuses.
		/// </summary>
		public List<string> AvailableReleaseStatuses { get; } = new List<string>();

		/// <summary>
		/// A list of user public profiles for the contributors.
		/// </summary>
		public List<UserPublicInfo> Contributors { get; } = new List<UserPublicInfo>();

		/// <summary>
		/// Instructions about how to setup and connect this device.
		/// </summary>
		public string ConnectionInstructions { get; }

		/// <summary>
		/// Instructions about how to disconnect and reset this device.
		/// </summary>
		public string DisconnectionInstructions { get; }

		/// <summary>
		/// List of related apps to recommended with this device.
		/// </summary>
		public ShowroomList RelatedApps { get; }

		/// <summary>
		/// A description of the UI for this device, if applicable.
		/// </summary>
		public SoftPanelDef SoftPanel { get; }

		/// <summary>
		/// JSON of the soft panel.
		/// </summary>
		public string SoftPanelJson { get; }

		/// <summary>
		/// ID of the driver app for this device type.
		/// </summary>
		public string DriverAppId { get; }

		/// <summary>
		/// Connection attributes for the device type.
		/// </summary>
		public SoftDeviceAttrs Attrs { get; private set; }

		/// <summary>
		/// Revelant files for this device.
		/// </summary>
		public List<Attachment> Attachments { get; } = new List<Attachment>();

		/// <summary>
		/// Hostnames to associate with device.
		/// </summary>
		public List<string> Hostnames { get; } = new List<string>();

		public long YesVotes { get; }

		public long NoVotes { get; }

		/// <summary>
		/// True if this device needs configuration. Determined by whether the softpanel contains a properly
		/// named PVar.
		/// </summary>
		public bool HasConfig { get; private set; }

		/// <summary>
		/// The name of the service that is used as a config property for this device.
		/// </summary>
		public string ConfigServiceName { get; private set; }

		/// <summary>
		/// PVar JSON associated with the config service.
		/// </summary>
		public JObject ConfigPVars { get; private set; }

		/// <summary>
		/// The stack version required by this device.
		/// </summary>
		public int ApiVersion { get; }

		public ShowroomDeviceDetail(JObject config) : base(config)
		{
			// Fields are read in a fixed order because later steps depend on earlier ones: Attrs
			// needs ProtocolId, and the soft panel needs ConfigServiceName.
			KeyFeatures = config.StringOrEmpty(KeyFeaturesKey);

			// A missing key leaves the list empty; a present key that is not an array makes the
			// cast throw.
			if (config[ProductURIsKey] != null)
			{
				foreach (JToken productURI in (JArray) config[ProductURIsKey])
				{
					ProductURIs.Add(productURI.ToString());
				}
			}

			DeviceCount = config.LongOrZero(DeviceCountKey);

			ProtocolId = config.StringOrEmpty(ProtocolIdKey);
			AutoDiscoverable = config.BoolOrDefault(AutoDiscoverableKey);
			Manufacturer = config.StringOrEmpty(ManufacturerKey);
			Model = config.StringOrEmpty(ModelKey);
			ModelNumber = config.StringOrEmpty(ModelNumberKey);
			ReleaseStatus = config.StringOrEmpty(ReleaseStatusKey);
			if (config[AvailableReleaseStatusesKey] != null)
			{
				foreach (JToken
					releaseStatus in (JArray) config[AvailableReleaseStatusesKey])
				{
					AvailableReleaseStatuses.Add(releaseStatus.ToString());
				}
			}

			if (config[ContributorsKey] != null)
			{
				foreach (JToken contributor in (JArray) config[ContributorsKey])
				{
					// Each contributor entry must be a JSON object, or the cast throws.
					Contributors.Add(new UserPublicInfo((JObject) contributor));
				}
			}

			ConnectionInstructions = config.StringOrEmpty(ConnectionInstructionsKey);
			DisconnectionInstructions = config.StringOrEmpty(DisconnectionInstructionsKey);

			// RelatedApps is always built, so the JSON must carry a "relatedApps" object; a
			// missing key passes null to ShowroomList.
			RelatedApps = new ShowroomList((JObject) config.GetValue(RelatedAppsKey));

			DriverAppId = config.StringOrEmpty(DriverAppIdKey);

			if (config[AttachmentsKey] != null)
			{
				// Iterating as JObject means every attachment entry must be an object, or the loop
				// throws.
				foreach (JObject a in
					(JArray) config[AttachmentsKey])
				{
					Attachments.Add(new Attachment(a));
				}
			}

			if (config[HostnamesKey] != null)
			{
				foreach (JToken h in
					(JArray) config[HostnamesKey])
				{
					Hostnames.Add(h.ToString());
				}
			}

			// Without an "attrs" object the attributes come from the protocol alone, which is why
			// ProtocolId is read first.
			if (config[AttrsKey] != null)
			{
				Attrs = new SoftDeviceAttrs(ProtocolId, (JObject) config[AttrsKey]);
			}
			else
			{
				Attrs = new SoftDeviceAttrs(ProtocolId);
			}

			// Config is only looked up when the attributes name a config service and a soft panel
			// exists; otherwise HasConfig stays false and ConfigServiceName stays null.
			if (Attrs.IsConfigService && config[SoftPanelKey] != null)
			{
				JObject softPanel = (JObject) config[SoftPanelKey];
				// Both the service entry and its pVars must be present, so a service without pVars
				// is treated as having no config.
				if (softPanel[Attrs.ConfigService] != null && softPanel[Attrs.ConfigService][PVarsKey] != null)
				{
					ConfigServiceName = Attrs.ConfigService;
					ConfigPVars = (JObject) softPanel[ConfigServiceName][PVarsKey];
					// A config service whose pVars are all empty or hidden still sets
					// ConfigServiceName and ConfigPVars, but leaves HasConfig false.
					HasConfig = !Util.ServiceIsEmptyOrHidden(ConfigPVars);
				}
			}

			// If the "softPanel" key is absent, GetValue returns null and SoftPanelJson stays
			// null.
			SoftPanelJson = config.GetValue(SoftPanelKey)?.ToString();
			// ConfigServiceName is passed in so the panel definition knows which service is the
			// config one; it is null when no config was found.
			SoftPanel = new SoftPanelDef(config.GetValue(SoftPanelKey) as JObject, ConfigServiceName);

			ApiVersion = config.IntOrZero(ApiVersionKey);

			YesVotes = config.LongOrZero(YesVotesKey);
			NoVotes = config.LongOrZero(NoVotesKey);
		}
		/// <summary>
		/// Returns an empty string rather than a link when the device has no driver app, so callers
		/// can test for empty.
		/// </summary>
		public string GetAndroidPlayStoreLink()
		{
			if (String.IsNullOrEmpty(DriverAppId))
			{
				return string.Empty;
			}

			// For example, a DriverAppId of "x.y" yields the store page link ending in "id=x.y".
			return string.Format("https://play.google.com/store/apps/details?id={0}", DriverAppId);
		}
	}
}
