using System.Collections.Generic;

/// <summary>
/// The session's subscriptions: for each topic path (for example md / panel / variable) the set of
/// subscription ids registered on it. Adding an id twice keeps one entry; removing the last id
/// drops the path.
/// </summary>
internal class SubscriptionHub
{
	private readonly Dictionary<string, HashSet<string>> topics = new Dictionary<string, HashSet<string>>();

	public SubscriptionHub(EdgeClient client)
	{
	}

	private static string Key(string[] path)
	{
		return string.Join("/", path);
	}

	public void Add(string[] path, string subscriptionId)
	{
		lock (topics)
		{
			string key = Key(path);
			if (!topics.TryGetValue(key, out var ids))
				topics[key] = ids = new HashSet<string>();
			ids.Add(subscriptionId);
		}
	}

	/// <summary>The ids registered on a path, as a copy; none when the path has no subscription.</summary>
	public List<string> IdsOf(string[] path)
	{
		lock (topics)
		{
			return topics.TryGetValue(Key(path), out var ids) ? new List<string>(ids) : new List<string>();
		}
	}

	public void Remove(string[] path, string subscriptionId)
	{
		lock (topics)
		{
			string key = Key(path);
			if (topics.TryGetValue(key, out var ids) && ids.Remove(subscriptionId) && ids.Count == 0)
				topics.Remove(key);
		}
	}
}
