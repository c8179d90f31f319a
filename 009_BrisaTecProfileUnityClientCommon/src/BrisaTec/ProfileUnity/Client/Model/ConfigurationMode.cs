using System;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    /// <summary>
    /// Values are powers of two, so several modes can be combined; no member is zero.
    /// </summary>
    [Flags]
    public enum ConfigurationMode
    {
        Unassigned = 1,
        Logon = 2,
        Logoff = 4,
        Postflight = 8,
        Trigger = 16
    }
}
