/*
 * Read-only log settings: folder, file name, level and a precomputed full file path, each a
 * nullable string.
 */
#nullable enable
using lw.log;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.FlexApp.Systray
{
    public interface ISettingsManager
    {
        string? LogPath { get; }
        string? LogName { get; }
        string? LogLevel { get; }
        string? LogFileNameAndPathCalculated { get; }
    }
}
