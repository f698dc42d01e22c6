/*
 * Builds a sorted JSON request from a device advertisement with three sections: a header holding
 * the request name, device name, manufacturer and optional address; an empty object; and an object
 * with the hardware id. AreEqual builds both requests with the same empty name and compares them,
 * so the request name never causes a difference.
 */
using System;
using Newtonsoft.Json.Linq;

internal static class RequestBuilder
{
	public static SortedJsonObject BuildRequest(string requestName, DeviceAdvertisement advertisement)
	{
		SortedJsonObject request = new SortedJsonObject();
		JObject header = (JObject)(request[ResourceStrings.Lookup(7080)] = new JObject
		{
			[ResourceStrings.Lookup(11852)] = (JToken)requestName,
			[ResourceStrings.Lookup(11899)] = (JToken)advertisement.DeviceName,
			[ResourceStrings.Lookup(11876)] = (JToken)advertisement.ManufacturerName
		});
		request[ResourceStrings.Lookup(7127)] = new JObject();
		request[ResourceStrings.Lookup(7104)] = new JObject
		{
			[ResourceStrings.Lookup(11886)] = (JToken)advertisement.HardwareId
		};
		if (advertisement.Address != null)
		{
			// Added only when an address is present, so an advertisement without one gives a
			// header with three keys.
			header[ResourceStrings.Lookup(12179)] = (JToken)advertisement.Address.ToString();
		}
		return request;
	}

	public static string Describe(DeviceAdvertisement advertisement)
	{
		// Fields are joined without separators, so the name "ab" with manufacturer "c" reads the
		// same as "a" with "bc".
		return advertisement.DeviceName + advertisement.ManufacturerName + advertisement.HardwareId;
	}

	public static bool AreEqual(DeviceAdvertisement first, DeviceAdvertisement second)
	{
		return BuildRequest(string.Empty, first).Equals(BuildRequest(string.Empty, second));
	}
}
