/*
 * Deploys a start menu add-on from a zip through the ZipDeploymentManager base, but only on the
 * Windows 8, 8.1, Server 2012 and Server 2012 R2 versions that ComputerInfo reports. Its
 * pre-deploy hook unregisters any helper COM DLLs already present. Its post-deploy hook moves the
 * files for the OS bitness out of the 64-Bit and 32-Bit subfolders into the destination root,
 * deletes those subfolders, records the destination in the registry and registers the helpers with
 * regsvr32. Reversal unregisters the helpers, deletes the registry key and kills explorer. The
 * deploy hooks act only when InstallStartMenu is at least Install; the reversal hook has no such
 * check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ninject;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Startup.Base;

// ReSharper disable ExplicitCallerInfoArgument

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal class StartMenuManager : ZipDeploymentManager, IStartMenuManager
    {
        private const string Name = "StartMenuManager";

        internal const string SubFolderName = "Start Menu";
        internal const string ZipFileName = "lwlstartmenu.zip";

        private readonly ICommandLineManager _commandLineManager;
        private readonly IRegistryManager _registryManager;

        public StartMenuManager(
            IComputerInfo computerInfo,
            IFileManager fileManager,
            IWin32FileManager win32FileManager,
            IDirectoryManager directoryManager,
            IConfigurationManager configurationManager,
            ILogManager logManager,
            ICompressionManager compressionManager,
            IRegistryManager registryManager,
            ICommandLineManager commandLineManager
        )
            : base(
                computerInfo,
                fileManager,
                win32FileManager,
                directoryManager,
                configurationManager,
                logManager,
                compressionManager
            )
        {
            _registryManager = registryManager;
            _commandLineManager = commandLineManager;
        }


        public bool Deploy()
        {
            var osVersion = ComputerInfo.OsVersion;
            // Any other OsVersion value, earlier or later, returns false without touching the
            // destination.
            if (osVersion == OsVersion.Win8 ||
                osVersion == OsVersion.Win8p1 ||
                osVersion == OsVersion.Win2012 ||
                osVersion == OsVersion.Win2012R2)
            {
                // The package is versioned with the ClientDotNet version settings rather than
                // settings of its own.
                return Deploy(Name,
                              ConfigurationManager.ClientDotNetVersion,
                              ConfigurationManager.ClientDotNetVersionFileName,
                              SubFolderName,
                              ZipFileName,
                              ConfigurationManager.InstallStartMenu);
            }

            LogManager.WriteDebug("skipping deploy of start menu manager, wrong os");
            return false;
        }

        public void ReverseDeploy()
        {
            ReverseDeploy(Name, SubFolderName);
        }


        protected override void PreDeployWork()
        {
            if (!ConfigurationManager.InstallStartMenu.AtLeast(InstallFlag.Install))
            {
                return;
            }

            // The false argument unregisters helpers left by an earlier install. RegisterComDll
            // skips absent files, so a first install does nothing here.
            RegisterComDll(Path.Combine(DestinationPath, @"BRISATECStartMenuHelper32.dll"), false);
            if (ComputerInfo.Is64BitOperatingSystem)
            {
                RegisterComDll(Path.Combine(DestinationPath, @"BRISATECStartMenuHelper64.dll"), false);
            }
        }


        protected override void PostDeployWork()
        {
            if (!ConfigurationManager.InstallStartMenu.AtLeast(InstallFlag.Install))
            {
                return;
            }

            var path64 = Path.Combine(DestinationPath, "64-Bit");
            var path32 = Path.Combine(DestinationPath, "32-Bit");

            if (ComputerInfo.Is64BitOperatingSystem)
            {
                LogManager.WriteDebug("Copying 64 bit files");

                // A 64-bit OS keeps the 64-bit exe, DLL and helper plus the 32-bit helper, so both
                // helpers get registered below. A 32-bit OS keeps only the 32-bit set. File.Move
                // throws if a source is missing or a target already exists, which ends the method
                // before the registry and registration steps.
                File.Move(Path.Combine(path64, @"BRISATECStartMenu.exe"), Path.Combine(DestinationPath, @"BRISATECStartMenu.exe"));
                File.Move(Path.Combine(path64, @"BRISATECStartMenuDLL.dll"),
                          Path.Combine(DestinationPath, @"BRISATECStartMenuDLL.dll"));
                File.Move(Path.Combine(path64, @"BRISATECStartMenuHelper64.dll"),
                          Path.Combine(DestinationPath, @"BRISATECStartMenuHelper64.dll"));
                File.Move(Path.Combine(path32, @"BRISATECStartMenuHelper32.dll"),
                          Path.Combine(DestinationPath, @"BRISATECStartMenuHelper32.dll"));
            }
            else
            {
                LogManager.WriteDebug("Copying 32 bit files");

                File.Move(Path.Combine(path32, @"BRISATECStartMenu.exe"), Path.Combine(DestinationPath, @"BRISATECStartMenu.exe"));
                File.Move(Path.Combine(path32, @"BRISATECStartMenuDLL.dll"),
                          Path.Combine(DestinationPath, @"BRISATECStartMenuDLL.dll"));
                File.Move(Path.Combine(path32, @"BRISATECStartMenuHelper32.dll"),
                          Path.Combine(DestinationPath, @"BRISATECStartMenuHelper32.dll"));
            }

            LogManager.WriteDebug("Deleting 64 bit path");
            // Both bitness folders are deleted recursively, including files that were not moved
            // out of them.
            Directory.Delete(path64, true);
            LogManager.WriteDebug("Deleting 32 bit path");
            Directory.Delete(path32, true);

            LogManager.WriteDebug("Setting registry BRISATECStartMenu entry");
            // The stored Path ends with a backslash; for example C:\Apps\Start Menu is written as
            // C:\Apps\Start Menu\.
            _registryManager.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\BRISATECStartMenu",
                                      "Path",
                                      DestinationPath + @"\",
                                      Microsoft.Win32.RegistryValueKind.String);
            
            LogManager.WriteDebug("Registering BRISATECStartMenuHelper32.dll");
            RegisterComDll(Path.Combine(DestinationPath, @"BRISATECStartMenuHelper32.dll"), true);
            
            if (ComputerInfo.Is64BitOperatingSystem)
            {
                LogManager.WriteDebug("Registering BRISATECStartMenuHelper64.dll");
                RegisterComDll(Path.Combine(DestinationPath, @"BRISATECStartMenuHelper64.dll"), true);
            }
        }


        protected override void PreReverseDeployWork()
        {
            LogManager.WriteDebug("unregistering dlls...");
            {
                // Unregistration runs without checking InstallStartMenu, unlike the deploy hooks.
                RegisterComDll(Path.Combine(DestinationPath, @"BRISATECStartMenuHelper32.dll"), false);
                if (ComputerInfo.Is64BitOperatingSystem)
                {
                    RegisterComDll(Path.Combine(DestinationPath, @"BRISATECStartMenuHelper64.dll"), false);
                }
            }

            LogManager.WriteDebug("removing registry entries...");
            {
                _registryManager.DeleteSubKeyTree(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\BRISATECStartMenu");
            }

            try
            {
                LogManager.WriteDebug("restarting explorer...");
                {
                    // Only the first process named explorer is killed; if several are running, the
                    // rest are left alone. Any exception is logged as a warning and reversal
                    // continues.
                    Process[] processArray = Process.GetProcessesByName("explorer");
                    if (processArray.Length > 0)
                    {
                        processArray[0].Kill();
                    }
                    else
                    {
                        LogManager.WriteWarning("explorer not found");
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteWarning(@"could not kill explorer: " + ex.GetType().Name + @" " + ex.Message);
            }
            // The five second pause runs whether or not the kill succeeded.
            Thread.Sleep(5000);
        }


        private void RegisterComDll(string dllFile, bool register = true)
        {
            // If systemroot is unset, the path becomes the relative system32\regsvr32.exe and is
            // resolved against the current directory.
            string regsrv32Exe = Path.Combine(Environment.GetEnvironmentVariable("systemroot") ?? "", @"system32\regsvr32.exe");
            // regsvr32's /s suppresses dialogs and /u unregisters. The DLL path is quoted so that
            // spaces, as in Start Menu, stay part of one argument.
            string args = register ? "/s \"" + dllFile + "\"" : "/s /u \"" + dllFile + "\"";

            if (!File.Exists(dllFile))
            {
                LogManager.WriteDebug(@"StartMenuManager.RegisterComDll skipped, dll does not exit: " + dllFile);
                return;
            }
            if (!File.Exists(regsrv32Exe))
            {
                LogManager.WriteDebug(@"StartMenuManager.RegisterComDll skipped, regsvr32 does not exit: " + regsrv32Exe);
                return;
            }

            // Whatever Run returns is not used, so a failed registration does not stop the deploy.
            _commandLineManager.Run(regsrv32Exe, args);
        }
    }
}
