/*
 * Holds a library definition that Json.NET deserializes. Each field is bound to the JSON key held
 * in the public constant declared next to it, so the key names have a single definition. Functions
 * starts as an empty dictionary, so it is not null when "functions" is absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Talratix.Model
{
    [Obfuscation(Exclude = true, Feature = "renaming")]
    class LibraryDef
    {
        public const String FORMAT_VERSION = "formatVersion";
        public const String API_VERSION = "APIVersion";
        public const String NAME = "name";
        public const String DESC = "desc";
        public const String SUMMARY = "summary";
        public const String FUNCTIONS = "functions";

        [JsonProperty(FORMAT_VERSION)]
        public readonly String FormatVersion;

        [JsonProperty(API_VERSION)]
        public readonly String APIVersion;

        [JsonProperty(NAME)]
        public readonly String Name;

        [JsonProperty(DESC)]
        public readonly String Desc;

        [JsonProperty(SUMMARY)]
        public readonly String Summary;

        [JsonProperty(FUNCTIONS)]
        public readonly Dictionary<String, FunctionDef> Functions = new Dictionary<string, FunctionDef>();

        [JsonConstructor]
        public LibraryDef() { }
    }
}
