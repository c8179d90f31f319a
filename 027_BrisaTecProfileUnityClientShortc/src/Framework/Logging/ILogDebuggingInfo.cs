/*
 * Logs debugging details from argument strings and a configuration object passed untyped.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging
{
    public interface ILogDebuggingInfo
    {
        void Log(IEnumerable<string> args, object configurationManager);
    }
}
