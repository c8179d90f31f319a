/*
 * Logs a sequence of argument strings together with a configuration manager object.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
    public interface ILogDebuggingInfo
    {
        void Log(IEnumerable<string> args, object configurationManager);
    }
}
