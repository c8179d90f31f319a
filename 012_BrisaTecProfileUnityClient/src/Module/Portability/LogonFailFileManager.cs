using System;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
    /// <summary>
    /// Marks a failed portability restore of one configuration file (by the hash of its path) with a file in the
    /// per-user cache folder, so the logoff that follows does not save a half-restored profile.
    /// The file holds the error, when there is one.
    /// </summary>
    internal class LogonFailFileManager : ILogonFailFileManager
    {
        public void Write(Exception exception, string iniHash)
        {
            Write(iniHash, exception?.ToString() ?? "");
        }

        public void Write(string iniHash)
        {
            Write(iniHash, "");
        }

        public bool Exists(string iniHash)
        {
            return File.Exists(FileName(iniHash));
        }

        public void Delete(string iniHash)
        {
            if (Exists(iniHash))
            {
                File.Delete(FileName(iniHash));
            }
        }

        private static void Write(string iniHash, string content)
        {
            Directory.CreateDirectory(ConfigManager.CachePath());
            File.WriteAllText(FileName(iniHash), content);
        }

        private static string FileName(string iniHash)
        {
            return Path.Combine(ConfigManager.CachePath(), iniHash + ".logonfail");
        }
    }
}
