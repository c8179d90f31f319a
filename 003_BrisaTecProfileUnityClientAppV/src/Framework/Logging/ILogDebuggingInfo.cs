using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.AppV.Framework.Logging
{
    /// <summary>
    /// Contract for writing diagnostic details from arguments and a configuration source.
    /// </summary>
    public interface ILogDebuggingInfo
    {
        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="configurationManager">The configuration manager.</param>
        void Log(IEnumerable<string> args, object configurationManager);
    }
}
