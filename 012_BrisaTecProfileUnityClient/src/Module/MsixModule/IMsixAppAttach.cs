/*
 * Declares detecting app-attach paths and processing logon and logoff, where only logoff also
 * takes the package name.
 */
namespace BrisaTec.ProfileUnity.Client.Module.MsixModule
{
    public interface IMsixAppAttach
    {
        bool IsAppAttach(string path);
        void ProcessLogon(string finalPath);
        void ProcessLogoff(string finalPath, string packageName);
    }
}
