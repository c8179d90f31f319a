/*
 * Contract that runs the tool for a user and SID, with a logoff switch.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    public interface IBrivoTraExe
    {
        void Run(string user, string sid, bool logoff);
    }
}
