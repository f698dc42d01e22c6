/*
 * Defines the JSON messages exchanged with adapters: commands that each name a paired response
 * type, device-scoped commands that take their adapter name from the destination address, and
 * outgoing events. A command received from the wire is rebuilt by the constructor that takes a
 * Message, which reads fields from its Data object. Outgoing messages override ToJson: each calls
 * the base ToJson first, then adds its own keys to the object stored under FIELD_DATA. Several
 * payloads carry lists as arrays of small arrays ("varPs", "params", "pvarMeta"); the constructors
 * unpack these into lists and ToJson packs them back.
 */
using System;
using System.Collections.Generic;
using LanriLio;
using LanriLio.Adapters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Pairs a handler that receives an array of JSON tokens with one token; both are set once in the
/// constructor and only read afterwards.
/// </summary>
internal class CallbackToken
{
	public Action<JToken[]> Handler
	{
		get
		{
			return this._handler;
		}
	}

	public JToken Token
	{
		get
		{
			return this._token;
		}
	}

	public CallbackToken(Action<JToken[]> action, JToken token)
	{
		this._handler = action;
		this._token = token;
	}

	private readonly Action<JToken[]> _handler;

	private readonly JToken _token;
}

/// <summary>
/// Base for adapter-level commands, either built from source, destination and message name for
/// sending, or built from a received Message.
/// </summary>
internal abstract class CommandBase2 : Request2
{
	public CommandBase2(string src, string dst, string name) : base(src, dst, name)
	{
	}

	public CommandBase2(Message other) : base(other)
	{
	}
}

internal abstract class ResponseBase : Response2
{
	public ResponseBase(string src, string dst, string name) : base(src, dst, name)
	{
	}

	public ResponseBase(CommandBase2 request) : base(request)
	{
	}
}

/// <summary>
/// Base for commands aimed at one adapter's device; AdapterName is worked out from the destination
/// address by both constructors.
/// </summary>
internal abstract class DeviceCommandBase2 : Request2
{
	public string AdapterName;

	public DeviceCommandBase2(string src, string dst, string name) : base(src, dst, name)
	{
		// Takes the second dot-separated segment of dst, so "a.cam1.b" gives "cam1". A dst with no
		// dot splits into one element, and indexing [1] then throws IndexOutOfRangeException.
		this.AdapterName = dst.Split(new char[]
		{
			'.'
		})[1];
	}

	public DeviceCommandBase2(Message other) : base(other)
	{
		// Applies the same second-segment rule to the received message's Dst.
		this.AdapterName = other.Dst.Split(new char[]
		{
			'.'
		})[1];
	}
}

internal abstract class DeviceResponseBase : Response2
{
	public DeviceResponseBase(string src, string dst, string name) : base(src, dst, name)
	{
	}

	public DeviceResponseBase(DeviceCommandBase2 request) : base(request)
	{
	}
}

/// <summary>
/// Events derive from Outgoing rather than Request2, and none of the events here declares a
/// ResponseType.
/// </summary>
internal abstract class EventBase : Outgoing
{
	public EventBase(string src, string dst, string name) : base(src, dst, name, null)
	{
	}
}

internal sealed class RunAdapterCommand : CommandBase2
{
	/// <summary>
	/// Names RunAdapterResponse as the type paired with this command; RunAdapterResponse's
	/// constructor accepts this command as its request.
	/// </summary>
	protected override Type ResponseType
	{
		get
		{
			return typeof(RunAdapterResponse);
		}
	}

	public RunAdapterCommand(string src, string dst) : base(src, dst, "runAdapterCommand")
	{
	}

	public RunAdapterCommand(Message other) : base(other)
	{
		// String and JObject casts turn a missing key into null. The int cast of "port" throws
		// when "socket" is present but has no "port", and the long cast of "ts" throws when "ts"
		// is absent.
		JObject data = other.Data;
		this.AdapterId = (string)data["name"];
		JToken jtoken = data["info"];
		// The flag is true only when "info" exists and is a JSON object; any other token type
		// leaves Device null.
		bool flag;
		if (jtoken == null)
		{
			flag = false;
		}
		else
		{
			JTokenType? type = (jtoken != null) ? new JTokenType?(jtoken.Type) : null;
			flag = (type.GetValueOrDefault() == JTokenType.Object & type != null);
		}
		if (flag)
		{
			// A fresh serializer with AxJsonConverter reads "info" into a SortedJsonObject;
			// ReportDiscoveredDeviceEvent uses the same converter setup when writing a device.
			JsonSerializer jsonSerializer = new JsonSerializer();
			jsonSerializer.Converters.Add(new AxJsonConverter());
			this.Device = data["info"].ToObject<SortedJsonObject>(jsonSerializer);
		}
		// "socket" is optional, but when present it must be an object, because casting any other
		// token type to JObject throws InvalidCastException.
		JObject jobject = (JObject)data["socket"];
		if (jobject != null)
		{
			this.Index = (int)jobject["port"];
			this.Label = (string)jobject["pid"];
		}
		this.Address = (string)data["rtsp"];
		this.Properties = (JObject)data["ivp"];
		this.Region = (string)data["ocp"];
		this.Source = (string)data["opk"];
		this.Parameters = (JObject)data["dpk"];
		this.Extras = (JObject)data["ypk"];
		this.Entries = new List<RunAdapterCommand.KeyedValue>();
		// "pvarMeta" maps each key to an array of two-string arrays, and these are flattened into
		// Entries with the key stored in K. For example, {"a":[["x","y"],["z","w"]]} gives
		// ("x","y","a") and ("z","w","a") in that order.
		JObject jobject2 = (JObject)data["pvarMeta"];
		if (jobject2 != null)
		{
			foreach (KeyValuePair<string, JToken> keyValuePair in jobject2)
			{
				string key = keyValuePair.Key;
				foreach (JToken jtoken2 in keyValuePair.Value)
				{
					// Each inner item must be an array holding at least two elements.
					JArray jarray = (JArray)jtoken2;
					this.Entries.Add(new RunAdapterCommand.KeyedValue((string)jarray[0], (string)jarray[1], key));
				}
			}
		}
		this.Reason = (string)data["ui"];
		this.Timestamp = (long)data["ts"];
	}

	/// <summary>
	/// Writes the same keys the Message constructor reads. "socket" is always written, so a command
	/// parsed without one is sent back out with port 0 and pid null.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject jobject = (JObject)json[FIELD_DATA];
		jobject["name"] = this.AdapterId;
		jobject["info"] = this.Device;
		jobject["socket"] = new JObject
		{
			["port"] = this.Index,
			["pid"] = this.Label
		};
		jobject["rtsp"] = this.Address;
		jobject["ivp"] = this.Properties;
		jobject["ocp"] = this.Region;
		jobject["opk"] = this.Source;
		jobject["dpk"] = this.Parameters;
		jobject["ypk"] = this.Extras;
		// Regroups Entries by K, the reverse of the flattening in the constructor. Entries
		// ("x","y","a"), ("z","w","b"), ("p","q","a") become
		// {"a":[["x","y"],["p","q"]],"b":[["z","w"]]}. Groups appear in order of their first
		// entry, and each group keeps entry order.
		JObject jobject2 = new JObject();
		if (this.Entries != null)
		{
			foreach (RunAdapterCommand.KeyedValue keyedValue in this.Entries)
			{
				// The first entry carrying a new K creates that key's array; later entries append
				// to it.
				if (jobject2[keyedValue.K] == null)
				{
					jobject2[keyedValue.K] = new JArray();
				}
				((JArray)jobject2[keyedValue.K]).Add(new JArray(new object[]
				{
					keyedValue.Nm,
					keyedValue.Ex
				}));
			}
		}
		// Written even when Entries is null or empty, in which case it is an empty object.
		jobject["pvarMeta"] = jobject2;
		jobject["ui"] = this.Reason;
		jobject["ts"] = this.Timestamp;
		return json;
	}

	public const string CommandName = "runAdapterCommand";

	public string AdapterId;

	public SortedJsonObject Device;

	public int Index;

	public string Label;

	public JObject Properties;

	public string Region;

	public string Source;

	public JObject Parameters;

	public JObject Extras;

	public List<RunAdapterCommand.KeyedValue> Entries;

	public string Address;

	public string Reason;

	public long Timestamp;

	/// <summary>
	/// One "pvarMeta" item: Nm and Ex are the first and second strings of the inner array, and K is
	/// the key of the group it was listed under.
	/// </summary>
	internal sealed class KeyedValue
	{
		public KeyedValue(string nm, string ex, string k)
		{
			this.Nm = nm;
			this.Ex = ex;
			this.K = k;
		}

		public string Nm;

		public string Ex;

		public string K;
	}
}

internal sealed class RunAdapterResponse : ResponseBase
{
	public const string CommandName = "runAdapterResponse";

	public RunAdapterResponse(string src, string dst) : base(src, dst, "runAdapterResponse")
	{
	}

	public RunAdapterResponse(RunAdapterCommand request) : base(request)
	{
	}
}

internal sealed class StopAdapterCommand : CommandBase2
{
	protected override Type ResponseType
	{
		get
		{
			return typeof(StopAdapterResponse);
		}
	}

	/// <summary>
	/// On the sending side AdapterId comes from the second dot segment of dst, as in
	/// DeviceCommandBase2, while the receiving constructor reads it from the "name" field instead.
	/// </summary>
	public StopAdapterCommand(string src, string dst) : base(src, dst, "stopAdapterCommand")
	{
		this.AdapterId = dst.Split(new char[]
		{
			'.'
		})[1];
	}

	public StopAdapterCommand(Message other) : base(other)
	{
		this.AdapterId = (string)other.Data["name"];
	}

	/// <summary>
	/// Adds only "name" to the base payload.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		((JObject)json[FIELD_DATA])["name"] = this.AdapterId;
		return json;
	}

	public const string CommandName = "stopAdapterCommand";

	public string AdapterId;
}

internal sealed class StopAdapterResponse : ResponseBase
{
	public const string CommandName = "stopAdapterResponse";

	public StopAdapterResponse(string src, string dst) : base(src, dst, "stopAdapterResponse")
	{
	}

	public StopAdapterResponse(StopAdapterCommand request) : base(request)
	{
	}
}

/// <summary>
/// Has no payload beyond the base fields; the target adapter is identified only through AdapterName
/// taken from the destination.
/// </summary>
internal sealed class EnableSoftPanelCommand : DeviceCommandBase2
{
	public const string CommandName = "enableSoftPanelCommand";

	protected override Type ResponseType
	{
		get
		{
			return typeof(EnableSoftPanelResponse);
		}
	}

	public EnableSoftPanelCommand(string src, string dst) : base(src, dst, "enableSoftPanelCommand")
	{
	}

	public EnableSoftPanelCommand(Message other) : base(other)
	{
	}
}

internal sealed class EnableSoftPanelResponse : DeviceResponseBase
{
	public const string CommandName = "enableSoftPanelResponse";

	public EnableSoftPanelResponse(string src, string dst) : base(src, dst, "enableSoftPanelResponse")
	{
	}

	public EnableSoftPanelResponse(EnableSoftPanelCommand request) : base(request)
	{
	}
}

internal sealed class DisableSoftPanelCommand : DeviceCommandBase2
{
	public const string CommandName = "disableSoftPanelCommand";

	protected override Type ResponseType
	{
		get
		{
			return typeof(DisableSoftPanelResponse);
		}
	}

	public DisableSoftPanelCommand(string src, string dst) : base(src, dst, "disableSoftPanelCommand")
	{
	}

	public DisableSoftPanelCommand(Message other) : base(other)
	{
	}
}

internal sealed class DisableSoftPanelResponse : DeviceResponseBase
{
	public const string CommandName = "disableSoftPanelResponse";

	public DisableSoftPanelResponse(string src, string dst) : base(src, dst, "disableSoftPanelResponse")
	{
	}

	public DisableSoftPanelResponse(DisableSoftPanelCommand request) : base(request)
	{
	}
}

internal sealed class EmitDeviceStatusCommand : DeviceCommandBase2
{
	public const string CommandName = "emitDeviceStatusCommand";

	protected override Type ResponseType
	{
		get
		{
			return typeof(EmitDeviceStatusResponse);
		}
	}

	public EmitDeviceStatusCommand(string src, string dst) : base(src, dst, "emitDeviceStatusCommand")
	{
	}

	/// <summary>
	/// "status" is optional and stays null when absent. "types" is required: iterating a missing
	/// key enumerates a null token and throws NullReferenceException. No ToJson override here
	/// writes Status or Devices, so these fields are read only from received messages.
	/// </summary>
	public EmitDeviceStatusCommand(Message other) : base(other)
	{
		JObject data = other.Data;
		this.Status = (JObject)data["status"];
		this.Devices = new List<string>();
		foreach (JToken jtoken in data["types"])
		{
			this.Devices.Add((string)jtoken);
		}
	}

	public JObject Status;

	public List<string> Devices;
}

internal sealed class EmitDeviceStatusResponse : DeviceResponseBase
{
	public const string CommandName = "emitDeviceStatusResponse";

	public EmitDeviceStatusResponse(string src, string dst) : base(src, dst, "emitDeviceStatusResponse")
	{
	}

	public EmitDeviceStatusResponse(EmitDeviceStatusCommand request) : base(request)
	{
	}
}

/// <summary>
/// Shared base for subscribe and unsubscribe: "dataTransferMode" goes into SubscriptionId, and
/// "varPs" holds two-string pairs.
/// </summary>
internal abstract class PVarSubscriptionCommandBase : DeviceCommandBase2
{
	public PVarSubscriptionCommandBase(string src, string dst, string name) : base(src, dst, name)
	{
	}

	public PVarSubscriptionCommandBase(Message other) : base(other)
	{
		this.SubscriptionId = (string)other.Data["dataTransferMode"];
		// Variables is created here even when "varPs" is absent or not an array, so a parsed
		// command always has a list, possibly empty.
		this.Variables = new List<Tuple<string, string>>();
		JToken jtoken = other.Data["varPs"];
		bool flag;
		if (jtoken == null)
		{
			flag = false;
		}
		else
		{
			JTokenType? type = (jtoken != null) ? new JTokenType?(jtoken.Type) : null;
			flag = (type.GetValueOrDefault() == JTokenType.Array & type != null);
		}
		if (flag)
		{
			// Each element must be an array with at least two items; its first two items are cast
			// to strings.
			foreach (JToken jtoken2 in (JArray)other.Data["varPs"])
			{
				this.Variables.Add(Tuple.Create<string, string>((string)jtoken2[0], (string)jtoken2[1]));
			}
		}
	}

	/// <summary>
	/// Variables must be assigned before calling ToJson on an instance built from addresses,
	/// because only the Message constructor creates the list. "varPs" is always written, as an
	/// empty array when the list is empty.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject @object = (JObject)json[FIELD_DATA];
		@object["dataTransferMode"] = this.SubscriptionId;
		JArray jarray = new JArray();
		foreach (Tuple<string, string> tuple in this.Variables)
		{
			jarray.Add(new JArray(new object[]
			{
				tuple.Item1,
				tuple.Item2
			}));
		}
		@object["varPs"] = jarray;
		return json;
	}

	public string SubscriptionId;

	public List<Tuple<string, string>> Variables;
}

internal sealed class SubscribeSoftPanelPVarUpdatesCommand : PVarSubscriptionCommandBase
{
	public const string CommandName = "subscribeSoftPanelPVarUpdatesCommand";

	protected override Type ResponseType
	{
		get
		{
			return typeof(SubscribeSoftPanelPVarUpdatesResponse);
		}
	}

	public SubscribeSoftPanelPVarUpdatesCommand(string src, string dst) : base(src, dst, "subscribeSoftPanelPVarUpdatesCommand")
	{
	}

	public SubscribeSoftPanelPVarUpdatesCommand(Message other) : base(other)
	{
	}
}

internal sealed class SubscribeSoftPanelPVarUpdatesResponse : DeviceResponseBase
{
	public const string CommandName = "subscribeSoftPanelPVarUpdatesResponse";

	public SubscribeSoftPanelPVarUpdatesResponse(string src, string dst) : base(src, dst, "subscribeSoftPanelPVarUpdatesResponse")
	{
	}

	public SubscribeSoftPanelPVarUpdatesResponse(SubscribeSoftPanelPVarUpdatesCommand request) : base(request)
	{
	}
}

internal sealed class UnsubscribeSoftPanelPVarUpdatesCommand : PVarSubscriptionCommandBase
{
	public const string CommandName = "unsubscribeSoftPanelPVarUpdatesCommand";

	protected override Type ResponseType
	{
		get
		{
			return typeof(UnsubscribeSoftPanelPVarUpdatesResponse);
		}
	}

	public UnsubscribeSoftPanelPVarUpdatesCommand(string src, string dst) : base(src, dst, "unsubscribeSoftPanelPVarUpdatesCommand")
	{
	}

	public UnsubscribeSoftPanelPVarUpdatesCommand(Message other) : base(other)
	{
	}
}

internal sealed class UnsubscribeSoftPanelPVarUpdatesResponse : DeviceResponseBase
{
	public const string CommandName = "unsubscribeSoftPanelPVarUpdatesResponse";

	public UnsubscribeSoftPanelPVarUpdatesResponse(string src, string dst) : base(src, dst, "unsubscribeSoftPanelPVarUpdatesResponse")
	{
	}

	public UnsubscribeSoftPanelPVarUpdatesResponse(UnsubscribeSoftPanelPVarUpdatesCommand request) : base(request)
	{
	}
}

internal sealed class SetSoftPanelPVarsCommand : DeviceCommandBase2
{
	public const string CommandName = "setSoftPanelPVarsCommand";

	protected override Type ResponseType
	{
		get
		{
			return typeof(SetSoftPanelPVarsResponse);
		}
	}

	public SetSoftPanelPVarsCommand(string src, string dst) : base(src, dst, "setSoftPanelPVarsCommand")
	{
	}

	public SetSoftPanelPVarsCommand(Message other) : base(other)
	{
		// "varPs" here holds triples: two strings followed by a raw token that is kept as-is, so
		// ["a","b",42] becomes ("a","b",42) and the number stays a JToken.
		this.Variables = new List<Tuple<string, string, JToken>>();
		JToken jtoken = other.Data["varPs"];
		bool flag;
		if (jtoken == null)
		{
			flag = false;
		}
		else
		{
			JTokenType? type = (jtoken != null) ? new JTokenType?(jtoken.Type) : null;
			flag = (type.GetValueOrDefault() == JTokenType.Array & type != null);
		}
		if (flag)
		{
			foreach (JToken jtoken2 in (JArray)other.Data["varPs"])
			{
				this.Variables.Add(Tuple.Create<string, string, JToken>((string)jtoken2[0], (string)jtoken2[1], jtoken2[2]));
			}
		}
	}

	/// <summary>
	/// Packs each triple back into a three-element array in list order; Variables must be non-null,
	/// and only the Message constructor creates it.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject @object = (JObject)json[FIELD_DATA];
		JArray jarray = new JArray();
		foreach (Tuple<string, string, JToken> tuple in this.Variables)
		{
			jarray.Add(new JArray(new object[]
			{
				tuple.Item1,
				tuple.Item2,
				tuple.Item3
			}));
		}
		@object["varPs"] = jarray;
		return json;
	}

	public List<Tuple<string, string, JToken>> Variables;
}

internal sealed class SetSoftPanelPVarsResponse : DeviceResponseBase
{
	public const string CommandName = "setSoftPanelPVarsResponse";

	public SetSoftPanelPVarsResponse(string src, string dst) : base(src, dst, "setSoftPanelPVarsResponse")
	{
	}

	public SetSoftPanelPVarsResponse(SetSoftPanelPVarsCommand request) : base(request)
	{
	}
}

internal sealed class GetSoftPanelPVarsCommand : DeviceCommandBase2
{
	public const string CommandName = "getSoftPanelPVarsCommand";

	protected override Type ResponseType
	{
		get
		{
			return typeof(GetSoftPanelPVarsResponse);
		}
	}

	public GetSoftPanelPVarsCommand(string src, string dst) : base(src, dst, "getSoftPanelPVarsCommand")
	{
	}

	public GetSoftPanelPVarsCommand(Message other) : base(other)
	{
		// Same pair parsing as PVarSubscriptionCommandBase but without "dataTransferMode"; absent
		// or non-array "varPs" leaves the list empty.
		this.Variables = new List<Tuple<string, string>>();
		JToken jtoken = other.Data["varPs"];
		bool flag;
		if (jtoken == null)
		{
			flag = false;
		}
		else
		{
			JTokenType? type = (jtoken != null) ? new JTokenType?(jtoken.Type) : null;
			flag = (type.GetValueOrDefault() == JTokenType.Array & type != null);
		}
		if (flag)
		{
			foreach (JToken jtoken2 in (JArray)other.Data["varPs"])
			{
				this.Variables.Add(Tuple.Create<string, string>((string)jtoken2[0], (string)jtoken2[1]));
			}
		}
	}

	/// <summary>
	/// Sends the requested pairs as "varPs"; Variables must be assigned first when the command was
	/// built from addresses.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject @object = (JObject)json[FIELD_DATA];
		JArray jarray = new JArray();
		foreach (Tuple<string, string> tuple in this.Variables)
		{
			jarray.Add(new JArray(new object[]
			{
				tuple.Item1,
				tuple.Item2
			}));
		}
		@object["varPs"] = jarray;
		return json;
	}

	public List<Tuple<string, string>> Variables;
}

internal sealed class GetSoftPanelPVarsResponse : DeviceResponseBase
{
	public const string CommandName = "getSoftPanelPVarsResponse";

	public GetSoftPanelPVarsResponse(string src, string dst) : base(src, dst, "getSoftPanelPVarsResponse")
	{
	}

	public GetSoftPanelPVarsResponse(GetSoftPanelPVarsCommand request) : base(request)
	{
	}

	/// <summary>
	/// "varPs" is written only when Results is non-null. Each result becomes a four-item array: the
	/// two strings, the value and its Ts.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject jobject = json[FIELD_DATA] as JObject;
		if (this.Results != null)
		{
			JArray jarray = new JArray();
			foreach (Tuple<string, string, PVarValue> tuple in this.Results)
			{
				string item = tuple.Item1;
				string item2 = tuple.Item2;
				PVarValue item3 = tuple.Item3;
				// An Undefined value is written as JSON null, so a PVarValue that is Undefined
				// with Ts 5 yields ["a","b",null,5]. Value itself must be non-null, or reading its
				// Type throws.
				JToken token = (item3.Value.Type == JTokenType.Undefined) ? JValue.CreateNull() : item3.Value;
				long ts = item3.Ts;
				JArray jarray2 = new JArray
				{
					item,
					item2,
					token,
					ts
				};
				jarray.Add(jarray2);
			}
			jobject["varPs"] = jarray;
		}
		return json;
	}

	public List<Tuple<string, string, PVarValue>> Results;
}

internal sealed class ExecSoftPanelCmdCommand : DeviceCommandBase2
{
	public const string CommandName = "execSoftPanelCmdCommand";

	protected override Type ResponseType
	{
		get
		{
			return typeof(ExecSoftPanelCmdResponse);
		}
	}

	public ExecSoftPanelCmdCommand(string src, string dst) : base(src, dst, "execSoftPanelCmdCommand")
	{
	}

	/// <summary>
	/// "cmd" and "pp" are copied as strings, null when missing. Arguments always starts as an empty
	/// object.
	/// </summary>
	public ExecSoftPanelCmdCommand(Message other) : base(other)
	{
		this.Command = (string)other.Data["cmd"];
		this.Operation = (string)other.Data["pp"];
		this.Arguments = new JObject();
		JToken jtoken = other.Data["params"];
		bool flag;
		if (jtoken == null)
		{
			flag = false;
		}
		else
		{
			JTokenType? type = (jtoken != null) ? new JTokenType?(jtoken.Type) : null;
			flag = (type.GetValueOrDefault() == JTokenType.Array & type != null);
		}
		if (flag)
		{
			// Each "params" element is a [name, value] pair stored as a property of Arguments. A
			// repeated name overwrites the earlier value, so [["n",1],["n",2]] leaves n = 2.
			foreach (JToken jtoken2 in ((JArray)other.Data["params"]))
			{
				JArray jarray = (JArray)jtoken2;
				this.Arguments[(string)jarray[0]] = jarray[1];
			}
		}
	}

	/// <summary>
	/// Turns Arguments back into an array of [name, value] pairs in property order. "params" is
	/// always written, as an empty array when Arguments is null.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject jobject = (JObject)json[FIELD_DATA];
		jobject["cmd"] = this.Command;
		jobject["pp"] = this.Operation;
		JArray jarray = new JArray();
		if (this.Arguments != null)
		{
			foreach (KeyValuePair<string, JToken> keyValuePair in this.Arguments)
			{
				jarray.Add(new JArray(new object[]
				{
					keyValuePair.Key,
					keyValuePair.Value
				}));
			}
		}
		jobject["params"] = jarray;
		return json;
	}

	public string Command;

	public string Operation;

	public JObject Arguments;
}

internal sealed class ExecSoftPanelCmdResponse : DeviceResponseBase
{
	public const string CommandName = "execSoftPanelCmdResponse";

	public ExecSoftPanelCmdResponse(string src, string dst) : base(src, dst, "execSoftPanelCmdResponse")
	{
	}

	public ExecSoftPanelCmdResponse(ExecSoftPanelCmdCommand request) : base(request)
	{
	}

	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject jobject = (JObject)json[FIELD_DATA];
		JToken reply = this.Result;
		// "reply" is added only when Result is set; otherwise the payload holds just the base
		// fields.
		if (reply != null)
		{
			jobject["reply"] = reply;
		}
		return json;
	}

	public JToken Result;
}

internal sealed class ReportDiscoveredDeviceEvent : EventBase
{
	public const string CommandName = "reportDiscoveredDeviceEvent";

	public ReportDiscoveredDeviceEvent(string src, string dst) : base(src, dst, "reportDiscoveredDeviceEvent")
	{
	}

	/// <summary>
	/// Device is serialized with AxJsonConverter, matching how RunAdapterCommand reads "info".
	/// Device must be non-null, because JToken.FromObject rejects a null object.
	/// </summary>
	protected override JObject ToJson()
	{
		JsonSerializer jsonSerializer = new JsonSerializer();
		jsonSerializer.Converters.Add(new AxJsonConverter());
		JObject json = base.ToJson();
		JObject jobject = json[FIELD_DATA] as JObject;
		jobject["uid"] = this.DeviceId;
		jobject["info"] = JToken.FromObject(this.Device, jsonSerializer);
		jobject["ui"] = this.Description;
		jobject["meta"] = this.Details;
		return json;
	}

	public string DeviceId;

	public SortedJsonObject Device;

	public string Description;

	public JObject Details;
}

internal sealed class ReportUndiscoveredDeviceEvent : EventBase
{
	public const string CommandName = "reportUndiscoveredDeviceEvent";

	public ReportUndiscoveredDeviceEvent(string src, string dst) : base(src, dst, "reportUndiscoveredDeviceEvent")
	{
	}

	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		(json[FIELD_DATA] as JObject)["uid"] = this.DeviceId;
		return json;
	}

	public string DeviceId;
}

internal sealed class DiscoveryErrorEvent : EventBase
{
	public const string CommandName = "discoveryErrorEvent";

	public DiscoveryErrorEvent(string src, string dst) : base(src, dst, "discoveryErrorEvent")
	{
	}

	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		(json[FIELD_DATA] as JObject)["error"] = this.Error;
		return json;
	}

	public string Error;
}

internal sealed class AdapterAlertEvent : EventBase
{
	public const string CommandName = "adapterAlertEvent";

	public AdapterAlertEvent(string src, string dst) : base(src, dst, "adapterAlertEvent")
	{
	}

	/// <summary>
	/// The enum goes through JToken.FromObject with default settings, so its JSON form follows
	/// whatever serialization the enum type itself declares.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject jobject = json[FIELD_DATA] as JObject;
		jobject["type"] = JToken.FromObject(this.AlertType);
		jobject["msg"] = this.AlertText;
		return json;
	}

	public AdapterAlertTypes AlertType;

	public string AlertText;
}

/// <summary>
/// Has no payload beyond the base fields.
/// </summary>
internal sealed class AdapterClearAlertEvent : EventBase
{
	public const string CommandName = "adapterClearAlertEvent";

	public AdapterClearAlertEvent(string src, string dst) : base(src, dst, "adapterClearAlertEvent")
	{
	}
}

internal sealed class AdapterFatalErrorEvent : EventBase
{
	public const string CommandName = "adapterFatalErrorEvent";

	public AdapterFatalErrorEvent(string src, string dst) : base(src, dst, "adapterFatalErrorEvent")
	{
	}

	/// <summary>
	/// FatalError must be non-null here, because JToken.FromObject rejects null, whereas a direct
	/// string assignment such as AlertText's would write a JSON null.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		(json[FIELD_DATA] as JObject)["msg"] = JToken.FromObject(this.FatalError);
		return json;
	}

	public string FatalError;
}

internal sealed class AdapterLogEvent : EventBase
{
	public const string CommandName = "adapterLogEvent";

	public AdapterLogEvent(string src, string dst) : base(src, dst, "adapterLogEvent")
	{
	}

	/// <summary>
	/// Severity goes through JToken.FromObject like AlertType; LogText is assigned directly, so
	/// null is written as JSON null.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject jobject = json[FIELD_DATA] as JObject;
		jobject["severity"] = JToken.FromObject(this.Severity);
		jobject["msg"] = this.LogText;
		return json;
	}

	public AdapterLogSeverity Severity;

	public string LogText;
}

internal sealed class SoftPanelConnectionFailedEvent : EventBase
{
	public const string CommandName = "softPanelConnectionFailedEvent";

	public SoftPanelConnectionFailedEvent(string src, string dst) : base(src, dst, "softPanelConnectionFailedEvent")
	{
	}

	/// <summary>
	/// Sends only "ts"; an unset Timestamp is written as 0.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		(json[FIELD_DATA] as JObject)["ts"] = this.Timestamp;
		return json;
	}

	public long Timestamp;
}

internal sealed class SoftPanelConnectedEvent : EventBase
{
	public const string CommandName = "softPanelConnectedEvent";

	public SoftPanelConnectedEvent(string src, string dst) : base(src, dst, "softPanelConnectedEvent")
	{
	}

	/// <summary>
	/// Same "ts"-only payload as SoftPanelConnectionFailedEvent.
	/// </summary>
	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		(json[FIELD_DATA] as JObject)["ts"] = this.Timestamp;
		return json;
	}

	public long Timestamp;
}
