using System;
using System.Runtime.InteropServices;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Refresh
{
    internal class RefreshUiElements : IRefreshUiElements
    {
        private const uint SPI_SETDESKWALLPAPER = 0x0014;
        /// <summary>
        /// This is SPIF_UPDATEINIFILE together with SPIF_SENDCHANGE: the wallpaper is written to
        /// the user profile and the change is broadcast.
        /// </summary>
        private const uint SPIF_UPDATEINIFILE_SENDCHANGE = 0x0003;
        private const uint SHCNE_ASSOCCHANGED = 0x08000000;
        /// <summary>
        /// SHCNE_ASSOCCHANGED takes SHCNF_IDLIST with both item pointers zero.
        /// </summary>
        private const uint SHCNF_IDLIST = 0x0000;
        private const uint WM_SETTINGCHANGE = 0x001A;
        private const uint SMTO_ABORTIFHUNG = 0x0002;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, string pvParam, uint fWinIni);

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessageTimeout(IntPtr windowHandle, uint msg, IntPtr wParam, string lParam,
            uint fuFlags, uint timeout, out IntPtr result);

        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;

        public RefreshUiElements(ILogManager logManager, IRegistryManager registryManager)
        {
            _logManager = logManager;
            _registryManager = registryManager;
        }

        [Log]
        public virtual void Run()
        {
            // The restored wallpaper is applied again so the desktop shows it without a new logon.
            var wallpaper = _registryManager.GetValue("HKEY_CURRENT_USER\\Control Panel\\Desktop", "Wallpaper");
            if (!string.IsNullOrEmpty(wallpaper))
            {
                _logManager.WriteDebug("applying wallpaper '" + wallpaper + "'");
                // The return value is not checked, so the notifications below run whether or not
                // this succeeds.
                SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, wallpaper, SPIF_UPDATEINIFILE_SENDCHANGE);
            }

            // The shell redraws icons and file associations, and every top-level window
            // (HWND_BROADCAST) rereads the user's settings.
            _logManager.WriteDebug("SHChangeNotify, SendMessageTimeout...");
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            // With SMTO_ABORTIFHUNG, hung windows are skipped, and each window gets at most 5000
            // ms rather than blocking the refresh indefinitely.
            SendMessageTimeout(new IntPtr(0xffff), WM_SETTINGCHANGE, IntPtr.Zero, null, SMTO_ABORTIFHUNG, 5000, out _);
        }
    }
}
