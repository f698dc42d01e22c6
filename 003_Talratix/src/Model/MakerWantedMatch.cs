/*
 * Parses a JSON match result into one of three cases, none, unfulfilled or existing, and fills the
 * list that belongs to that case. The "result" string picks the case, and only the array for that
 * case is read, so the other list stays empty.
 */
namespace Talratix.Model
{
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    internal class MakerWantedMatch
    {
        private const string ResultKey = "result";
        private const string UnfulfilledKey = "unfulfilled";
        private const string ExistingKey = "existing";
        private const string ResultNone = "none";
        private const string ResultUnfulfilled = "unfulfilled";
        private const string ResultExisting = "existing";

        public bool IsNone { get; }
        public bool IsUnfulfilled { get; }
        public bool IsExisting { get; }
        public List<MakerWantedRequest> Unfulfilled { get; } = new List<MakerWantedRequest>();
        public List<ShowroomDevice> Existing { get; } = new List<ShowroomDevice>();

        /// <summary>
        /// Exactly one of IsNone, IsUnfulfilled and IsExisting ends up true: any result other than
        /// "unfulfilled" or "existing", including a missing one, falls to the default case.
        /// </summary>
        public MakerWantedMatch(JObject json)
        {
            switch (json.StringOrEmpty(ResultKey))
            {
                case ResultUnfulfilled:
                    IsUnfulfilled = true;
                    // A missing key or a non-array value leaves the list empty rather than
                    // failing, but each element is cast to JObject, which throws for a non-object
                    // element.
                    if (json[UnfulfilledKey] is JArray unfulfilledRequests)
                    {
                        foreach (var jToken in unfulfilledRequests)
                        {
                            var request = jToken;
                            Unfulfilled.Add(new MakerWantedRequest((JObject)request));
                        }
                    }
                    break;
                case ResultExisting:
                    IsExisting = true;
                    if (json[ExistingKey] is JArray existingRequests)
                    {
                        foreach (var jToken in existingRequests)
                        {
                            // Example: {"result":"existing","existing":[{...},{...}]} yields
                            // IsExisting with two ShowroomDevice entries and an empty Unfulfilled
                            // list.
                            Existing.Add(new ShowroomDevice((JObject)jToken));
                        }
                    }
                    break;
                default:
                    IsNone = true;
                    break;
            }
        }
    }
}
