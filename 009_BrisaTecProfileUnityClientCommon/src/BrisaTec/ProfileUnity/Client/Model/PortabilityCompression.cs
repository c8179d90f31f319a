using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PortabilityCompression
    {
        /// <summary>
        /// Zero is Unassigned, so a default value never selects a compression.
        /// </summary>
        Unassigned = 0,
        SmallerArchives = 1,
        FasterArchives = 2, 
        NoCompression = 3
    }
}
