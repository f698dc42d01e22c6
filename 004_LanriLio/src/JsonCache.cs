using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The adapter's key/value storage for one session: string values by string key, loaded from the
/// store the run command brings. Keys and values together hold at most capacity characters; a
/// write past that is refused with a memory limit failure.
/// </summary>
internal class JsonCache
{
	private readonly int capacity;
	private readonly Dictionary<string, string> entries = new Dictionary<string, string>();
	private int used;

	public JsonCache(EdgeClient client, int capacity)
	{
		this.capacity = capacity;
	}

	/// <summary>Takes the string-valued members of the store; other members are left out.</summary>
	public void Load(JObject store)
	{
		foreach (var member in store)
		{
			if (member.Value?.Type == JTokenType.String)
				Set(member.Key, (string)member.Value);
		}
	}

	public JToken Get(string key)
	{
		lock (entries)
			return entries.TryGetValue(key, out var value) ? new JValue(value) : JValue.CreateUndefined();
	}

	public void Set(string key, string value)
	{
		lock (entries)
		{
			int old = entries.TryGetValue(key, out var current) ? key.Length + current.Length : 0;
			int next = used - old + key.Length + value.Length;
			if (next > capacity)
				throw new LanriLioException(new ResourceLimitFailure(ResourceLimitFailure.ResourceLimitKind.Memory));
			entries[key] = value;
			used = next;
		}
	}

	public void Remove(string key)
	{
		lock (entries)
		{
			if (entries.TryGetValue(key, out var current))
			{
				entries.Remove(key);
				used -= key.Length + current.Length;
			}
		}
	}

	public void Clear()
	{
		lock (entries)
		{
			entries.Clear();
			used = 0;
		}
	}
}
