/*
 * Builds a snapshot of the machine and user (hardware, network, OS, installed programs) into a
 * LegacyInventoryXml and writes it as an XML file named after the machine. Logon runs only if some
 * inventory's filter passes, then handles each inventory through the module error handler.
 * Depending on the action, the file goes to the inventory's upload path or to the temp folder; for
 * the reporting-server action it is posted over HTTP and then deleted. Thin apps, redirections and
 * flex apps are gathered in static lists through the static Add methods, so only entries added
 * before a report is built appear in it.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Model;
using Microsoft.Win32;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Path = System.IO.Path;
using LegacyInventory = BrisaTec.ProfileUnity.Client.Common.Model.Inventory;

namespace BrisaTec.ProfileUnity.Client.Module.Inventory
{
    internal class InventoryModule : IInventoryModule
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IRegistryManager _regManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IWmiManager _wmiManager;
        private readonly IAppPaths _appPaths;

        /// <summary>
        /// Process-wide lists shared by every instance; nothing in this class clears them, so each
        /// report built later includes every entry added so far in the process.
        /// </summary>
        private static readonly List<string> ThinApps;
        private static readonly List<RedirectionXml> Redirections;
        private static readonly List<FlexAppXml> FlexApps;

        /// <summary>
        /// Runs once before the type is first used, so the static Add methods work even before any
        /// InventoryModule has been constructed.
        /// </summary>
        static InventoryModule()
        {
            if (ThinApps == null) ThinApps = new List<string>();
            if (Redirections == null) Redirections = new List<RedirectionXml>();
            if (FlexApps == null) FlexApps = new List<FlexAppXml>();
        }

        public InventoryModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler,
            IRegistryManager regManager, IComputerInfo computerInfo, IWmiManager wmiManager, ISettingsManager settingsManager,
            ICommandLineManager commandLineManager, IAppPaths appPaths)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _regManager = regManager;
            _computerInfo = computerInfo;
            _wmiManager = wmiManager;
            _settingsManager = settingsManager;
            _commandLineManager = commandLineManager;
            _appPaths = appPaths;
        }

        public virtual void Logon(IList<LegacyInventory> inventories)
        {
            // An empty list, or one where no filter passes, does nothing; filters that pass here
            // are evaluated again per item in ProcessLogon(LegacyInventory).
            if (!ShouldLogonBePerformed(inventories))
                return;

            ProcessLogon(inventories);
        }

        public static void AddThinApp(string name, ILogManager logManager)
        {
            logManager?.WriteDebug("InventoryModule.AddThinApp " + name);

            ThinApps.Add(name);
        }

        public static void AddRedirection(string shellFolder, string currentLocation, string targetLocation, string state, ILogManager logManager)
        {
            logManager?.WriteDebug("InventoryModule.AddRedirection " + shellFolder + " " + currentLocation + " " + targetLocation + " " + state);

            Redirections.Add(new RedirectionXml
            {
                ShellFolder = shellFolder,
                CurrentLocation = currentLocation,
                TargetLocation = targetLocation,
                State = state
            });
        }

        public static void AddFlexApp(string applicationName, string installerName, ILogManager logManager)
        {
            logManager?.WriteDebug("InventoryModule.AddFlexApp " + applicationName + " " + installerName);

            FlexApps.Add(new FlexAppXml
            {
                ApplicationName = applicationName,
                InstallerName = installerName
            });
        }

        private bool ShouldLogonBePerformed(IEnumerable<LegacyInventory> inventories)
        {
            return inventories.Any(x => _filterModule.Process(x.Filter));
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<LegacyInventory> inventories)
        {
            foreach (var inv in inventories)
            {
                var inv1 = inv;
                // Each inventory runs inside the error handler, tagged with the Inventory module,
                // rather than being called directly.
                _moduleErrorHandler.Handle(Model.Module.Inventory, () => ProcessLogon(inv1));
            }
        }

        [Log]
        protected virtual void ProcessLogon(LegacyInventory inventory)
        {
            if (!_filterModule.Process(inventory.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            _logManager.WriteDebug(inventory);

            // collect the data
            var obj = new LegacyInventoryXml();
            Populate(obj);

            // write to the upload path or a local temp file
            var directory = inventory.Action == InventoryActionType.XmlFile
                ? inventory.UploadPath
                : Path.GetTempPath();

            // The file name is the machine name plus ".xml", e.g. PC01 gives PC01.xml;
            // CreateDirectory does nothing if the folder already exists, and any action other than
            // XmlFile writes to the temp folder.
            var xmlFilePath = Path.Combine(directory, _computerInfo.EnvironmentMachineName + ".xml");
            Directory.CreateDirectory(directory);

            // An earlier report with the same name is removed first, so the serializer always
            // writes a fresh file.
            if (File.Exists(xmlFilePath))
                File.Delete(xmlFilePath);

            _logManager.WriteDebug("writing file: " + xmlFilePath);
            new LegacyInventoryXmlSerializer().Serialize(obj, xmlFilePath);

            // http upload
            if (inventory.Action == InventoryActionType.ReportingServer)
            {
                var url = inventory.ServerUrl;
                if (url.EndsWith("/"))
                    url = url.Substring(0, url.Length - 1);

                // The temp file is deleted after the post whether or not the server accepted it,
                // because PostViaHttp only logs failures.
                PostViaHttp(url, xmlFilePath, inventory.Key);
                if (File.Exists(xmlFilePath))
                    File.Delete(xmlFilePath);
            }
        }

        [Log(Args = true)]
        protected virtual void PostViaHttp(string url, string file, string tkey)
        {
            var client = new RestClient(url);
            var request = new RestRequest("collector/legacy/inventory", Method.Post);
            request.AddParameter("tkey", tkey);
            request.AddFile("xml_file", file);

            var response = client.Execute(request);
            // Any status other than 200, including other 2xx codes or a failed connection, only
            // writes a warning; nothing is thrown to the caller.
            if (response.StatusCode != HttpStatusCode.OK)
                _logManager.WriteWarning($"{response.StatusCode} {response.ErrorException?.GetType().Name} {response.ErrorException?.Message} {response.Content}");
         }

        /// <summary>
        /// GDI GetDeviceCaps indices: VERTRES is the logical screen height in pixels and
        /// DESKTOPVERTRES the physical one.
        /// </summary>
        private enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
        }

        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
        public static extern int GetDeviceCaps(IntPtr hDC, int nIndex);

        private void Populate(LegacyInventoryXml obj)
        {
            // The current culture's default format with no time-zone marker; the Timestamp
            // property parses this same string back.
            obj.TimestampString = DateTime.UtcNow.ToString();
            obj.ComputerName = _computerInfo.EnvironmentMachineName;
            obj.Domain = _wmiManager.ComputerSystemDomain;
            obj.Username = _computerInfo.EnvironmentUserName;
            obj.Processor = _wmiManager.ProcessorName;
            // The WMI value is used as it stands with "kb" appended; no unit conversion happens
            // here.
            obj.Memory = _wmiManager.TotalPhysicalMemory + "kb";

            var displayRes = GetDisplayResolution();
            obj.Resolution = displayRes.Width + "x" + displayRes.Height;
            // Spaces are removed first because the resulting address is also the key for the MAC
            // address lookup on the next line.
            obj.IpAddress = _computerInfo.IpAddressXFormatted(0).Replace(" ", string.Empty);
            obj.MacAddress = _wmiManager.MacAddress(obj.IpAddress);
            obj.OperatingSystem = _computerInfo.OsVersion.ToString();
            obj.IeVersion = _regManager.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Internet Explorer", "Version", RegistryView.Default);

            // Detect Service Pack when value isn't available
            var sp = _regManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion", RegistryView.Default);
            // A missing or empty CSDVersion value is written as "No Service Pack" rather than left
            // blank.
            if (string.IsNullOrEmpty(sp)) sp = "No Service Pack";
            obj.ServicePack = sp;

            var software = ListInstalledSoftware();
            foreach (var name in software)
                obj.XmlApplications.Add(name);

            // some modules will add these lists during their execution
            obj.XmlThinApps = new List<string>(ThinApps);
            obj.XmlRedirections = new List<RedirectionXml>(Redirections);
            obj.XmlFlexApps = new List<FlexAppXml>(FlexApps);
        }

        private static List<string> ListInstalledSoftware()
        {
            var softwareInstalled = new List<string>();
            // Reads only the HKLM Uninstall key, in the process's default registry view.
            softwareInstalled.AddRange(GetInstalledProgramsFromRegistry(Microsoft.Win32.Registry.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"));

            // Programs registered under several subkeys with the same name are merged, and the
            // list is sorted with the default string comparer.
            return softwareInstalled.Distinct().OrderBy(x => x).ToList();
        }

        private static IEnumerable<string> GetInstalledProgramsFromRegistry(RegistryKey rootKey, string key)
        {
            var programs = new List<string>();

            using var uninstalledKey = rootKey.OpenSubKey(key);
            // A missing Uninstall key gives an empty list instead of an error.
            if (uninstalledKey == null) return programs;
            {
                var subkeyNames = uninstalledKey.GetSubKeyNames();

                foreach (var s in subkeyNames)
                {
                    using var subkey = uninstalledKey.OpenSubKey(s);

                    if (subkey == null) continue;
                    
                    if (!IsProgramVisible(subkey)) continue;
                    
                    // IsProgramVisible has already checked that DisplayName is a non-empty string.
                    programs.Add((string)subkey.GetValue("DisplayName"));
                }
            }

            return programs;
        }

        /// <summary>
        /// Check root key for display names
        /// </summary>
        private static bool IsProgramVisible(RegistryKey subkey)
        {
            // A program is listed only if it has a DisplayName and no ReleaseType, no
            // ParentDisplayName and no SystemComponent value; SystemComponent hides the entry
            // whatever its value, even 0.
            var displayName = (string)subkey.GetValue("DisplayName");
            var releaseType = (string)subkey.GetValue("ReleaseType");
            var systemComponent = subkey.GetValue("SystemComponent");
            var parentName = (string)subkey.GetValue("ParentDisplayName");

            return !string.IsNullOrEmpty(displayName)
                   && string.IsNullOrEmpty(releaseType)
                   && string.IsNullOrEmpty(parentName)
                   && systemComponent == null;
        }

        /// <summary>
        /// Determines the Windows DPI factor, e.g. 100%, 125%, 150%.
        /// The main monitor of a Multi-Monitor setup is the only one which counts.
        /// </summary>
        /// <param name="percentage">If false a value of 1.0, 1.25, 1.5 is returned</param>
        private static double GetWindowsScreenScalingFactor(bool percentage = true)
        {
            // A null window handle gives a Graphics object for the whole desktop, whose device
            // context is queried below.
            var graphics = Graphics.FromHwnd(IntPtr.Zero);
            var desktop = graphics.GetHdc();
            var logicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
            var physicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);

            // For example, a physical height of 1080 and a logical height of 864 give 1.25, or 125
            // with percentage set.
            var screenScalingFactor = Math.Round((double)physicalScreenHeight / logicalScreenHeight, 2);

            if (percentage == true)
            {
                screenScalingFactor = screenScalingFactor * 100;
            }

            // The device context is released before the Graphics object is disposed, as GDI+
            // requires for GetHdc.
            graphics.ReleaseHdc(desktop);
            graphics.Dispose();

            return screenScalingFactor;
        }

        private static Size GetDisplayResolution()
        {
            var scalingFactor = GetWindowsScreenScalingFactor(false);

            // The primary screen's bounds are scaled by the factor, e.g. 1536x864 at 1.25 gives
            // 1920x1080; the int casts below truncate any fraction.
            var width = Screen.PrimaryScreen.Bounds.Width * scalingFactor;
            var height = Screen.PrimaryScreen.Bounds.Height * scalingFactor;

            var size = new Size((int)width, (int)height);

            return size;
        }
    }
}
