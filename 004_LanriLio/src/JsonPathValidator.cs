/*
 * Checks request values against a JSON contract tree by walking string paths through a JObject and
 * throwing LanriLioException when something is absent or does not fit. Every lookup goes through
 * GetRequiredObject, which turns any failed or non-object step into a MissingPathError. The
 * two-name helpers build three-segment paths, inserting either "contract" or "properties" as the
 * middle segment. The Set* methods only read req: they find the contract node, pass the value to
 * RequestValidator.ValidateProperty, and for "Object" types recurse one level into each member of
 * the value.
 */
using LanriLio;
using LanriLio.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

internal static class JsonPathValidator
{
	static public bool IsJsonObject(JToken t)
	{
		if (null == t)
			return false;
		return t.Type == JTokenType.Object;
	}
	/// <summary>
	/// Walk the path and return the object found there
	/// </summary>
	/// <param name="req"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	static public JObject GetRequiredObject(JObject req, string[] path)
	{
		// Example: path {"a","properties","b"} reads req["a"]["properties"]["b"]; a null at any
		// step stays null to the end.
		JToken value = req;
		try
		{
			foreach (var path_component in path)
				value = value != null ? value[path_component] : null;
			if (!IsJsonObject(value))
				throw new InvalidOperationException();
		}
		catch
		{
			// Any exception in the walk, including indexing into a non-container token or the
			// non-object check above, is reported as the same MissingPathError for the full path.
			throw new LanriLioException(new MissingPathError(path));
		}
		return (JObject)value;
	}
	static public JObject GetRequiredObject(JObject req, string p1)
	{
		return GetRequiredObject(req, new string[] { p1 });
	}
	/// <summary>
	/// The Require* variants drop the found object and are called only for the exception they
	/// throw.
	/// </summary>
	static public void RequireObject(JObject req, string p1)
	{
		GetRequiredObject(req, p1);
	}
	static public JObject GetRequiredObjectAt(JObject req, string p1, string p2)
	{
		return GetRequiredObject(req, new string[] { p1, "contract", p2 });
	}
	static public void RequireObjectAt(JObject req, string p1, string p2)
	{
		GetRequiredObjectAt(req, p1, p2);
	}
	static public JObject GetRequiredNestedObject(JObject req, string p1, string p2)
	{
		return GetRequiredObject(req, new string[] { p1, "properties", p2 });
	}
	static public void RequireNestedObject(JObject req, string p1, string p2)
	{
		GetRequiredNestedObject(req, p1, p2);
	}

	/// <summary>
	/// Check that the property allows the given character
	/// </summary>
	/// <param name="req"></param>
	/// <param name="p1"></param>
	/// <param name="p2"></param>
	/// <param name="value"></param>
	static public void RequireStringContaining(JObject req, string p1, string p2, char value)
	{
		var parts = new string[] { p1, "properties", p2 };
		// Resolving the path first makes a missing contract raise MissingPathError;
		// HasStringContaining would otherwise just return false and the caller would see
		// InvalidCharacterError instead.
		GetRequiredObject(req, parts);
		if (!HasStringContaining(req, parts, value))
			throw new LanriLioException(new InvalidCharacterError(parts, value));
	}

	static public void SetValueAt(JObject req, string p1, string p2, JToken val)
	{
		var parts = new string[] { p1, "properties", p2 };
		JObject contract = GetRequiredObject(req, parts);
		RequestValidator.ValidateProperty(contract, parts, val);
		// For "Object" contracts, val must itself be a JObject, and each member is checked against
		// the contract at parts + "properties" + member name.
		if ((string)contract["type"] == "Object")
		{
			foreach (var pair in (JObject)val)
			{
				string[] parts2 = Enumerable.ToArray(Enumerable.Concat(parts, new string[] { "properties", pair.Key }));
				RequestValidator.ValidateProperty(GetRequiredObject(req, parts2), parts2, pair.Value);
			}
		}
	}

	static public void SetObjectAt(JObject req, string p1, string p2, JObject val)
	{
		var parts = new string[] { p1, "contract", p2 };
		JObject fields = GetRequiredObject(req, parts);

		// With no "properties" object, only an empty val passes; otherwise the error path names
		// the first member found.
		if (!IsJsonObject(fields["properties"]))
		{
			if (Enumerable.Count(val.Properties()) > 0)
				throw new LanriLioException(new MissingPathError(new string[] { p1, "contract", p2, Enumerable.First(val.Properties()).Name }));
			return;
		}

		var missing_properties = new List<string>();
		foreach (var contract_element in (JObject)fields["properties"])
		{
			var prop_name = contract_element.Key;
			var prop_value = contract_element.Value;
			// Only fields marked as required are collected when absent from the value, and any
			// such field fails the whole call before the fields are checked.
			if (prop_value["require"] != null && (bool)prop_value["require"])
			{
				if (!val.ContainsKey(prop_name))
					missing_properties.Add(prop_name);
			}
		}
		if (missing_properties.Count > 0)
			throw new LanriLioException(new UnexpectedFieldsError(parts, missing_properties, val));

		// Members of val that have no contract entry fail in GetRequiredObject with
		// MissingPathError.
		foreach (var val_element in val)
		{
			// Now add both parts of the path
			string[] parts2 = Enumerable.ToArray(Enumerable.Concat(parts, new string[] { "properties", val_element.Key }));
			RequestValidator.ValidateProperty(GetRequiredObject(req, parts2), parts2, val_element.Value);
		}
	}

	static public void SetValueIfTyped(JObject req, string p1, string p2, JToken val)
	{
		var parts = new string[] { p1, "contract", p2 };
		JObject fields = GetRequiredObject(req, parts);
		string[] type_parts = Enumerable.ToArray(Enumerable.Concat(parts, new string[] { "type" }));

		// A missing "type" object is accepted only when val is null or undefined; a present val
		// then fails at the path ending in "type".
		if (!IsJsonObject(fields["type"]))
		{
			if (JsonTokenHelper.IsMissing(val))
				return;
			throw new LanriLioException(new MissingPathError(type_parts));
		}
		JObject type = (JObject)fields["type"];
		if (JsonTokenHelper.IsMissing(val))
			throw new LanriLioException(new InvalidValueTypeError(parts));
		RequestValidator.ValidateProperty(type, type_parts, val);

		JToken type_name = type["type"];
		if (type_name != null && type_name.Type == JTokenType.String && (string)type["type"] == "Object")
		{
			foreach (var pair in (JObject)val)
			{
				// Nested member contracts are looked up under the "type" node, for example
				// p1.contract.p2.type.properties.key.
				string[] parts2 = Enumerable.ToArray(Enumerable.Concat(type_parts, new string[] { "properties", pair.Key }));
				RequestValidator.ValidateProperty(GetRequiredObject(req, parts2), parts2, pair.Value);
			}
		}
	}

	static public bool HasStringContaining(JObject req, string[] parts, char value)
	{
		// Only three-segment paths are accepted, as built by the callers above.
		if (parts.Length != 3)
			throw new LanriLioException(new ConfigurationError("parts.Length != 3" + string.Join(".", parts), false));

		JObject contract;
		try
		{
			contract = GetRequiredObject(req, parts);
		}
		catch
		{
			// Unlike GetRequiredObject, a missing path yields false here instead of throwing.
			return false;
		}

		switch (parts[1])
		{
			case "properties":
				JToken require = contract["require"];
				// Example: require "rw" with value 'w' gives true; a non-string require such as a
				// boolean gives false.
				if (require != null && require.Type == JTokenType.String)
					return ((string)contract["require"]).Contains(value);
				return false;
			case "contract":
				return value == 'x';
			default:
				return false;
		}
	}
}
