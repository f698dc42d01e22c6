/*
 * Reads pre-publish status from a JSON object: a missing-DApp flag, an optional vetting expiry
 * time, signature conflicts and a compile-failure flag.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
	internal class SoftDevicePrePublish
	{
		const string MissingDAppKey = "missingDApp";
		const string VettingExpiresAtKey = "vettingExpiresAt";
		const string ConflictsKey = "signatureConflicts";
		const string CompileFailureKey = "compileFailed";

		public bool IsMissingDApp { get; }

		public bool HasVettingExpiredAt { get; }

		public long VettingExpiresAt { get; }

		public JArray SignatureConflicts { get; }

		public bool CompileFailure { get; }

		public SoftDevicePrePublish(JObject json)
		{
			IsMissingDApp = json.BoolOrDefault(MissingDAppKey, false);
			// HasVettingExpiredAt records whether an expiry was given, so callers can tell an
			// absent expiry from a value of 0.
			if (!Util.IsNullOrEmpty(json[VettingExpiresAtKey]))
			{
				VettingExpiresAt = json.LongOrZero(VettingExpiresAtKey);
				HasVettingExpiredAt = true;
			}
			else
			{
				VettingExpiresAt = 0;
				HasVettingExpiredAt = false;
			}
			// SignatureConflicts stays null when the key is absent; when present, the value must
			// be a JSON array for the cast to succeed.
			if (json[ConflictsKey] != null)
			{
				SignatureConflicts = (JArray)json[ConflictsKey];
			}
			CompileFailure = json.BoolOrDefault(CompileFailureKey, false);
		}
    }
}
