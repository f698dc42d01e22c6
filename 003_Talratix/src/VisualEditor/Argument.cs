/*
 * Describes the JSON shape of one block argument in the visual editor's syntax definitions.
 * Newtonsoft fills the properties through their JsonProperty names, so the C# names can differ
 * from the keys. Options is a list of string lists, and accepts/excepts map to AcceptList and
 * RejectList.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System.Reflection;


namespace Talratix.VisualEditor
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    class Argument
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("options")]
        public List<List<string>> Options { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("symbolType")]
        public string SymbolType { get; set; }

        [JsonProperty("symbolAccess")]
        public string SymbolAccess { get; set; }

        [JsonProperty("accepts")]
        public List<string> AcceptList { get; set; }

        [JsonProperty("valueType")]
        public string ValueType { get; set; }

        /// <summary>
        /// Nullable, so an absent key stays null and can be told apart from an explicit zero; the
        /// same holds for MinValue and MaxValue.
        /// </summary>
        [JsonProperty("maxLength")]
        public int? MaxLength { get; set; }

        [JsonProperty("minValue")]
        public double? MinValue { get; set; }

        [JsonProperty("maxValue")]
        public double? MaxValue { get; set; }

        [JsonProperty("excepts")]
        public List<string> RejectList { get; set; }
    }
}
