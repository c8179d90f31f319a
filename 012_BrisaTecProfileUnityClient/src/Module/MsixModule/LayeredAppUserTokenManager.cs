/*
 * Keeps one empty marker file per Windows user for each package, at dataPath\packageName\<current
 * user SID>.token, and every method resolves that path through TokenFile; Count reports how many
 * such markers, from any user, sit in the package folder.
 */
using System.IO;
using System.Security.Principal;

namespace BrisaTec.ProfileUnity.Client.Module.MsixModule
{
    public class LayeredAppUserTokenManager : ILayeredAppUserTokenManager
    {
        #region Methods

        public void Create(string dataPath, string packageName)
        {
            // Writing an empty string creates the marker or truncates an existing one; the package
            // folder must already exist, as WriteAllText does not create directories.
            File.WriteAllText(TokenFile(dataPath, packageName), "");
        }

        public void Delete(string dataPath, string packageName)
        {
            var fileName = TokenFile(dataPath, packageName);
            if(File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        public bool Exists(string dataPath, string packageName)
        {
            return File.Exists(TokenFile(dataPath, packageName));
        }

        public int Count(string dataPath, string packageName)
        {
            return Directory.GetFiles(Path.GetDirectoryName(TokenFile(dataPath, packageName)), "*.token").Length;
        }

        #endregion

        #region Helpers

        private string TokenFile(string dataPath, string packageName)
        {
            var sid = new NTAccount(WindowsIdentity.GetCurrent().Name).Translate(typeof(SecurityIdentifier)).ToString();
            return Path.Combine(dataPath, packageName, sid + ".token");
        }

        #endregion
    }
}
