using System;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
    /// <summary>
    /// Marks a failed portability restore of one portability rule (by its uid) with a file in the
    /// per-user cache folder, so the logoff that follows does not save a half-restored profile.
    /// The file holds the error, when there is one.
    /// </summary>
    internal class LogonFailFileManagerV2 : ILogonFailFileManagerV2
    {
        public void Write(Exception exception, string uid)
        {
            Write(uid, exception?.ToString() ?? "");
        }

        public void Write(string uid)
        {
            Write(uid, "");
        }

        public bool Exists(string uid)
        {
            return File.Exists(FileName(uid));
        }

        public void Delete(string uid)
        {
            if (Exists(uid))
            {
                File.Delete(FileName(uid));
            }
        }

        private static void Write(string uid, string content)
        {
            Directory.CreateDirectory(ConfigManager.CachePath());
            File.WriteAllText(FileName(uid), content);
        }

        private static string FileName(string uid)
        {
            return Path.Combine(ConfigManager.CachePath(), uid + ".logonfail2");
        }
    }
}
