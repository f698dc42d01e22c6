/*
 * Describes one function of a library definition. Json.NET can fill it through the attributed
 * fields and the parameterless constructor, or the JObject constructor can copy the values by
 * hand.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Talratix.Model
{
    [Obfuscation(Exclude = true, Feature = "renaming")]
    class FunctionDef
    {
        [JsonProperty("desc")]
        public readonly String desc;

        [JsonProperty("label")]
        public readonly String label;

        [JsonProperty("returnType")]
        public readonly String returnType;

        [JsonProperty("args")]
        public readonly List<JObject> args = new List<JObject>();

        [JsonConstructor]
        public FunctionDef() { }

        /// <summary>
        /// Each entry of "args" is kept as a raw JObject; Children&lt;JObject&gt; skips elements
        /// that are not objects, and a missing "args" key leaves the list empty.
        /// </summary>
        public FunctionDef(JObject funcs)
        {
            desc = funcs.StringOrEmpty("desc");
            label = funcs.StringOrEmpty("label");
            returnType = funcs.StringOrEmpty("returnType");
            if (funcs["args"] == null)
            {
                return;
            }
            foreach (var argument in funcs["args"].Children<JObject>())
            {
                args.Add(argument);
            }
        }
    }
}
