/*
 * Flag bits for configuration modes, so modes can combine; Logon|Logoff is 6.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Model
{
    [Flags]
    internal enum ConfigurationMode
    {
        Unassigned = 0x1,
        Logon = 0x2,
        Logoff = 0x4,
        Postflight = 0x8,
        Trigger = 0x10,
    }
}
