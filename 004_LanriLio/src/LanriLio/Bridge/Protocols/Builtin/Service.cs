/*
 * Groups a service's named variables and commands into one JSON object; each map is keyed by name
 * and omitted while null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LanriLio.Bridge.Protocols.Builtin
{
    [JsonObject(MemberSerialization.OptIn)]
    class Service
    {

        [JsonProperty(PropertyName = "pVars", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, PVar> PVars;

        [JsonProperty(PropertyName = "cmds", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, Command> Commands;
    }
}
