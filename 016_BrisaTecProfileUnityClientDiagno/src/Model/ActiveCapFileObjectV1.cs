/*
 * Data shapes for an active cap file entry, with every list and the path initialised so a new
 * object holds no null collections. State starts as "Playing Back". StartupCommandModelV1 pairs a
 * command line with its cap file.
 */
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Model
{
    public class ActiveCapFileObjectV1
    {
        public List<int> AllowedSessions { get; set; } = new List<int>();
        public string CapFilePath { get; set; } = "";
        public List<string> LnkFiles { get; set; } = new List<string>();
        public string State { get; set; } = "Playing Back";
        public List<StartupCommandModelV1> StartupCommands { get; set; } = new List<StartupCommandModelV1>();
        public List<VirtualFsEntry> ProfileItems { get; set; } = new List<VirtualFsEntry>();
        public List<System.Tuple<string, string>> AddedMountPoints { get; set; } = new List<System.Tuple<string, string>>();
    }

    public class StartupCommandModelV1
    {
        public string CommandLine { get; set; }
        public string CapFile { get; set; }
    }
}
