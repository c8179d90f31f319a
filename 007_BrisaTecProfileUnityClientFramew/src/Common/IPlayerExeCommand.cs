/*
 * Declares replay and reverse operations on a directory given as capDirectory, each with an
 * optional log path; ReverseCommand takes the same inputs as Reverse but returns a Command object
 * instead of returning nothing.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface IPlayerExeCommand
    {
        void ReplayAsync(string capDirectory, bool sessionLock, bool elevate = false, string logPath = null);
        void Reverse(string capDirectory, bool force, bool elevate = false, string logPath = null);
        Command ReverseCommand(string capDirectory, bool force, string logPath = null);
    }
}
