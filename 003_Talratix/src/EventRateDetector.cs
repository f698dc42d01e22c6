/*
 * Detects events for a key that arrive too fast, using two sliding windows per key: a short burst
 * window and a longer sustained window, each a queue of tick timestamps. Exceeding either count
 * sends an EventRateExceededMessage and marks the key failed. After that, TrackEvent returns true
 * for the key without recording anything, so the message is sent once, until ClearEventList
 * forgets the key.
 */
using System;
using System.Collections.Generic;

namespace Talratix {
	class EventRateDetector {
		public bool IsEnabled { get; set; } = true;
		private long burstInterval;
		private int burstCount;
		private long sustainedInterval;
		private int sustainedCount;

		private class KeyHolder {
			public bool hasFailed;
			public Queue<long> shortBucket { get; } = new Queue<long>();
			public Queue<long> longBucket { get; } = new Queue<long>();
		}

		private Dictionary<HomeObjectKey, KeyHolder> eventList = new Dictionary<HomeObjectKey, KeyHolder>();

		public EventRateDetector(long burstInterval, int burstCount, long sustainedInterval, int sustainedCount) {
			// Intervals are given in milliseconds and stored as ticks to match DateTime.Ticks.
			this.burstInterval = burstInterval*TimeSpan.TicksPerMillisecond;
			this.sustainedInterval = sustainedInterval*TimeSpan.TicksPerMillisecond;
			this.burstCount = burstCount;
			this.sustainedCount = sustainedCount;
		}

		public bool TrackEvent(HomeObjectKey key) {
			// While disabled, nothing is recorded and every event counts as within the limits.
			if (IsEnabled) {
				if (!eventList.ContainsKey(key)) {
					eventList.Add(key, new KeyHolder());
				}
				var keyHolder = eventList[key];
				if (keyHolder.hasFailed) {
					return true;
				}
				long now = DateTime.Now.Ticks;
				keyHolder.shortBucket.Enqueue(now);
				keyHolder.longBucket.Enqueue(now);
	
				// For a non-negative interval the newest timestamp is never dropped, so Peek
				// cannot hit an empty queue. Example: burstInterval 1000 and burstCount 5 flag the
				// sixth event within one second.
				while (now - keyHolder.shortBucket.Peek() > burstInterval) {
					keyHolder.shortBucket.Dequeue();
				}
				if (keyHolder.shortBucket.Count > burstCount) {
					Message.EventRateExceededMessage.Send(key);
					keyHolder.hasFailed = true;
					return true;
				}
				
				while (now - keyHolder.longBucket.Peek() > sustainedInterval) {
					keyHolder.longBucket.Dequeue();
				}
				if (keyHolder.longBucket.Count > sustainedCount) {
					Message.EventRateExceededMessage.Send(key);
					keyHolder.hasFailed = true;
					return true;
				}			
			}
			return false;
		}

		public void ClearEventList(HomeObjectKey key) {
			if (eventList.ContainsKey(key)) {
				eventList.Remove(key);
			}
		}
	}
}
