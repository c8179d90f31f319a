/*
 * Builds an executable and arguments from an argument file, optionally elevated, via out
 * parameters.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    public interface IRunOnceExe
    {
        void Build(string argFile, bool elevate, out string exe, out string args);
    }
}
