/*
 * LogLevel is a flags enum whose members reuse MessageLevel's powers of two, so levels combine by
 * bitwise OR, for example Error | Warning gives 6.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
    [Flags]
    public enum LogLevel
    {
        Fatal = MessageLevel.Fatal,
        Error = MessageLevel.Error,
        Warning = MessageLevel.Warning,
        Info = MessageLevel.Info,
        Debug = MessageLevel.Debug
    }

    public enum MessageLevel
    {
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Info = 8,
        Debug = 16
    }
}
