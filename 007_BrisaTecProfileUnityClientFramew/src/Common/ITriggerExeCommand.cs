/*
 * Declares file-extension and browser association calls, plus helpers that build or run a program
 * with raised or lowered rights, either waiting or asynchronously.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface ITriggerExeCommand
    {
        void AssociateFileExtension(string extension, string progId);
        void AssociateBrowser(string progId);

        /// <summary>
        /// Both Build methods take the program and its arguments by ref, so the caller's own
        /// variables are overwritten with the rebuilt command and must be read back after the call.
        /// </summary>
        void BuildElevateCommand(ref string fileNameAndPath, ref string arguments, bool useAsyncFlag = false, string logPath = null);
        void BuildDeelevateCommand(ref string fileNameAndPath, ref string arguments, bool useAsyncFlag = false, string logPath = null);

        void RunElevated(string fileNameAndPath, string arguments);
        void RunElevatedAsync(string fileNameAndPath, string arguments, bool useAsyncFlag = false);
        void RunDeelevated(string fileNameAndPath, string arguments);
        /// <summary>
        /// Unlike RunElevatedAsync, useAsyncFlag has no default here, so every caller must pass it.
        /// </summary>
        void RunDeelevatedAsync(string fileNameAndPath, string arguments, bool useAsyncFlag);
    }
}
