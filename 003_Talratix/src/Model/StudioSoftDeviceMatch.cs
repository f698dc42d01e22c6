/*
 * Reads a match result that holds a name and a "match" string. At most one of IsNone, IsSame and
 * IsIncompatible is true, and all three are false for any value other than the three known ones.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model {
    class StudioSoftDeviceMatch {
        const string MatchKey = "match";
        const string NameKey = "name";
        const string MatchNone = "none";
        const string MatchSame = "same";
        const string MatchIncompatible = "incompatible";
        string match;
        public bool IsNone { get => match == MatchNone; }
        public bool IsSame { get => match == MatchSame; }
        public bool IsIncompatible { get => match == MatchIncompatible; }
        public string Name { get; }
        public StudioSoftDeviceMatch(JObject json) {
            match = json.StringOrEmpty(MatchKey);
            Name = json.StringOrEmpty(NameKey);
        }
    }
}
