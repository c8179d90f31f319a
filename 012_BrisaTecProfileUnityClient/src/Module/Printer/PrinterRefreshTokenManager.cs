using System.IO;

namespace BrisaTec.ProfileUnity.Client.Module.Printer
{
    /// <summary>
    /// A token file in the per-user cache that says printers were mapped in this session and
    /// are due a refresh.
    /// </summary>
    internal class PrinterRefreshTokenManager : IPrinterRefreshTokenManager
    {
        private static string TokenFile
        {
            get { return Path.Combine(ConfigManager.CachePath(), "printers.refresh"); }
        }

        public void Write()
        {
            Directory.CreateDirectory(ConfigManager.CachePath());
            File.WriteAllText(TokenFile, "");
        }

        public bool Exists()
        {
            return File.Exists(TokenFile);
        }

        public void Delete()
        {
            if (Exists())
            {
                File.Delete(TokenFile);
            }
        }
    }
}
