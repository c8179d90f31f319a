/*
 * Severity bit flags, each a separate power of two, so levels can be combined into masks.
 */
using System;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.AppV.Framework.Logging
{
    [Flags]
    public enum LogLevel
    {
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Info = 8,
        Debug = 16
    }
}
