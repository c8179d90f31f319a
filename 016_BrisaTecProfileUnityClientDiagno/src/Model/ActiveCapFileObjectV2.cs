/*
 * Second shape of the active cap file record. It keeps the V1 fields but replaces plain link paths
 * with LnkV2 records that carry full shortcut properties. It also adds a LinksSkipped flag,
 * product registry entries and font items. As in V1, every list and the path start initialised,
 * and State starts as "Playing Back".
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Model
{
    public class ActiveCapFileObjectV2
    {
        /// <summary>
        /// Has no initialiser, so it starts false.
        /// </summary>
        public bool LinksSkipped { get; set; }
        public List<int> AllowedSessions { get; set; } = new List<int>();
        public string CapFilePath { get; set; } = "";
        public List<LnkV2> LnkFiles { get; set; } = new List<LnkV2>();
        public string State { get; set; } = "Playing Back";
        public List<StartupCommandModelV2> StartupCommands { get; set; } = new List<StartupCommandModelV2>();
        public List<VirtualFsEntry> ProfileItems { get; set; } = new List<VirtualFsEntry>();
        public List<ProductRegistryInfoV2> ProductRegEntries { get; set; } = new List<ProductRegistryInfoV2>();
        public List<VirtualFsEntry> FontItems { get; set; } = new List<VirtualFsEntry>();
        public List<System.Tuple<string, string>> AddedMountPoints { get; set; } = new List<System.Tuple<string, string>>();
    }

    public class StartupCommandModelV2
    {
        public string CommandLine { get; set; }
        /// <summary>
        /// Holds the same two fields as StartupCommandModelV1 but is a distinct type, so lists of
        /// the two cannot be assigned to each other.
        /// </summary>
        public string CapFile { get; set; }
    }

    public class ProductRegistryInfoV2
    {
        public string ProductKeyPath { get; set; }
        public string ProductName { get; set; }
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
    }

    public class LnkV2
    {
        public string Location { get; set; }
        /// <summary>
        /// IconIndex, Hotkey and ShowCommand are kept as raw integers, with no enum mapping here.
        /// </summary>
        public int IconIndex { get; set; }
        public string IconLocation { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public int Hotkey { get; set; }
        public string Target { get; set; }
        public int ShowCommand { get; set; }
        public string WorkingDirectory { get; set; }
    }
}
