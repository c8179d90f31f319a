/*
 * Defines the data shapes for FlexApp registry diagnostics. TopLevelParsedJson, MatchingKey and
 * Value map JSON fields by name through Newtonsoft JsonProperty attributes, so they can be filled
 * by deserialization. Output, RegistryEntry, FlattenedOutput and ReportEntry hold registry key,
 * value-name and data text tagged with a product name, either one entry at a time, as a list, or
 * grouped in a dictionary.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.FlexApp;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.FlexApp
{
    public class MatchingKey
    {
        public MatchingKey()
        {
            // When the JSON has no such field, these empty lists stay in place, so readers see
            // empty collections instead of null.
            AllowedSessions = new List<int>();
            MatchingProducts = new List<string>();
            Values = new List<Value>();
        }

        [JsonProperty("AllowedSessions")]
        public List<int> AllowedSessions { get; set; }

        [JsonProperty("CapDirectory")]
        public string CapDirectory { get; set; }

        [JsonProperty("CapIndex")]
        public int CapIndex { get; set; }

        [JsonProperty("CapInfo")]
        public CapInfo CapInfo { get; set; }

        [JsonProperty("Path")]
        public string Path { get; set; }

        [JsonProperty("MatchingProducts")]
        public List<string> MatchingProducts { get; set; }

        /// <summary>
        /// This count is read as given and is not computed from Values, so the two can disagree.
        /// </summary>
        [JsonProperty("ValueCount")]
        public int ValueCount { get; set; }

        [JsonProperty("Values")]
        public List<Value> Values { get; set; }
    }

    public class Output
    {
        public string Product { get; set; }
        public RegistryEntry Entry { get; set; }
    }

    public class RegistryEntry
    {
        public string Key { get; set; }
        public string ValueName { get; set; }
        public string Data { get; set; }
    }

    public class FlattenedOutput
    {
        public string Product { get; set; }
        public List<RegistryEntry> Entries { get; set; }
    }

    public class ReportEntry
    {
        public string Product { get; set; }
        /// <summary>
        /// Each string key groups its own list of registry entries under the one product.
        /// </summary>
        public Dictionary<string, List<RegistryEntry>> Entries { get; set; }
    }

    public class TopLevelParsedJson
    {
        /// <summary>
        /// This list has no constructor default, so it stays null when the JSON has no MatchingKeys
        /// field.
        /// </summary>
        [JsonProperty("MatchingKeys")]
        public List<MatchingKey> MatchingKeys { get; set; }
    }

    public class Value
    {
        [JsonProperty("AlternateValues")]
        public List<object> AlternateValues { get; set; }

        [JsonProperty("CapIndex")]
        public int CapIndex { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft stores a primitive or a JToken, such as a JObject or
        /// JArray, depending on the JSON, and callers must check the runtime type.
        /// </summary>
        [JsonProperty("Path")]
        public object Path { get; set; }

        [JsonProperty("Data")]
        public object Data { get; set; }

        [JsonProperty("DataSize")]
        public int DataSize { get; set; }

        [JsonProperty("Kind")]
        public int Kind { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }
    }
}
