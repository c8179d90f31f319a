/*
 * Contract with one member, Monitor, which takes no arguments.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32
{
    public interface IDetectSystemShutdown
    {
        void Monitor();
    }
}
