/*
 * Exposes the current time as a property behind an interface.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public interface IDateTimeNowProvider
    {
        DateTime Now { get; }
    }
}
