/*
 * Declares ways to launch external processes, either from a file name and argument string or from
 * Command objects. Synchronous forms return an exit code, while the async forms return nothing.
 * Variants log output, capture it through out parameters, or return it. The params overloads run
 * several commands in one call.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Shell
{
    public interface ICommandLineManager
    {
        int Run(string fileNameAndPath, string arguments);

        int RunAndLogOutput(string fileName, string arguments);

        int RunAndDontLogInput(string fileName, string arguments);

        int Run(string fileName, string arguments, out string standardOutput, out string standardError, string workingDirectory = null);

        void RunAsync(string fileNameAndPath, string arguments);

        void RunAsync(string fileNameAndPath, string arguments, string workingDir);

        string RunAndOutput(object command);

        int Run(Command command);

        int RunAndLogOutput(Command command);

        void RunAsync(Command command);

        void Run(params Command[] commands);

        CommandOutput RunAndLogOutput(params Command[] commands);

        void RunAsync(params Command[] commands);
    }
}
