/*
 * Builds an Android IntentFilter from a JSON object, as an extension on JObject. Each recognised
 * key (Actions, Categories, DataAuthorities, DataPaths, DataSchemes, DataSchemeSpecificParts,
 * DataTypes, Priority) is optional and is read in a fixed order. A missing key is skipped, while a
 * key or element of the wrong JSON type throws ArgumentException, so a partly bad object yields no
 * filter at all.
 */
using System;
using Android.Content;
using Android.OS;
using Newtonsoft.Json.Linq;

internal static class IntentFilterJson
{
	public static IntentFilter ToIntentFilter(this JObject json)
	{
		IntentFilter result = new IntentFilter();
		// Keys are matched by exact name; for example {"Actions":["a"],"Priority":3} gives a
		// filter with one action and priority 3, and {} gives an empty filter.
		JToken section = json["Actions"];
		if (section != null)
		{
			if (section.Type != JTokenType.Array)
			{
				throw new ArgumentException("Actions must be array, not " + section.Type);
			}
			// Elements are checked one at a time, so entries before a bad element are already
			// added to a filter that is then never returned.
			foreach (JToken action in (JArray)section)
			{
				if (action.Type != JTokenType.String)
				{
					throw new ArgumentException("Each action must be string, not " + action.Type);
				}
				result.AddAction((string)action);
			}
		}
		section = json["Categories"];
		if (section != null)
		{
			if (section.Type != JTokenType.Array)
			{
				throw new ArgumentException("Categories must be array, not " + section.Type);
			}
			foreach (JToken category in (JArray)section)
			{
				if (category.Type != JTokenType.String)
				{
					throw new ArgumentException("Each category must be string, not " + category.Type);
				}
				result.AddCategory((string)category);
			}
		}
		section = json["DataAuthorities"];
		if (section != null)
		{
			if (section.Type != JTokenType.Array)
			{
				throw new ArgumentException("DataAuthorities must be array, not " + section.Type);
			}
			foreach (JToken dataAuthority in (JArray)section)
			{
				if (dataAuthority.Type != JTokenType.Object)
				{
					throw new ArgumentException("Each dataAuthority must be string, not " + dataAuthority.Type);
				}
				// Each authority is an object holding a Host string and a Port that is either a
				// string or JSON null.
				JObject dataAuthorityObject = (JObject)dataAuthority;
				JToken da_host = dataAuthorityObject["Host"];
				JToken da_port = dataAuthorityObject["Port"];
				if (da_host.Type != JTokenType.String)
				{
					throw new ArgumentException("Host of a dataAuthority must be string, not " + da_host.Type);
				}
				// A JSON null Port casts to a null string, so null is what AddDataAuthority
				// receives as the port.
				if (da_port.Type != JTokenType.String && da_port.Type != JTokenType.Null)
				{
					throw new ArgumentException("Port of a dataAuthority must be integer (or string)" + da_port.Type);
				}
				result.AddDataAuthority((string)da_host, (string)da_port);
			}
		}
		section = json["DataPaths"];
		if (section != null)
		{
			if (section.Type != JTokenType.Array)
			{
				throw new ArgumentException("DataPaths must be array, not " + section.Type);
			}
			foreach (JToken dataPath in (JArray)section)
			{
				if (dataPath.Type != JTokenType.Object)
				{
					throw new ArgumentException("Each dataPath must be string, not " + dataPath.Type);
				}
				// A path entry is an object holding a Path string and an integer Type that selects
				// a PatternMatcher kind.
				JObject dataPathObject = (JObject)dataPath;
				JToken dp_Path = dataPathObject["Path"];
				JToken dp_Type = dataPathObject["Type"];
				if (dp_Path.Type != JTokenType.String)
				{
					throw new ArgumentException("Path of a dataPath must be string, not " + dp_Path.Type);
				}
				// Type must be a JSON integer whose value, cast to Pattern, equals Literal, Prefix
				// or SimpleGlob; any other integer is rejected here instead of reaching
				// AddDataPath.
				if (dp_Type.Type != JTokenType.Integer || (!Pattern.Literal.Equals((Pattern)(int)dp_Type)
					&& !Pattern.Prefix.Equals((Pattern)(int)dp_Type)
					&& !Pattern.SimpleGlob.Equals((Pattern)(int)dp_Type)))
				{
					throw new ArgumentException("Type of a dataPath must be a PatternMatcher, which is an integer, , were (0, 1, 2)");
				}
				result.AddDataPath((string)dp_Path, (Pattern)(int)dp_Type);
			}
		}
		section = json["DataSchemes"];
		if (section != null)
		{
			if (section.Type != JTokenType.Array)
			{
				throw new ArgumentException("DataSchemes must be array, not " + section.Type);
			}
			foreach (JToken dataScheme in (JArray)section)
			{
				if (dataScheme.Type != JTokenType.String)
				{
					throw new ArgumentException("Each dataScheme must be string, not " + dataScheme.Type);
				}
				result.AddDataScheme((string)dataScheme);
			}
		}
		section = json["DataSchemeSpecificParts"];
		if (section != null)
		{
			if (section.Type != JTokenType.Array)
			{
				throw new ArgumentException("DataSchemeSpecificParts must be array, not " + section.Type);
			}
			foreach (JToken dataSchemeSpecificPart in (JArray)section)
			{
				if (dataSchemeSpecificPart.Type != JTokenType.Object)
				{
					throw new ArgumentException("Each dataSchemeSpecificPart must be string, not " + dataSchemeSpecificPart.Type);
				}
				// Scheme-specific parts use the same object shape as data paths, including the
				// Path key for the part text.
				JObject dataSchemeSpecificPartObject = (JObject)dataSchemeSpecificPart;
				JToken dssp_Ssp = dataSchemeSpecificPartObject["Path"];
				JToken dssp_Type = dataSchemeSpecificPartObject["Type"];
				if (dssp_Ssp.Type != JTokenType.String)
				{
					throw new ArgumentException("Ssp of a dataSchemeSpecificPart must be string, not " + dssp_Ssp.Type);
				}
				// The same three Pattern kinds are accepted here as for data paths.
				if (dssp_Type.Type != JTokenType.Integer || (!Pattern.Literal.Equals((Pattern)(int)dssp_Type)
					&& !Pattern.Prefix.Equals((Pattern)(int)dssp_Type)
					&& !Pattern.SimpleGlob.Equals((Pattern)(int)dssp_Type)))
				{
					throw new ArgumentException("Type of a dataPath must be a PatternMatcher, which is an integer, , were (0, 1, 2)");
				}
				result.AddDataSchemeSpecificPart((string)dssp_Ssp, (Pattern)(int)dssp_Type);
			}
		}
		section = json["DataTypes"];
		if (section != null)
		{
			if (section.Type != JTokenType.Array)
			{
				throw new ArgumentException("DataTypes must be array, not " + section.Type);
			}
			foreach (JToken dataType in (JArray)section)
			{
				if (dataType.Type != JTokenType.String)
				{
					throw new ArgumentException("Each dataType must be string, not " + dataType.Type);
				}
				// Each string goes to AddDataType unchanged.
				result.AddDataType((string)dataType);
			}
		}
		section = json["Priority"];
		if (section != null)
		{
			if (section.Type != JTokenType.Integer)
			{
				throw new ArgumentException("Priority must be integer, not " + section.Type);
			}
			// Priority is set only when the key is present; otherwise the filter keeps its default
			// priority.
			result.Priority = (int)section;
		}
		return result;
	}
}
