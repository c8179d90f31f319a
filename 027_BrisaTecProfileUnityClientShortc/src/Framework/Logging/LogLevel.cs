/*
 * Severity flags with one bit each, so levels combine with OR; Error | Warning is 0x06.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging
{
    [Flags]
    public enum LogLevel
    {
        Fatal = 0x01,
        Error = 0x02,
        Warning = 0x04,
        Info = 0x08,
        Debug = 0x10
    }
}
