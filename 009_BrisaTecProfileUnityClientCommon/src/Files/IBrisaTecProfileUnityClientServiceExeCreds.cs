/*
 * Contract to write a domain, user name and password to a file and read them back; Read signals
 * success through its bool result.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Files
{
    public interface IBrisaTecProfileUnityClientServiceExeCreds
    {
        void Write(string file, string domain, string username, string password);
        bool Read(string sourceDir, bool updateCache, bool chopUsername, out string domain, out string username, out string password);
    }
}
