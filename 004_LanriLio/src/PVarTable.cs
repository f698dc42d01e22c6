using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The soft panel's variable values by panel and variable name. A variable never set reads as an
/// Undefined value with time 0.
/// </summary>
internal class PVarTable
{
	private readonly Dictionary<(string, string), PVarValue> values = new Dictionary<(string, string), PVarValue>();

	public PVarValue Get(string panelId, string pvarName)
	{
		lock (values)
		{
			if (values.TryGetValue((panelId, pvarName), out PVarValue value))
				return value;
		}
		return new PVarValue { Value = JValue.CreateUndefined(), Ts = 0 };
	}

	public void Set(string panelId, string pvarName, JToken value, long ts)
	{
		lock (values)
			values[(panelId, pvarName)] = new PVarValue { Value = value, Ts = ts };
	}
}
