/*
 * Single Wait call taking no arguments and returning a bool.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    internal interface IWaitForClientExeToFinish
    {
        bool Wait();
    }
}
