/*
 * Contract that runs the configure tool with a given log level and log path.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    public interface IConfigureExe
    {
        void Run(string logLevel, string logPath);
    }
}
