/*
 * Exposes a Guid value through the NewGuid property.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public interface IGuidProvider
    {
        Guid NewGuid { get; }
    }
}
