/*
 * Contract for logging a sequence of string arguments alongside one untyped object.
 */
namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Logging
{
    using System.Collections.Generic;

    public interface ILogDebuggingInfo
    {
        void Log(IEnumerable<string> args, object configurationManager);
    }
}
