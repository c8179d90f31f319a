/*
 * Plain data class that Newtonsoft.Json fills by the names in its JsonProperty attributes; the
 * items of LnkFiles and StartupCommands stay untyped objects, and State stays a raw string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.FlexApp
{
    public class CapInfo
    {
        [JsonProperty("AllowedSessions")] public List<int> AllowedSessions { get; set; }

        [JsonProperty("LnkFiles")] public List<object> LnkFiles { get; set; }

        [JsonProperty("CapFilePath")] public string CapFilePath { get; set; }

        [JsonProperty("StartupCommands")] public List<object> StartupCommands { get; set; }

        [JsonProperty("State")] public string State { get; set; }
    }
}
