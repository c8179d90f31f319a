using System;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model
{
    /// <summary>
    /// What an archive group does; the same bits as the portability rule's PortabilityActionFlag.
    /// </summary>
    [Flags]
    public enum PortabilityOperationType
    {
        None = 0,
        Save = 1,
        Restore = 2
    }
}
