using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PortabilityFormat
    {
        /// <summary>
        /// Zero is Unassigned, so a default value never picks V2 or V3.
        /// </summary>
        Unassigned = 0,
        V2 = 1,
        V3 = 2,
        // Members the client code names (settled from its uses).
        Extra = 3
    }
}
