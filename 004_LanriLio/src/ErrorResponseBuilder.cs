/*
 * Turns an error into JSON {name, message}, null if absent; only ScriptFailure keeps its name, and
 * only it or Safe errors keep their message.
 */
using LanriLio;
using Newtonsoft.Json.Linq;

internal static class ErrorResponseBuilder
{
	public static JToken ErrorToJson(LanriLioError e)
	{
		if (e == null)
			return Newtonsoft.Json.Linq.JValue.CreateNull();
		string name = e is ScriptFailure ? e.Name : "Error";
		string msg = e is ScriptFailure || e.Safe ? e.Message : "Internal error";
		return new JObject
		{
			["name"] = name,
			["message"] = msg
		};
	}
}
