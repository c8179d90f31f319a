/*
 * At logon, creates or deletes Remote Desktop connection (.rdp) files in the current user's shell
 * folders for each configured RdpClient whose filter passes. Logon first checks that at least one
 * item's filter passes; ProcessLogon then hands each item to the module error handler. The
 * per-item ProcessLogon re-checks that item's filter, resolves the target folder from Explorer's
 * shell-folder registry keys, and performs Create or Delete. Create writes a file only when the
 * RDP.File connect command names mstsc.exe, and CreateRDPFile renders the item's settings as one
 * name:type:value line each. Delete clears file attributes first so read-only or hidden files can
 * be removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Model;
using Path = System.IO.Path;


namespace BrisaTec.ProfileUnity.Client.Module.RDP_Client
{
    class RDPClientModule : IRDPClientModule
    {
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly Framework.Ms.Win32.Registry.IRegistryManager _regManager;
        private readonly ISettingsManager _settingsManager;

        public RDPClientModule(ILogManager logManager,
            IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler, Framework.Ms.Win32.Registry.IRegistryManager regManager,
            ISettingsManager settingsManager)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _regManager = regManager;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// An empty list does nothing, and a null list makes Any throw ArgumentNullException.
        /// </summary>
        public virtual void Logon(IList<Client.Common.Model.RdpClient> rdps)
        {

            if (ShouldLogonBePerformed(rdps))
            {
                ProcessLogon(rdps);
            }
        }

        private bool ShouldLogonBePerformed(IEnumerable<Client.Common.Model.RdpClient> rdps)
        {
            // Any stops at the first item whose filter passes, so later items' filters may not be
            // evaluated here. Every filter is evaluated again, per item, in
            // ProcessLogon(RdpClient).
            return rdps.Any(x => _filterModule.Process(x.Filter));
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogon(IList<Client.Common.Model.RdpClient> rdps) 
        {
            _logManager.WriteInfo("IRDPClientModule.ProcessLogon start");
            for (int i = 0; i < rdps.Count; i++)
            {                
                var rdp = rdps[i];
                // Each item runs through the module error handler tagged Model.Module.RDPClient.
                // Because rdp is declared inside the loop, each closure captures its own item
                // rather than a shared loop variable.
                _moduleErrorHandler.Handle(Model.Module.RDPClient, () => ProcessLogon(rdp));                                        
            }
            _logManager.WriteInfo("IRDPClientModule.ProcessLogon end");
        }

        [Log(Args = true)]
        protected virtual void ProcessLogon(Client.Common.Model.RdpClient rdp)
        {
            // Re-checked here because the gate in Logon only proves that some item passes, not
            // this one.
            if (!_filterModule.Process(rdp.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            _logManager.WriteDebug(rdp);

            string sRegName = string.Empty;
            string sRegValue = string.Empty;

            // Maps the location to a value name under Explorer's shell-folder keys. QuickLaunchBar
            // reads AppData and has its subfolder appended below, and a location not listed leaves
            // sRegName empty.
            switch (rdp.Location)
            {
                case RdpLocationType.UserDesktop:
                    sRegName = "Desktop";
                    break;
                case RdpLocationType.UserFavorites:
                    sRegName = "Favorites";
                    break;
                case RdpLocationType.UserStartMenu:
                    sRegName = "Start Menu";
                    break;
                case RdpLocationType.UserProgramsGroup:
                    sRegName = "Programs";
                    break;
                case RdpLocationType.UserStartupGroup:
                    sRegName = "Startup";
                    break;
                case RdpLocationType.UserSendTo:
                    sRegName = "SendTo";
                    break;
                case RdpLocationType.UserQuickLaunchBar:
                    sRegName = "AppData";
                    break;
            }
            // User Shell Folders is read first, and Shell Folders only when that yields nothing or
            // an empty string. The first key can hold unexpanded paths such as
            // %USERPROFILE%\Desktop, which the expansion below turns into a full path; expanding
            // an already absolute Shell Folders path leaves it unchanged.
            if (_regManager.HasValue(
                "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\User Shell Folders",
                sRegName))
            {
                sRegValue = _regManager.GetValue(
                    "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\User Shell Folders",
                    sRegName);
            }
            if (string.IsNullOrEmpty(sRegValue))
            {
                sRegValue = _regManager.GetValue(
                    "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders", sRegName);
            }
            sRegValue = Environment.ExpandEnvironmentVariables(sRegValue);

            // For example, an AppData of <profile>\AppData\Roaming becomes
            // <profile>\AppData\Roaming\Microsoft\Internet Explorer\Quick Launch.
            if (rdp.Location == RdpLocationType.UserQuickLaunchBar)
            {
                sRegValue += "\\Microsoft\\Internet Explorer\\Quick Launch";
                _logManager.WriteDebug("Location QuickLaunch: "+sRegValue);
            }

            // Name is used unchanged as the file name, so an item named Server1 placed on the
            // desktop yields <desktop folder>\Server1.rdp. Create and Delete both act on this
            // path.
            var file = Path.Combine(sRegValue, rdp.Name + ".rdp");

            switch (rdp.Action)
            {
                case ActionType.Create:
                    // check if mstsc is default program for RDP
                    var rdpType = string.Empty;
                    // Reads the default value of the RDP.File Connect command; if that value is
                    // missing, rdpType stays empty and nothing is created. string.Contains is
                    // ordinal and case-sensitive, so only a command containing lowercase mstsc.exe
                    // passes.
                    if (_regManager.HasValue("HKEY_CLASSES_ROOT\\RDP.File\\shell\\Connect\\command", ""))
                    {
                        rdpType = _regManager.GetValue("HKEY_CLASSES_ROOT\\RDP.File\\shell\\Connect\\command", "");
                    }
                    if (rdpType.Contains("mstsc.exe"))
                    {
                        // Check to see if the file already exists, if so delete first
                        if (File.Exists(file))
                        {
                            // An existing file is left untouched unless Overwrite is set.
                            if (!rdp.Overwrite)
                            {
                                return;
                            }

                            // Deleting through DeleteFilePerm first clears the read-only
                            // attribute, which matters because both File.Delete and File.Create
                            // fail on a read-only file.
                            DeleteFilePerm(file);

                            CreateRDPFile(file, rdp);
                        }
                        else
                        {
                            CreateRDPFile(file, rdp);
                        }
                    }
                    break;
                case ActionType.Delete:
                    // Delete checks neither the mstsc association nor Overwrite; a missing file is
                    // simply skipped.
                    if (File.Exists(file))
                    {
                        DeleteFilePerm(file);
                    }
                    break;
            }
        }

        /// <summary>
        /// Each SetAttributes call re-reads the current attributes and clears only the named bits,
        /// keeping any others. The read-only bit must be off before File.Delete can remove the
        /// file.
        /// </summary>
        private void DeleteFilePerm(string filePath)
        {
            //remove the Hidden, Read-only and Archive attributes before deleting
            File.SetAttributes(filePath, File.GetAttributes(filePath) & ~FileAttributes.Hidden);

            File.SetAttributes(filePath, File.GetAttributes(filePath) & ~(FileAttributes.ReadOnly | FileAttributes.Archive));

            File.Delete(filePath);
        }

        /// <summary>
        /// Builds the .rdp text in a StringBuilder, one setting per line as name:type:value, where
        /// i marks an integer and s a string, then writes it to filePath. An enum value not matched
        /// in a switch writes no line for that setting.
        /// </summary>
        private void CreateRDPFile(string filePath, Client.Common.Model.RdpClient rdp)
        {

            var sb = new StringBuilder();

            // Common Items First
            // Window Size
            switch (rdp.DesktopSize)
            {
                // Fixed sizes use screen mode id 1 (windowed) with an explicit width and height,
                // while FullScreen and D80Percent share screen mode id 2. An unlisted size writes
                // none of the three lines.
                case RdpDesktopSizeType.D640X480:
                    sb.AppendLine("screen mode id:i:1");
                    sb.AppendLine("desktopwidth:i:640");
                    sb.AppendLine("desktopheight:i:480");
                    break;
                case RdpDesktopSizeType.D800X600:
                    sb.AppendLine("screen mode id:i:1");
                    sb.AppendLine("desktopwidth:i:800");
                    sb.AppendLine("desktopheight:i:600");
                    break;
                case RdpDesktopSizeType.D1024X768:
                    sb.AppendLine("screen mode id:i:1");
                    sb.AppendLine("desktopwidth:i:1024");
                    sb.AppendLine("desktopheight:i:768");
                    break;
                case RdpDesktopSizeType.D1280X1024:
                    sb.AppendLine("screen mode id:i:1");
                    sb.AppendLine("desktopwidth:i:1280");
                    sb.AppendLine("desktopheight:i:1024");
                    break;
                case RdpDesktopSizeType.D1600X1200:
                    sb.AppendLine("screen mode id:i:1");
                    sb.AppendLine("desktopwidth:i:1600");
                    sb.AppendLine("desktopheight:i:1200");
                    break;
                case RdpDesktopSizeType.FullScreen:
                case RdpDesktopSizeType.D80Percent:
                    // Must do 640x480 otherwise not full screen
                    sb.AppendLine("screen mode id:i:2");
                    sb.AppendLine("desktopwidth:i:640");
                    sb.AppendLine("desktopheight:i:480");
                    break;
            }

            // Color Depth
            switch (rdp.ColorDepth)
            {
                // session bpp is bits per pixel, so 256 colours maps to 8 because 2^8 = 256.
                case RdpColorDepthType.D256Colors:
                    sb.AppendLine("session bpp:i:8");
                    break;
                case RdpColorDepthType.D15Bit:
                    sb.AppendLine("session bpp:i:15");
                    break;
                case RdpColorDepthType.D16Bit:
                    sb.AppendLine("session bpp:i:16");
                    break;
                case RdpColorDepthType.D24Bit:
                    sb.AppendLine("session bpp:i:24");
                    break;
                case RdpColorDepthType.D32Bit:
                    sb.AppendLine("session bpp:i:32");
                    break;
            }

            // RDP Server
            sb.AppendLine("full address:s:" + rdp.Computer);

            // The full address line above takes Computer verbatim. Compression is always enabled,
            // whatever the item's settings.
            sb.AppendLine("compression:i:1");

            // Apply keyboard shortcuts
            switch (rdp.Keyboard)
            {
                // keyboardhook: 0 applies Windows key combinations on the local computer, 1 on the
                // remote computer, and 2 only in full screen.
                case RdpKeyboardType.Local:
                    sb.AppendLine("keyboardhook:i:0");
                    break;
                case RdpKeyboardType.Remote:
                    sb.AppendLine("keyboardhook:i:1");
                    break;
                case RdpKeyboardType.FullScreenOnly:
                    sb.AppendLine("keyboardhook:i:2");
                    break;
            }

            // Set Sound To Come
            switch (rdp.Sound)
            {
                // audiomode: 0 plays sound on this computer, 1 on the remote computer, and 2 not
                // at all.
                case RdpSoundType.Local:
                    sb.AppendLine("audiomode:i:0");
                    break;
                case RdpSoundType.Remote:
                    sb.AppendLine("audiomode:i:1");
                    break;
                case RdpSoundType.DoNotPlay:
                    sb.AppendLine("audiomode:i:2");
                    break;
            }

            // Each resource flag is tested on its own with a mask, and every setting is written
            // whether the flag is set or not. For Resources = DiskDrives | Clipboard,
            // redirectdrives and redirectclipboard get 1, the other flags get 0, and
            // devicestoredirect is left empty.
            if ((rdp.Resources & RdpResourceFlag.DiskDrives) == RdpResourceFlag.DiskDrives)
            {
                sb.AppendLine("redirectdrives:i:1");
            }
            else
            {
                sb.AppendLine("redirectdrives:i:0");
            }
            if ((rdp.Resources & RdpResourceFlag.Printers) == RdpResourceFlag.Printers)
            {
                sb.AppendLine("redirectprinters:i:1");
            }
            else
            {
                sb.AppendLine("redirectprinters:i:0");
            }
            if ((rdp.Resources & RdpResourceFlag.SerialPorts) == RdpResourceFlag.SerialPorts)
            {
                sb.AppendLine("redirectcomports:i:1");
            }
            else
            {
                sb.AppendLine("redirectcomports:i:0");
            }
            if ((rdp.Resources & RdpResourceFlag.SmartCards) == RdpResourceFlag.SmartCards)
            {
                sb.AppendLine("redirectsmartcards:i:1");
            }
            else
            {
                sb.AppendLine("redirectsmartcards:i:0");
            }
            if ((rdp.Resources & RdpResourceFlag.Clipboard) == RdpResourceFlag.Clipboard)
            {
                sb.AppendLine("redirectclipboard:i:1");
            }
            else
            {
                sb.AppendLine("redirectclipboard:i:0");
            }
            if ((rdp.Resources & RdpResourceFlag.PlugAndPlayDevices) == RdpResourceFlag.PlugAndPlayDevices)
            {
                // devicestoredirect takes a device list rather than a 0/1 flag; * redirects all
                // plug and play devices, and an empty value redirects none.
                sb.AppendLine("devicestoredirect:s:*");
            }
            else
            {
                sb.AppendLine("devicestoredirect:s:");
            }
            if ((rdp.Resources & RdpResourceFlag.WeposDevices) == RdpResourceFlag.WeposDevices)
            {
                sb.AppendLine("redirectposdevices:i:1");
            }
            else
            {
                sb.AppendLine("redirectposdevices:i:0");
            }

            // Settings Page
            if (rdp.DisplayConnectionBar)
            {
                // Both boolean options below always write a line, as 1 for true and 0 for false.
                sb.AppendLine("displayconnectionbar:i:1");
            }
            else
            {
                sb.AppendLine("displayconnectionbar:i:0");
            }

            // Reconnect if connection is dropped
            if (rdp.ReconnectOnDisconnect)
            {
                sb.AppendLine("autoreconnection enabled:i:1");
            }
            else
            {
                sb.AppendLine("autoreconnection enabled:i:0");
            }

            // Credentials
            sb.AppendLine("username:s:" + rdp.UserName);

            // Username and domain are written even when empty. A null value concatenates as an
            // empty string, leaving a key such as username:s: with no value.
            sb.AppendLine("domain:s:" + rdp.Domain);

            // Add Startup
            if (rdp.StartPrograms)
            {
                // The program path and start folder are filled only when StartPrograms is set;
                // otherwise both keys are written empty.
                sb.AppendLine("alternate shell:s:" + rdp.ProgramFullPath);
                sb.AppendLine("shell working directory:s:" + rdp.ProgramStartIn);
            }
            else
            {
                sb.AppendLine("alternate shell:s:");
                sb.AppendLine("shell working directory:s:");
            }

            // Performance
            switch (rdp.Bandwidth)
            {
                // Bandwidth presets: connection type is 1 for Modem56K, 2 for LowSpeedBroadband
                // and Broadband (whose lines are identical), 3 for Satellite, 4 for
                // HighSpeedBroadband, 5 for Wan and 6 for Lan, each with networkautodetect 0.
                // Modem28K writes neither key. Lan and Wan enable wallpaper, font smoothing,
                // composition, window drag and menu animations; Satellite and HighSpeedBroadband
                // enable only desktop composition of these; the rest disable them all. Only the
                // two modem presets disable themes.
                case RdpBandwidthType.Modem28K:

                    sb.AppendLine("disable wallpaper:i:1");
                    sb.AppendLine("disable full window drag:i:1");
                    sb.AppendLine("disable menu anims:i:1");
                    sb.AppendLine("disable themes:i:1");
                    sb.AppendLine("disable cursor setting:i:0");
                    sb.AppendLine("bitmapcachepersistenable:i:1");
                    sb.AppendLine("allow desktop composition:i:0");
                    sb.AppendLine("allow font smoothing:i:0");
                    break;
                case RdpBandwidthType.Modem56K:
                    sb.AppendLine("connection type:i:1");
                    sb.AppendLine("networkautodetect:i:0");
                    sb.AppendLine("disable wallpaper:i:1");
                    sb.AppendLine("allow font smoothing:i:0");
                    sb.AppendLine("allow desktop composition:i:0");
                    sb.AppendLine("disable full window drag:i:1");
                    sb.AppendLine("disable menu anims:i:1");
                    sb.AppendLine("disable themes:i:1");
                    sb.AppendLine("disable cursor setting:i:0");
                    sb.AppendLine("bitmapcachepersistenable:i:1");
                    break;
                case RdpBandwidthType.LowSpeedBroadband:
                    sb.AppendLine("connection type:i:2");
                    sb.AppendLine("networkautodetect:i:0");
                    sb.AppendLine("disable wallpaper:i:1");
                    sb.AppendLine("allow font smoothing:i:0");
                    sb.AppendLine("allow desktop composition:i:0");
                    sb.AppendLine("disable full window drag:i:1");
                    sb.AppendLine("disable menu anims:i:1");
                    sb.AppendLine("disable themes:i:0");
                    sb.AppendLine("disable cursor setting:i:0");
                    sb.AppendLine("bitmapcachepersistenable:i:1");
                    break;
                case RdpBandwidthType.Lan:
                    sb.AppendLine("connection type:i:6");
                    sb.AppendLine("networkautodetect:i:0");
                    sb.AppendLine("disable wallpaper:i:0");
                    sb.AppendLine("allow font smoothing:i:1");
                    sb.AppendLine("allow desktop composition:i:1");
                    sb.AppendLine("disable full window drag:i:0");
                    sb.AppendLine("disable menu anims:i:0");
                    sb.AppendLine("disable themes:i:0");
                    sb.AppendLine("disable cursor setting:i:0");
                    sb.AppendLine("bitmapcachepersistenable:i:1");
                    break;
                case RdpBandwidthType.Broadband:
                    sb.AppendLine("connection type:i:2");
                    sb.AppendLine("networkautodetect:i:0");
                    sb.AppendLine("disable wallpaper:i:1");
                    sb.AppendLine("allow font smoothing:i:0");
                    sb.AppendLine("allow desktop composition:i:0");
                    sb.AppendLine("disable full window drag:i:1");
                    sb.AppendLine("disable menu anims:i:1");
                    sb.AppendLine("disable themes:i:0");
                    sb.AppendLine("disable cursor setting:i:0");
                    sb.AppendLine("bitmapcachepersistenable:i:1");
                    break;
                case RdpBandwidthType.Satellite:
                    sb.AppendLine("connection type:i:3");
                    sb.AppendLine("networkautodetect:i:0");
                    sb.AppendLine("disable wallpaper:i:1");
                    sb.AppendLine("allow font smoothing:i:0");
                    sb.AppendLine("allow desktop composition:i:1");
                    sb.AppendLine("disable full window drag:i:1");
                    sb.AppendLine("disable menu anims:i:1");
                    sb.AppendLine("disable themes:i:0");
                    sb.AppendLine("disable cursor setting:i:0");
                    sb.AppendLine("bitmapcachepersistenable:i:1");
                    break;
                case RdpBandwidthType.HighSpeedBroadband:
                    sb.AppendLine("connection type:i:4");
                    sb.AppendLine("networkautodetect:i:0");
                    sb.AppendLine("disable wallpaper:i:1");
                    sb.AppendLine("allow font smoothing:i:0");
                    sb.AppendLine("allow desktop composition:i:1");
                    sb.AppendLine("disable full window drag:i:1");
                    sb.AppendLine("disable menu anims:i:1");
                    sb.AppendLine("disable themes:i:0");
                    sb.AppendLine("disable cursor setting:i:0");
                    sb.AppendLine("bitmapcachepersistenable:i:1");
                    break;
                case RdpBandwidthType.Wan:
                    sb.AppendLine("connection type:i:5");
                    sb.AppendLine("networkautodetect:i:0");
                    sb.AppendLine("disable wallpaper:i:0");
                    sb.AppendLine("allow font smoothing:i:1");
                    sb.AppendLine("allow desktop composition:i:1");
                    sb.AppendLine("disable full window drag:i:0");
                    sb.AppendLine("disable menu anims:i:0");
                    sb.AppendLine("disable themes:i:0");
                    sb.AppendLine("disable cursor setting:i:0");
                    sb.AppendLine("bitmapcachepersistenable:i:1");
                    break;
            }

            // The authentication level values do not follow the enum order: AlwaysConnect writes
            // 0, DisconnectOnAuthenticationFail writes 1 and WarnOnAuthenticationFail writes 2.
            switch (rdp.Authentication)
            {
                case RdpAuthenticationType.AlwaysConnect:
                    sb.AppendLine("authentication level:i:0");
                    break;
                case RdpAuthenticationType.WarnOnAuthenticationFail:
                    sb.AppendLine("authentication level:i:2");
                    break;
                case RdpAuthenticationType.DisconnectOnAuthenticationFail:
                    sb.AppendLine("authentication level:i:1");
                    break;
            }

            // With DoNotUseTsGateway or Automatic, the host name is empty, the usage method is 0
            // and the credentials source is 4; the two differ only in gatewayprofileusagemethod, 0
            // versus 1. UseTsGateway writes GatewayName, with usage method 2 when local addresses
            // bypass the gateway and 1 otherwise.
            switch (rdp.Gateway)
            {
                case RdpGatewayType.DoNotUseTsGateway:
                    sb.AppendLine("gatewayhostname:s:");
                    sb.AppendLine("gatewayusagemethod:i:0");
                    sb.AppendLine("gatewaycredentialssource:i:4");
                    sb.AppendLine("gatewayprofileusagemethod:i:0");
                    break;
                case RdpGatewayType.UseTsGateway:
                    sb.AppendLine("gatewayhostname:s:" + rdp.GatewayName);
                    if (rdp.BypassTsGatewayForLocal)
                    {
                        sb.AppendLine("gatewayusagemethod:i:2");
                    }
                    else
                    {
                        sb.AppendLine("gatewayusagemethod:i:1");
                    }
                    // The credentials source follows the logon type: Password gives 0, SmartCard 1
                    // and AskLater 4. An unlisted logon type writes no credentials line.
                    switch (rdp.Logon)
                    {
                        case RdpLogonType.SmartCard:
                            sb.AppendLine("gatewaycredentialssource:i:1");
                            break;
                        case RdpLogonType.AskLater:
                            sb.AppendLine("gatewaycredentialssource:i:4");
                            break;
                        case RdpLogonType.Password:
                            sb.AppendLine("gatewaycredentialssource:i:0");
                            break;
                    }
                    sb.AppendLine("gatewayprofileusagemethod:i:1");
                    break;
                case RdpGatewayType.Automatic:
                    sb.AppendLine("gatewayhostname:s:");
                    sb.AppendLine("gatewayusagemethod:i:0");
                    sb.AppendLine("gatewaycredentialssource:i:4");
                    sb.AppendLine("gatewayprofileusagemethod:i:1");
                    break;
            }

            _logManager.WriteDebug("Creating RDP file: " + filePath);

            // The target folder may not exist yet, for example Quick Launch; CreateDirectory also
            // creates any missing parent folders.
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            // ProcessLogon already removes an existing file before calling here, so this acts only
            // if a file is present at this point.
            if (File.Exists(filePath))
                File.Delete(filePath);

            using (FileStream fs = File.Create(filePath))
            {
                // GetBytes returns only the encoded text; the true flag affects GetPreamble, which
                // is not written, so the file holds UTF-8 without a byte order mark. AppendLine
                // ends each line with Environment.NewLine.
                byte[] title = new UTF8Encoding(true).GetBytes(sb.ToString());

                fs.Write(title, 0, title.Length);
            }
        }
    }
}
