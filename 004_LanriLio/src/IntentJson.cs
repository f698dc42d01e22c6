/*
 * Converts Android Intents to JSON objects and back, as extension methods. ToJObject writes only
 * the members that are set, plus Flags every time. ToIntent reads the same keys, treating each as
 * optional but rejecting wrong JSON types with ArgumentException. Extras pass through
 * BundleJsonConverter in both directions.
 */
using Android.Content;
using Android.Net;
using Newtonsoft.Json.Linq;
using System;

internal static class IntentJson
{
	public static JObject ToJObject(this Intent intent)
	{
		JObject result = new JObject();
		if (intent.Action != null)
		{
			// nameof yields the key "Action", the same key ToIntent reads.
			result[nameof(intent.Action)] = intent.Action;
		}
		if (intent.Categories != null)
		{
			result["Categories"] = new JArray(intent.Categories);
		}
		if (intent.Component != null)
		{
			// The component is stored in flattened string form and restored with
			// UnflattenFromString.
			result["Component"] = intent.Component.FlattenToString();
		}
		if (intent.DataString != null)
		{
			result["DataString"] = intent.DataString;
		}
		if (intent.Extras != null)
		{
			result["Extras"] = BundleJsonConverter.ToJsonObject(intent.Extras);
		}
		if (intent.Package != null)
		{
			result["Package"] = intent.Package;
		}
		if (intent.Type != null)
		{
			result["Type"] = intent.Type;
		}
		// Flags are written even when zero, as their integer value.
		result["Flags"] = (int)intent.Flags;
		return result;
	}

	public static Intent ToIntent(this JObject json)
	{
		Intent intent = new Intent();
		JToken section = json[nameof(intent.Action)];
		if (section != null)
		{
			if (section.Type != JTokenType.String)
			{
				throw new ArgumentException(nameof(intent.Action) + " must be string, not " + section.Type);
			}
			intent.SetAction((string)section);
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
				intent.AddCategory((string)category);
			}
		}
		section = json["Component"];
		if (section != null)
		{
			if (section.Type != JTokenType.String)
			{
				throw new ArgumentException("Component must be string, not " + section.Type);
			}
			intent.SetComponent(ComponentName.UnflattenFromString((string)section));
		}
		section = json["DataString"];
		if (section != null)
		{
			if (section.Type != JTokenType.String)
			{
				throw new ArgumentException("DataString must be string, not " + section.Type);
			}
			// The data string is parsed back into a Uri.
			intent.SetData(Android.Net.Uri.Parse((string)section));
		}
		section = json["Extras"];
		if (section != null)
		{
			if (section.Type != JTokenType.Object)
			{
				throw new ArgumentException("Extras must be object, not " + section.Type);
			}
			intent.PutExtras(BundleJsonConverter.ToBundle((JObject)section));
		}
		section = json["Package"];
		if (section != null)
		{
			if (section.Type != JTokenType.String)
			{
				throw new ArgumentException("Package must be string, not " + section.Type);
			}
			intent.SetPackage((string)section);
		}
		section = json["Type"];
		if (section != null)
		{
			if (section.Type != JTokenType.String)
			{
				throw new ArgumentException("Type must be string, not " + section.Type);
			}
			// Type is applied after DataString and through SetDataAndType with the current Data,
			// because Android's SetType clears any data and SetData clears any type; either call
			// alone would lose the other value.
			intent.SetDataAndType(intent.Data, (string)section);
		}
		section = json["Flags"];
		if (section != null)
		{
			if (section.Type != JTokenType.Integer)
			{
				throw new ArgumentException("Flags must be integer, not " + section.Type);
			}
			// SetFlags replaces all flags instead of adding to them.
			intent.SetFlags((ActivityFlags)(int)section);
		}
		return intent;
	}
}
