/*
 * Declares archive file version flags and resolving which versions a configuration's archives use.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
    /// <summary>
    /// None is zero and V2 and V3 occupy separate bits, so a result can combine both, V2 | V3
    /// giving 3.
    /// </summary>
    [Flags]
    public enum PortabilityFileVersion
    {
        None = 0,
        V2 = 0b1,
        V3 = 0b10,
    }

    internal interface IVersionResolver
    {
        PortabilityFileVersion GetArchiveFilesVersion(Configuration configuration);
    }
}
