/*
 * Manages a user's network printer connections on Windows: it lists them, removes and re-adds
 * them, captures and releases legacy ports, and sets the default printer. Listing, adding,
 * default-printer calls and port lookups go through PrinterNativeMethods. Removals and port
 * captures are late-bound calls on the WScript.Network COM object, and registry and service work
 * goes through the injected managers. The terminal-server refresh lists the connections and skips
 * names beginning with client/. It snapshots three current-user registry keys, removes and re-adds
 * each connection, and restores the snapshots. It then hands the earlier default printer to
 * PrinterRefresh, which may restart the spooler before setting that default again.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading.Tasks;


namespace BrisaTec.ProfileUnity.Client.Module.Printer
{
    internal class PrinterModuleAction : IPrinterModuleAction
    {
        /// <summary>
        /// Collaborators set once in the constructor; every registry path below is passed to them
        /// as a full hive-qualified string.
        /// </summary>
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;
        private readonly IRegistryFileManager _registryFileManager;
        private readonly IRegistryManager _registryManager;
        private readonly IServiceManager _serviceManager;
        private readonly ISessionCounter _sessionCounter;

        public PrinterModuleAction(ILogManager logManager, IRegistryManager registryManager,
            ISessionCounter sessionCounter, IServiceManager serviceManager,
            IRegistryFileManager registryFileManager, IComputerInfo computerInfo)
        {
            _logManager = logManager;
            _registryManager = registryManager;
            _sessionCounter = sessionCounter;
            _serviceManager = serviceManager;
            _registryFileManager = registryFileManager;
            _computerInfo = computerInfo;
        }

        [Log]
        public virtual void PrinterRefreshTerminalServer(bool optionRestartSpooler,
            bool optionReinstallPrinters,
            int maxAttemptsToAdd,
            int waitBetweenRetriesInMs)
        {
            // With re-install off the method returns before listing anything, so
            // optionRestartSpooler is ignored as well and PrinterRefresh is not reached from here.
            if (!optionReinstallPrinters)
            {
                _logManager.WriteDebug("optionReinstallPrinters is false, done");
                return;
            }


            // Only connection printers are listed, and the same list-and-log step is repeated in
            // RemoveAllPrinters, DoesPrinterExist and LogPrinters.
            var printerInfo = PrinterNativeMethods.EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS, _logManager);
            if (printerInfo.Length > 0)
            {
                _logManager.WriteDebug("printers found:");
                foreach (var p in printerInfo)
                    _logManager.WriteDebug("   " + p.pPrinterName + " " + p.pServerName + " " + p.pShareName);
            }

            var printers = printerInfo
                .Select(x => x.pPrinterName)
                .ToList();

            // The prefix test is case-insensitive, so 'Client/Lab' and 'CLIENT/x' are both kept
            // out of the remove/re-add cycle.
            if (printers.Any(x => x.ToLowerInvariant().StartsWith("client/")))
            {
                _logManager.WriteDebug("skipping printers that start with 'Client/'");
                printers = printers
                    .Where(x => !x.ToLowerInvariant().StartsWith("client/"))
                    .ToList();
            }

            if (printers.Count > 0)
            {
                // Read before any removal so that the choice in effect before the refresh is the
                // one restored at the end.
                var defaultPrinter = GetDefaultPrinter();
                _logManager.WriteDebug("defaultPrinter: " + defaultPrinter);


                // Each snapshot gets its own in-memory stream that lives only for this block; a
                // stream stays empty when its key is missing, and the matching exists flag keeps
                // it from being imported later.
                using (Stream regConnectionsStream = new MemoryStream())
                using (Stream regSettingsStream = new MemoryStream())
                using (Stream regRicohStream = new MemoryStream())
                {
                    _logManager.WriteDebug("exporting registry settings...");

                    var regConnectionsExists =
                        _registryManager.HasKey("HKEY_CURRENT_USER\\Printers\\Connections", RegistryView.Default);
                    _logManager.WriteDebug("regConnectionsExists exists = " + regConnectionsExists);

                    if (regConnectionsExists)
                    {
                        _logManager.WriteDebug("exporting HKEY_CURRENT_USER\\Printers\\Connections");
                        var regConnectionsHash = "";
                        // The key is written into the stream in Lbr format; the hash that comes
                        // back is only logged.
                        _registryFileManager.Export("HKEY_CURRENT_USER\\Printers\\Connections", regConnectionsStream,
                            Format.Lbr, out regConnectionsHash);
                        _logManager.WriteDebug("   regConnectionsHash = " + regConnectionsHash);
                    }


                    var regSettingsExists =
                        _registryManager.HasKey("HKEY_CURRENT_USER\\Printers\\Settings", RegistryView.Default);
                    _logManager.WriteDebug("regSettingsExists = " + regSettingsExists);

                    if (regSettingsExists)
                    {
                        _logManager.WriteDebug("exporting HKEY_CURRENT_USER\\Printers\\Settings");
                        var regSettingsHash = "";
                        _registryFileManager.Export("HKEY_CURRENT_USER\\Printers\\Settings", regSettingsStream,
                            Format.Lbr, out regSettingsHash);
                        _logManager.WriteDebug("   regSettingsHash = " + regSettingsHash);
                    }


                    var regRicohExists =
                        _registryManager.HasKey("HKEY_CURRENT_USER\\Software\\RICOH", RegistryView.Default);
                    _logManager.WriteDebug("regRicohExists = " + regRicohExists);

                    if (regRicohExists)
                    {
                        _logManager.WriteDebug("exporting HKEY_CURRENT_USER\\Software\\RICOH");
                        var regRicohHash = "";
                        _registryFileManager.Export("HKEY_CURRENT_USER\\Software\\RICOH", regRicohStream,
                            Format.Lbr, out regRicohHash);
                        _logManager.WriteDebug("   regRicohHash = " + regRicohHash);
                    }


                    _logManager.WriteDebug("removing and readding printers...");
                    // A printer is re-added only after a successful removal, so one that
                    // RemovePrinter rejects (not UNC, not found, or a COM error) keeps its current
                    // connection; the re-add result is not checked here.
                    foreach (var printer in printers)
                    {
                        var wasRemoved = RemovePrinter(printer);
                        if (!wasRemoved)
                            _logManager.WriteDebug("printer was not removed, so will not readd");


                        if (wasRemoved)
                            InternalAddPrinter(printer, maxAttemptsToAdd, waitBetweenRetriesInMs);
                    }


                    _logManager.WriteDebug("importing registry settings...");


                    // Imports run after every re-add has finished, so the snapshot values are
                    // written over whatever the re-adds left in these keys.
                    if (regConnectionsExists)
                    {
                        _logManager.WriteDebug("importing regConnections...");
                        _registryFileManager.Import(regConnectionsStream);
                    }

                    if (regSettingsExists)
                    {
                        _logManager.WriteDebug("importing regSettings...");
                        _registryFileManager.Import(regSettingsStream);
                    }

                    if (regRicohExists)
                    {
                        _logManager.WriteDebug("importing regRicoh...");
                        _registryFileManager.Import(regRicohStream);
                    }
                }

                // Reached only when at least one printer survived the filter; the captured default
                // is passed on so PrinterRefresh reads it again only if it came back null.
                PrinterRefresh(optionRestartSpooler, defaultPrinter);
                return;
            }

            _logManager.WriteDebug("skipping PrinterRefreshTerminalServer printers.Count == 0");
        }

        [Log(Args = true)]
        public virtual void PrinterRefresh(bool optionRestartSpooler, string defaultPrinter = null)
        {
            // Only null triggers a fresh lookup; an empty string is kept and later means no
            // default is set.
            if (defaultPrinter == null)
                defaultPrinter = GetDefaultPrinter();

            var printerSpoolerRestartFeatureEnabled = PrinterSpoolerRestartFeatureEnabled();
            var isRemoteDesktopServicesRoleInstalled = _computerInfo.IsRemoteDesktopServicesRoleInstalled;

            _logManager.WriteDebug("defaultPrinter                       = " + defaultPrinter);
            _logManager.WriteDebug("optionRestartSpooler                 = " + optionRestartSpooler);
            _logManager.WriteDebug("printerSpoolerRestartFeatureEnabled  = " + printerSpoolerRestartFeatureEnabled);
            _logManager.WriteDebug("isRemoteDesktopServicesRoleInstalled = " + isRemoteDesktopServicesRoleInstalled);


            // restart the print spoolers, PUPB-3497, PCOIP Spooler Restart breaks PCOIP so created the option to hook up the Spooler Restart to a feature flag
            if (optionRestartSpooler && printerSpoolerRestartFeatureEnabled && !isRemoteDesktopServicesRoleInstalled)
            {
                // The restart needs all three conditions: the caller's option, a clear bit in
                // DisableFeature, and no Remote Desktop Services role. cpsvc, when installed, is
                // stopped before the spooler and started only after the spooler is back up.
                var isCpsvcInstalled = _serviceManager.IsInstalled("cpsvc");
                var isSpoolerInstalled = _serviceManager.IsInstalled("Spooler");
                _logManager.WriteDebug("restarting cpsvc and Spooler services...");
                _logManager.WriteDebug("isCpsvcInstalled   = " + isCpsvcInstalled);
                _logManager.WriteDebug("isSpoolerInstalled = " + isSpoolerInstalled);


                if (isCpsvcInstalled)
                    _serviceManager.Stop("cpsvc", 5000);


                // Installation is queried again here; isSpoolerInstalled above is used only for
                // logging.
                if (_serviceManager.IsInstalled("Spooler"))
                {
                    // PUPB-3411
                    var regKey = "HKEY_CURRENT_USER\\Software\\Classes\\Local Settings\\Printers";
                    // This per-user Printers key is deleted with its whole subtree before the
                    // spooler stops, so the spooler comes back without it.
                    var regKeyExists = _registryManager.HasKey(regKey, RegistryView.Default);
                    _logManager.WriteDebug(string.Format("'{0}' exists == {1}", regKey, regKeyExists));

                    if (regKeyExists)
                    {
                        _logManager.WriteDebug("deleting '" + regKey + "' before spooler restart");
                        _registryManager.DeleteSubKeyTree(regKey, RegistryView.Default);
                    }

                    // Stop and start each receive 5000 as their wait value.
                    _serviceManager.Stop("Spooler", 5000);
                    _serviceManager.Start("Spooler", 5000);
                }


                if (isCpsvcInstalled)
                    _serviceManager.Start("cpsvc", 5000);
            }
            else
            {
                _logManager.WriteDebug(
                    "will not restart cpsvc and Spooler services because either printerSpoolerRestartFeatureEnabled is false or isRemoteDesktopServicesRoleInstalled is true");
            }


            if (string.IsNullOrEmpty(defaultPrinter))
            {
                _logManager.WriteDebug("string.IsNullOrEmpty(defaultPrinter), will not (re)set default printer.");
                return;
            }


            if (IsUnc(defaultPrinter))
            {
                // For a UNC default only the text before the first comma is used, e.g.
                // '\\srv\lab,winspool,Ne01:' sets '\\srv\lab'.
                var printers = defaultPrinter.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries);
                if (printers.Length > 0)
                {
                    _logManager.WriteDebug("default printer is unc, setting default = " + printers[0]);
                    SetDefaultPrinter(printers[0]);
                    return;
                }

                _logManager.WriteWarning(
                    "default printer is unc, but printers.Length == 0, will not set default printer");
                return;
            }

            _logManager.WriteDebug("default printer is not unc, setting default = " + defaultPrinter);
            // A non-UNC default, such as a local printer name, is set exactly as given.
            SetDefaultPrinter(defaultPrinter);
        }

        [Log(Args = true)]
        public virtual void CapturePort(string printer, PrinterPortType port)
        {
            // Only UNC printers can be captured; the port is sent as its upper-cased enum name
            // without a colon, e.g. a port named Lpt1 becomes 'LPT1'.
            if (!IsUnc(printer))
            {
                _logManager.WriteWarning("printer is not unc, skipping capture");
                return;
            }


            try
            {
                // The final true asks WScript.Network to store the mapping in the user profile;
                // any failure is logged and swallowed, so callers get no signal.
                InvokeComMethod("WScript.Network", "AddPrinterConnection", port.ToString().ToUpperInvariant(), printer,
                    true);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("comm call error for AddPrinterConnection");
                _logManager.WriteWarning(e);
            }
        }

        [Log(Args = true)]
        public virtual bool RemovePrinter(string printer)
        {
            // Returns true only when the name is UNC, the printer shows up in a fresh connection
            // listing, and the COM call does not throw; PrinterRefreshTerminalServer relies on
            // this to decide whether to re-add.
            if (!IsUnc(printer))
            {
                _logManager.WriteWarning("printer is not unc, skipping remove");
                return false;
            }

            if (!DoesPrinterExist(printer))
            {
                _logManager.WriteWarning("printer does not exist, skipping remove");
                return false;
            }


            try
            {
                // The two trues are the force and update-profile flags, so the connection is
                // dropped even if it is in use and is also removed from the user profile.
                InvokeComMethod("WScript.Network", "RemovePrinterConnection", printer, true, true);
                return true;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("comm call error for RemovePrinterConnection");
                _logManager.WriteWarning(e);
                return false;
            }
        }

        [Log(Args = true)]
        public virtual void RemovePrinter(PrinterPortType port)
        {
            // Only ports that IsPortCapturedByUser reports are released, which leaves
            // client-mapped ports alone.
            if (!IsPortCapturedByUser(port))
            {
                _logManager.WriteDebug("printer port is not mapped, skipping remove");
                return;
            }


            try
            {
                // The port name is sent without a colon, the same form CapturePort uses.
                InvokeComMethod("WScript.Network", "RemovePrinterConnection", port.ToString().ToUpperInvariant(), true,
                    true);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("comm call error for RemovePrinterConnection");
                _logManager.WriteWarning(e);
            }
        }

        [Log]
        public virtual void RemoveAllPrinters()
        {
            var printerInfo = PrinterNativeMethods.EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS, _logManager);
            if (printerInfo.Length > 0)
            {
                _logManager.WriteDebug("printers found:");
                foreach (var p in printerInfo)
                    _logManager.WriteDebug("   " + p.pPrinterName + " " + p.pServerName + " " + p.pShareName);
            }

            // Filters client/ names the same way as PrinterRefreshTerminalServer, but on the raw
            // listing entries.
            if (printerInfo.Any(x => x.pPrinterName.ToLowerInvariant().StartsWith("client/")))
            {
                _logManager.WriteDebug("skipping printers that start with 'Client/'");
                printerInfo = printerInfo
                    .Where(x => !x.pPrinterName.ToLowerInvariant().StartsWith("client/"))
                    .ToArray();
            }


            // Each removal lists the printers again through DoesPrinterExist, and its result is
            // ignored, so failures show only in the log.
            foreach (var printer in printerInfo)
                if (IsUnc(printer.pPrinterName))
                    RemovePrinter(printer.pPrinterName);
                else
                    _logManager.WriteWarning("printer is not unc, will not remove, printer = " + printer.pPrinterName);
        }

        [Log]
        public virtual string GetDefaultPrinter()
        {
            var printer = PrinterNativeMethods.GetDefaultPrinter();
            _logManager.WriteDebug("defaultPrinter = " + printer);
            return printer;
        }

        [Log(Args = true)]
        public virtual bool SetDefaultPrinter(string printer)
        {
            // Only the Win10 value triggers the registry write: LegacyDefaultPrinterMode=1 keeps
            // Windows from managing the default printer itself, so the explicit choice stays;
            // other versions go straight to the native call.
            if (_computerInfo.OsVersion == OsVersion.Win10)
            {
                _logManager.WriteDebug("os is win10, so setting LegacyDefaultPrinterMode=1");
                _registryManager.SetValue(
                    @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows",
                    "LegacyDefaultPrinterMode",
                    1,
                    RegistryValueKind.DWord,
                    RegistryView.Default);
            }

            return PrinterNativeMethods.SetDefaultPrinter(printer, true);
        }

        [Log(Args = true)]
        public virtual bool IsPrinterPortAssigned(PrinterPortType port)
        {
            // Ports are compared in the form stored by the spooler, e.g. a port named Lpt1 is
            // looked for as 'LPT1:'.
            var capturePort = port.ToString().ToUpperInvariant() + ":";

            var result = false;
            Retry.Action(_logManager, 10, 500, true,
                () =>
                {
                    // Cleared at the start of every pass so the value returned reflects only the
                    // last pass Retry ran.
                    result = false;
                    foreach (var subKey in _registryManager.GetSubKeys(
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers",
                        RegistryView.Default))
                    {
                        var portValue =
                            _registryManager.GetValue(
                                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\" +
                                subKey, "Port", RegistryView.Default);

                        if (portValue != null)
                        {
                            // A Port value can list several ports; 'LPT1:, COM3:' is split on
                            // commas, trimmed, and matches 'LPT1:' case-insensitively.
                            if (portValue.Split(',').Any(x => x.Trim().Equals(capturePort, StringComparison.OrdinalIgnoreCase))
                            ) result = true;
                        }
                    }
                }
            );

            return result;
        }

        public virtual bool IsPortCapturedByUser(PrinterPortType port)
        {
            var portString = port.ToString().ToUpperInvariant();

            const int maxResNameTypeLen = 1024;
            // The buffer holds up to 1024 characters and its capacity is passed by reference as
            // the available length.
            var remote = new StringBuilder(maxResNameTypeLen);
            var remoteLen = remote.Capacity;
            var error = PrinterNativeMethods.WNetGetConnection(portString + ":", remote, ref remoteLen);

            // Read on every call and logged, but it only decides the result when WNetGetConnection
            // returns a non-zero error.
            var rememberedExists =
                _registryManager.HasKey(@"HKEY_CURRENT_USER\Network\" + portString, RegistryView.Default);

            _logManager.WriteDebug("WNetGetConnection " + portString + " error = " + error + ", remote = " + remote +
                                   ", remembered = " + rememberedExists);
            if (error != 0)
                return rememberedExists; // this indicates it was mapped by the user in the not persistent mode in Windows Explorer Map Network Drive dialog
            if (remote.ToString().StartsWith(@"\\client\", StringComparison.OrdinalIgnoreCase))
            {
                _logManager.WriteDebug("printer port is a Citrix client port");
                return false; // this is a client mapped port
            }

            // Any other live mapping, e.g. '\\srv\lab', counts as captured by the user.
            return true;
        }

        public bool IsUnc(string printer)
        {
            // Only a leading double backslash is checked, so '\\x' qualifies and 'srv\lab' does
            // not; null and empty give false.
            return !string.IsNullOrEmpty(printer) && printer.StartsWith(@"\\");
        }

        [Log(Args = true)]
        public virtual bool AddPrinter(string printer, int connectTimeoutInMs, int maxAttemptsToAdd,
            int waitBetweenRetriesInMs)
        {
            // The add with its retries runs under connectTimeoutInMs through
            // Parallel.RunWithTimeout; what is logged and returned is whatever it hands back in
            // value.
            Parallel.RunWithTimeout(() => InternalAddPrinter(printer, maxAttemptsToAdd, waitBetweenRetriesInMs),
                connectTimeoutInMs, out var value);
            _logManager.WriteDebug("add printer result = " + value);
            return value;
        }

        [Log(Args = true)]
        public virtual bool DoesPrinterExist(string printer)
        {
            // Empty input returns before any listing is made.
            if (string.IsNullOrEmpty(printer)) return false;


            var printerInfo = PrinterNativeMethods.EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS, _logManager);
            if (printerInfo.Length > 0)
            {
                _logManager.WriteDebug("printers found:");
                foreach (var p in printerInfo)
                    _logManager.WriteDebug("   " + p.pPrinterName + " " + p.pServerName + " " + p.pShareName);
            }


            foreach (var p in printerInfo)
            {
                // name match (normal case)
                if (!string.IsNullOrEmpty(p.pPrinterName) &&
                    p.pPrinterName.ToLowerInvariant() == printer.ToLowerInvariant())
                {
                    _logManager.WriteDebug("printer exists (name match)");
                    return true;
                }


                // serverName, shareName match (weird hostname case, PUPB-3665)
                GetPrinterServerAndShare(printer, out var server, out var share);
                // Fallback match on server and share parsed from the requested name: '\\srv\lab'
                // matches an entry whose pServerName is 'SRV' and pShareName is 'LAB', even if its
                // printer name differs; pServerName is compared as listed.
                if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(p.pServerName) &&
                    server.ToLowerInvariant() == p.pServerName.ToLowerInvariant() &&
                    !string.IsNullOrEmpty(share) && !string.IsNullOrEmpty(p.pShareName) &&
                    share.ToLowerInvariant() == p.pShareName.ToLowerInvariant())
                {
                    _logManager.WriteDebug("printer exists (server,share match)");
                    return true;
                }
            }


            _logManager.WriteDebug("printer does not exist");
            return false;
        }

        [Log]
        public virtual void LogPrinters()
        {
            var printerInfo = PrinterNativeMethods.EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_CONNECTIONS, _logManager);
            // With no connections a single empty debug line is written.
            if (printerInfo.Length > 0)
                foreach (var printer in printerInfo)
                    _logManager.WriteDebug("name:" + printer.pPrinterName + " servername:" + printer.pServerName +
                                           " sharename:" + printer.pShareName);
            else
                _logManager.WriteDebug("");
        }


        ///////////////
        // Protected //
        ///////////////
        [Log(Args = true)]
        protected virtual bool InternalAddPrinter(string printer, int maxAttemptsToAdd, int waitBetweenRetriesInMs)
        {
            // With exactly one attempt there is one try and no sleep. Any other count goes through
            // the loop, which always tries once, so zero or a negative count also gives a single
            // attempt.
            if (maxAttemptsToAdd == 1)
            {
                if (PrinterNativeMethods.AddPrinterConnection(printer)) return true;
            }
            else
            {
                var attempt = 0;
                do
                {
                    // Success returns at once; only failures reach the error lookup and the wait.
                    if (PrinterNativeMethods.AddPrinterConnection(printer)) return true;

                    string lastWin32Error;
                    try
                    {
                        // The last Win32 error is turned into a message only for the log; if
                        // building it throws, a fixed text is logged instead.
                        lastWin32Error = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                    }
                    catch
                    {
                        lastWin32Error = "error getting message";
                    }

                    // A non-positive wait becomes 500 ms. The sleep follows every failure,
                    // including the last: three attempts with 1000 ms give three tries and about
                    // three seconds of sleep.
                    Thread.Sleep(waitBetweenRetriesInMs <= 0 ? 500 : waitBetweenRetriesInMs);
                    attempt++;
                    _logManager.WriteDebug(
                        "attempt " + attempt + " failed to add printer message was: " + lastWin32Error);
                } while (attempt < maxAttemptsToAdd);
            }


            return false;
        }

        [Log(Args = true)]
        protected virtual bool InternalAddPrinterWithExistsCheck(string printer, int maxAttemptsToAdd,
            int waitBetweenRetriesInMs)
        {
            // Polling starts only after a successful add; a failed add returns false without
            // checking whether the printer exists.
            if (!InternalAddPrinter(printer, maxAttemptsToAdd, waitBetweenRetriesInMs)) return false;

            var attempt = 0;
            // Two limits apply, whichever ends first: maxAttemptsToAdd checks, or the 120-second
            // deadline, which is tested only after a miss and before sleeping.
            var giveUpAfter = DateTime.Now.AddSeconds(120);
            do
            {
                attempt++;
                if (DoesPrinterExist(printer))
                {
                    _logManager.WriteDebug("found printer on attempt " + attempt);
                    return true;
                }

                _logManager.WriteDebug("check for printer exists attempt " + attempt +
                                       ", did not ?yet? find printer");

                // With 5 attempts and a 1000 ms wait the count ends it after 5 checks, about 4
                // seconds; the deadline only matters for long waits or slow listings.
                if (giveUpAfter < DateTime.Now)
                {
                    _logManager.WriteDebug("gave up waiting for printer to show up after 120+ seconds");
                    return false;
                }

                Thread.Sleep(waitBetweenRetriesInMs <= 0 ? 500 : waitBetweenRetriesInMs);
            } while (attempt < maxAttemptsToAdd);


            return false;
        }

        [Log(Args = true)]
        protected virtual bool WaitForPrinter(string printer, int maxAttemptsToAdd, int waitBetweenRetriesInMs)
        {
            // The same polling as InternalAddPrinterWithExistsCheck, but with no add before it; a
            // count of zero still gives one check.
            var attempt = 0;
            var giveUpAfter = DateTime.Now.AddSeconds(120);
            do
            {
                attempt++;
                if (DoesPrinterExist(printer))
                {
                    _logManager.WriteDebug("found printer on attempt " + attempt);
                    return true;
                }

                _logManager.WriteDebug("check for printer exists attempt " + attempt +
                                       ", did not ?yet? find printer");

                if (giveUpAfter < DateTime.Now)
                {
                    _logManager.WriteDebug("gave up waiting for printer to show up after 120+ seconds");
                    return false;
                }

                Thread.Sleep(waitBetweenRetriesInMs <= 0 ? 500 : waitBetweenRetriesInMs);
            } while (attempt < maxAttemptsToAdd);


            return false;
        }


        private bool PrinterSpoolerRestartFeatureEnabled()
        {
            // PUPB-3497, PCOIP Spooler Restart breaks PCOIP so created the option to hook up the Spooler Restart to a feature flag
            var disableFeature = _registryManager.GetValue(@"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity",
                "DisableFeature", RegistryView.Default);
            // A missing or empty value leaves the restart enabled.
            if (string.IsNullOrEmpty(disableFeature))
                return true;

            // The value must be a decimal integer; '6' gives 6 & 4 = 4 and disables the restart,
            // while '3' gives 0 and keeps it enabled.
            return (long.Parse(disableFeature) & 4) !=
                   4; // disable feature flag 4 is for disable spooler restart from printer refresh
        }

        internal void GetPrinterServerAndShare(string printer, out string server, out string share)
        {
            server = null;
            share = null;

            // Non-UNC or too-short input leaves both outputs null; '\\' alone is rejected by the
            // length check.
            if (string.IsNullOrEmpty(printer) || !IsUnc(printer) || printer.Length < 3) return;

            // Drops the leading double backslash, so '\\srv\lab' becomes 'srv\lab'.
            var noServerNameSigh = printer.Substring(2);


            // Only the first backslash splits the two parts: 'srv\lab' gives server 'srv' and
            // share 'lab', 'srv\a\b' gives share 'a\b', and 'srv' alone gives server 'srv' with a
            // null share.
            var firstSlashIndex = noServerNameSigh.IndexOf(@"\", StringComparison.Ordinal);
            if (firstSlashIndex < 0)
            {
                server = noServerNameSigh;
                return;
            }

            server = noServerNameSigh.Substring(0, firstSlashIndex);
            share = noServerNameSigh.Substring(firstSlashIndex + 1);
        }

        private static void InvokeComMethod(string progId, string methodName, params object[] args)
        {
            // The ProgID is resolved and a new COM instance is created on every call; any failure
            // reaches the caller as an exception, which each public caller logs and swallows.
            var type = Type.GetTypeFromProgID(progId);
            var instance = Activator.CreateInstance(type);
            type.InvokeMember(methodName, BindingFlags.InvokeMethod, null, instance, args);
        }
    }
}
