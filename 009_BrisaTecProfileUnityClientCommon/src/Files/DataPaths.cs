/*
 * Lists the client's data directories under ProgramData as unexpanded paths containing
 * %systemdrive%. Callers must pass them through Environment.ExpandEnvironmentVariables before use,
 * as the credentials reader does with Config.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Files
{
    public static class DataPaths
    {
        public const string Root = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity";
        public const string FlexAppOne = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Cache\FlexAppOne";
        public const string AppV = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Cache\APPV";
        public const string Msix = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Cache\MSIX";
        public const string Ini = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Ini";
        public const string Postflight = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Postflight";
        public const string Config = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Config";
        public const string UserDefinedScript = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Cache\UDS";
        public const string Filter = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Cache\Filter";
        public const string Temp = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Temp";

        /// <summary>
        /// Each access builds a new list, so a caller may change it without affecting others. Root
        /// itself is not included, only the directories beneath it.
        /// </summary>
        public static List<string> AllPaths => new List<string> { FlexAppOne, AppV, Msix, Ini, Postflight, Config, UserDefinedScript, Filter, Temp };

        /// <summary>
        /// This is the subset of AllPaths that lies under the Cache folder.
        /// </summary>
        public static List<string> CachePaths => new List<string> { FlexAppOne, AppV, Msix, UserDefinedScript, Filter };
    }
}
