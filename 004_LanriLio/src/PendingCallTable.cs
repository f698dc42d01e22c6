/*
 * Keeps a thread-safe table of repeating transport calls, keyed by sequence number. Register
 * stores the token as a transport variable and builds a comment payload that points at it. It then
 * gives a timer runner the Completion callback, which invokes the stored command with its
 * arguments on each tick. Unregister, also reached from Completion for pinned entries, drops the
 * entry, removes its variables and stops its runner.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

internal class PendingCallTable
{
	private static readonly LanriLio.Util.Logger log = LanriLio.Util.Logger.GetInstance("LanriLioSubscriptionController", ResourceStrings.Lookup(7670));

	private EdgeClient wsHandler;
	private ConcurrentDictionary<long, SequencedRequest> subscribers;
	public long Count { get { return this.subscribers.Count; } }
	public PendingCallTable(EdgeClient h)
	{
		this.wsHandler = h;
		this.subscribers = new ConcurrentDictionary<long, SequencedRequest>();
	}

	/// <summary>
	/// Stops every runner concurrently and waits for all of them before clearing. Entries are
	/// dropped directly, so Unregister's variable removal is not run here.
	/// </summary>
	public async Task CancelAllAsync()
	{
		List<Task> tasks = new List<Task>();
		foreach (var v in this.subscribers.Values)
		{
			tasks.Add(v.Handler.StopAsync(true));
		}
		await Task.WhenAll(tasks);
		this.subscribers.Clear();
	}

	/// <summary>
	/// Register builds Payload from the 13-character prefix "KVYz+NpPPji S" plus the variable key,
	/// so Substring(13) recovers that key; for sequence 7 this gives "KVYz+NpPPji SUBSCRIPTOIN:#7".
	/// Exceptions are logged and not rethrown.
	/// </summary>
	private async Task Completion(object comment, CancellationToken token)
	{
		try
		{
			var com = (SequencedRequest)comment;
			var commentCommand = ((string)com.Payload).Substring(13);
			await this.wsHandler.Transport.InvokeAsync(commentCommand, com.Arguments);
			if (com.Pinned)
			{
				this.Unregister(com.Sequence);
			}
		}
		catch (Exception ex)
		{
			log.Error("#0-7FwgGrV Unhandled exception in subscription completion " + ex);
		}
	}
	/// <summary>
	/// The sequence comes from SequencedRequest, and the variable key is built from it alone, so
	/// Unregister can rebuild the key from the ID. Indexer assignment overwrites any entry with the
	/// same sequence.
	/// </summary>
	public long Register(JToken token, JToken[] methodArguments, int repeatMS, bool repeatOnlyOnce)
	{
		var sub = new SequencedRequest(token, methodArguments, repeatMS, repeatOnlyOnce);
		var root = wsHandler.Transport;
		var subKey = $"KVYz+NpPPji SUBSCRIPTOIN:#{sub.Sequence}";
		root.SetVariable(subKey, token);
		sub.Payload = JValue.CreateComment("KVYz+NpPPji S" + subKey);
		// When repeatOnlyOnce is set, -1 is passed as the second interval instead of repeatMS.
		sub.Handler = new PeriodicTaskRunner(new PeriodicTaskRunner.WorkDelegate(this.Completion), sub, repeatMS, repeatOnlyOnce ? -1 : repeatMS);
		subscribers[sub.Sequence] = sub;
		return sub.Sequence;
	}

	/// <summary>
	/// TryRemove lets only one caller proceed per ID; a repeated call or an unknown ID just logs a
	/// warning and returns.
	/// </summary>
	public void Unregister(long subscriptionID)
	{
		SequencedRequest sub;
		var res = this.subscribers.TryRemove(subscriptionID, out sub);
		if (!res)
		{
			log.Warning($"Failed to unsubscribe !subscription id {subscriptionID}");
			return;
		}

		this.parseMessages(sub.Arguments);

		wsHandler.Transport.RemoveVariable($"KVYz+NpPPji SUBSCRIPTOIN:#{subscriptionID}");
		TaskExtensions2.ObserveExceptions(sub.Handler.StopAsync(false), true);
	}

	/// <summary>
	/// Only comment tokens are examined. For those that start with the looked-up prefix, the text
	/// after the prefix names a transport variable to remove; any other comment is logged.
	/// </summary>
	private void parseMessages(JToken[] messages)
	{
		foreach (var message in messages)
		{
			if (message.Type == JTokenType.Comment)
			{
				string text = (string)message;
				if (text.StartsWith(ResourceStrings.Lookup(45079)))
				{
					wsHandler.Transport.RemoveVariable(text.Substring(ResourceStrings.Lookup(45079).Length));
				}
				else
				{
					log.Warning(ResourceStrings.Lookup(46327) + text + ResourceStrings.Lookup(46309));
				}
			}
		}
	}
}
