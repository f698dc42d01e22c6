using System;
using System.Collections.Generic;
using System.Net;
using Zeroconf;

/* Class that represents a local device that is discovered through DNS-SD.
 * This class is expected to encapsulate all of the attributes that are advertised
 * through DNS-SD, as specified in the DalvaDex Spec.
 */
class DeviceAdvertisement
{
	public const string ServiceType = "_dalvadex._tcp";

	// parameter names as they appear in the TXT records retrieved through DNS-SD.
	const string ManufacturerKey = "mfr";
	const string ModelKey = "md";
	const string HardwareIdKey = "hwid";
	const string TypeKey = "t";
	const string VersionKey = "v";
	const string PortKey = "p";
	const string PathKey = "c";

	public string DeviceId { get; private set; }

	public string HostName { get; private set; }

	public string DeviceName { get; private set; }

	public string ManufacturerName { get; private set; }

	public string HardwareId { get; private set; }

	/// <summary>
	/// The protocol variant advertised by this device, or null if not advertised.
	/// </summary>
	public ProtocolVariant Variant { get; private set; }

	/// <summary>
	/// The spec version implemented by this device.
	/// </summary>
	public Version SpecVersion { get; private set; }

	/// <summary>
	/// The endpoint where this device can be contacted.
	/// </summary>
	public IPEndPoint Address { get; private set; }

	/// <summary>
	/// The advertised port. Null if not set.
	/// </summary>
	public string ModelName { get; private set; }

	/// <summary>
	/// The advertised path. Null if not set.
	/// </summary>
	public string PairingState { get; private set; }

	/// <summary>
	/// The error this advertisement carries. None carries one: Endpoint throws on an invalid
	/// record instead, so this stays null.
	/// </summary>
	public LanriLio.LanriLioError Error { get; }

	/// <summary>
	/// The constructor is private so that every instance goes through the validation in Endpoint.
	/// </summary>
	private DeviceAdvertisement()
	{
	}

	/// <summary>
	/// Creates a new instance from the received mDNS response
	/// </summary>
	public static DeviceAdvertisement Endpoint(ServiceRecord response)
	{
		// is this the expected service type?
		if (response.ServiceType != ResourceStrings.Get(12220))
		{
			throw new ArgumentException(ResourceStrings.Get(12078) + response.ServiceType + ResourceStrings.Get(12124));
		}

		// extract the list of required fields
		string[] requiredFields = RequiredFields;

		// make sure required fields are present
		foreach (string field in requiredFields)
		{
			if (!response.Txt.HasKey(field))
			{
				throw new ArgumentException(ResourceStrings.Get(12098) + field + ResourceStrings.Get(12124));
			}

			// A value that is not a string, or is an empty string, is treated the same as an empty
			// value.
			string value = response.Txt.GetValue(field) as string;
			if (value == null || value.Length == 0)
			{
				throw new ArgumentException(ResourceStrings.Get(12156) + value + ResourceStrings.Get(12140) + field + ResourceStrings.Get(12124));
			}
		}

		// validate protocol variant
		ProtocolVariant variant = null;
		// The variant key is optional. When it is absent, variant stays null. When it is present
		// but not a known variant, the advertisement is rejected.
		if (response.Txt.HasKey(ResourceStrings.Get(8340)))
		{
			string typeAsString = response.Txt.GetValue(ResourceStrings.Get(8340)) as string;
			variant = ProtocolVariant.TryFind(typeAsString);
			if (variant == null)
			{
				throw new ArgumentException(ResourceStrings.Get(12156) + typeAsString + ResourceStrings.Get(8346));
			}
		}

		// The version key is in RequiredFields, so the loop above has already ensured that it is
		// present and non-empty. Only its format is checked here.
		string versionAsString = response.Txt.GetValue(ResourceStrings.Get(8320)) as string;
		Version version;
		if (versionAsString == null || !Version.TryParse(versionAsString, out version))
		{
			throw new ArgumentException(ResourceStrings.Get(12156) + versionAsString + ResourceStrings.Get(8326));
		}

		string portAsString = null;
		if (response.Txt.HasKey(ResourceStrings.Get(8332)))
		{
			portAsString = response.Txt.GetValue(ResourceStrings.Get(8332)) as string;

			int port;
			// The parsed number is not kept. The port is stored as the original string once it is
			// known to parse as an int.
			if (portAsString == null || portAsString.Length == 0 || !int.TryParse(portAsString, out port))
			{
				throw new ArgumentException(ResourceStrings.Get(12156) + portAsString + ResourceStrings.Get(8370));
			}
		}

		string pathAsString = null;
		if (response.Txt.HasKey(ResourceStrings.Get(8376)))
		{
			pathAsString = response.Txt.GetValue(ResourceStrings.Get(8376)) as string;

			if (pathAsString == null || pathAsString.Length == 0)
			{
				throw new ArgumentException(ResourceStrings.Get(12156) + pathAsString + ResourceStrings.Get(8382));
			}
		}

		// For the Alternate variant, advertising a port without a path is an error. A path alone,
		// or neither key, is accepted.
		if (variant == ProtocolVariant.Alternate)
		{
			if (portAsString != null)
			{
				if (pathAsString == null)
				{
					throw new ArgumentException(ResourceStrings.Get(8356));
				}
			}
		}

		// The instance is created only after every check has passed, so a partly filled
		// advertisement is never returned.
		DeviceAdvertisement device = new DeviceAdvertisement();
		device.DeviceId = response.Host;
		device.HostName = response.ServiceName;
		device.DeviceName = response.Txt.GetValue(ResourceStrings.Get(8392)) as string;
		device.ManufacturerName = response.Txt.GetValue(ResourceStrings.Get(8396)) as string;
		device.SpecVersion = version;
		device.Variant = variant;
		device.HardwareId = response.Txt.GetValue(ResourceStrings.Get(11886)) as string;
		device.Address = response.Endpoint;
		device.ModelName = portAsString;
		device.PairingState = pathAsString;
		return device;
	}

	public override string ToString()
	{
		return string.Format(ResourceStrings.Get(8435), DeviceId, HostName, DeviceName, ManufacturerName, HardwareId, Variant, SpecVersion, Address, ModelName, PairingState);
	}

	/// <summary>
	/// Fields are checked in this order, and the first one that is missing or empty is the one
	/// reported.
	/// </summary>
	private static string[] RequiredFields = new string[]
	{
		ResourceStrings.Get(8392),
		ResourceStrings.Get(8396),
		ResourceStrings.Get(11886),
		ResourceStrings.Get(8320)
	};
}

/*
 * An enum-like type that represents the advertised protocol variant.
 */
internal class ProtocolVariant
{
	private readonly string name;
	/// <summary>
	/// Every instance registers itself in AllVariants, so Standard and Alternate are the only
	/// values Find can ever return.
	/// </summary>
	private ProtocolVariant(string str)
	{
		name = str;
		AllVariants.Add(this);
	}

	public string Value
	{
		get
		{
			return name;
		}
	}

	public bool HasKnownPrefix
	{
		get
		{
			return Value.StartsWith(ResourceStrings.Get(8219));
		}
	}

	public static ProtocolVariant Find(string value)
	{
		if (value == null)
		{
			throw new ArgumentNullException(ResourceStrings.Get(6261));
		}

		foreach (ProtocolVariant variant in AllVariants)
		{
			// The match is an exact, case-sensitive string comparison, so a value differing only
			// in case is not found.
			if (variant.Value == value)
			{
				return variant;
			}
		}

		throw new FormatException(ResourceStrings.Get(8217));
	}

	/// <summary>
	/// Any exception from Find, including the one for a null value, becomes a null result. Callers
	/// treat null as "no such variant".
	/// </summary>
	public static ProtocolVariant TryFind(string value)
	{
		try
		{
			return Find(value);
		}
		catch
		{
		}

		return null;
	}

	public override string ToString()
	{
		return Value;
	}

	/// <summary>
	/// AllVariants must be declared above Standard and Alternate. Static fields initialize in
	/// textual order, and each constructor adds itself to this list, so moving the list below them
	/// would leave it null while they are being built.
	/// </summary>
	private static readonly List<ProtocolVariant> AllVariants = new List<ProtocolVariant>();
	public static readonly ProtocolVariant Standard = new ProtocolVariant(ResourceStrings.Get(8253));
	public static readonly ProtocolVariant Alternate = new ProtocolVariant(ResourceStrings.Get(8224));
}
