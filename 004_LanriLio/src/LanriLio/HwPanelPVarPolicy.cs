using System;
using Newtonsoft.Json;

namespace LanriLio
{
	/// <summary>
	/// Per-variable update policy. Null Enable or IntervalMs means not set, and such fields are
	/// dropped when parsed with NullValueHandling.Ignore.
	/// </summary>
	class HwPanelPVarPolicy : ICloneable
	{
		[JsonProperty("enable")]
		public bool? Enable { get; set; } = null;
		[JsonProperty("intervalMs")]
		public uint? IntervalMs { get; set; } = null;

		/// <summary>
		/// This is not serialized. It holds the time of the last update, in milliseconds, with 0
		/// after a reset.
		/// </summary>
		private long lastUpdateMs;

		public void SetLastUpdateMs(long lastUpdateMs)
		{
			this.lastUpdateMs = lastUpdateMs;
		}

		public long GetLastUpdateMs()
		{
			return lastUpdateMs;
		}

		public void ResetLastUpdateMs()
		{
			lastUpdateMs = 0;
		}

		/// <summary>
		/// A shallow copy, which is enough because every field is a value type.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
