using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// Serialised as-is by Json.NET, so the property names become the JSON keys the server
    /// receives.
    /// </summary>
    class CompactVhdDataProxy
    {
        public string ProgramVersion { get; set; }
        public string CmdLineSwitches { get; set; }
        public int NumDisksCompacted { get; set; }
        public long TotalSizeBeforeCompaction { get; set; }
        public long TotalSpaceSaved { get; set; }
        public Dictionary<string, int> ErrorCounts { get; set; }
    }
}
