/*
 * Parses one protocol controller from its id and JSON. It keeps the name and a status string that
 * defaults to inactive, and the status alone drives the reachability and current flags.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp.Extensions;

namespace Talratix.Model
{
    internal class HomeProtocolController
    {
        private const string NameKey = "name";
        private const string StatusKey = "status";

        public const string StatusInactive = "inactive";
        public const string StatusActive = "active";
        public const string StatusConfigured = "configured";

        public string Id { get; private set; }

        public string Name { get; private set; }

        public string Status { get; private set; }

        private bool IsInactive => Status == StatusInactive;
        private bool IsActive => Status == StatusActive;
        private bool IsConfigured => Status == StatusConfigured;

        /// <summary>
        /// Only a configured controller counts as unreachable; inactive, active and any unknown
        /// status are all reachable.
        /// </summary>
        public bool IsReachable => Status != StatusConfigured;

        /// <summary>
        /// Active or configured marks the controller that HomeProtocol picks as its current one.
        /// </summary>
        public bool IsCurrent => IsActive || IsConfigured;
       
        public HomeProtocolController(string id, JObject data)
        {
            FromJson(id, data);
        }      

        public void FromJson(string id, JObject data)
        {
            Id = id;

            Name = data.StringOrEmpty(NameKey);
            Status = data.StringOrDefault(StatusKey, StatusInactive);
        }
    }
}
