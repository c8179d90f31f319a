/*
 * Lists client run modes as power-of-two flags, so modes combine with bitwise OR: for example,
 * Logon | Trigger is 18, and Unknown = 0 means no flag is set.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    [Flags]
    public enum ConfigurationMode
    {
        Unassigned = 1,
        Logon = 2,
        Logoff = 4,
        Postflight = 8,
        Trigger = 16,
        // Members the client code names (settled from its uses).
        Unknown = 0,
        AutodetectPortability = 32,
        GPOConfigure = 64,
        GPOLogOff = 128,
        Learn = 256,
        Save = 512,
        Support = 1024,
        UserLogonPush = 2048
    }
}
