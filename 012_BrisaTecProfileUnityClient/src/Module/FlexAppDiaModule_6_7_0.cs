/*
 * Mounts disk-image application packages for the current user at logon and reverses and removes
 * them at logoff. Logon either does the work in this process or relaunches the client in async
 * mode with a temporary copy of the ini file, then sets the JitCut config's Validate value to
 * true. In-process logon first runs the full logoff to clear leftovers, prepares hidden temp
 * folders and puts groups with JIT packages first. For each package it builds a Data object whose
 * paths all derive from the parent VHD path and its hash. On a host with the Remote Desktop
 * Services role every package is handled serially; otherwise JIT packages go serially and the rest
 * are mounted together into one bulk folder and replayed. Serial logon and each package's logoff
 * run under a global mutex named from the parent hash, and per-user token files tell logoff
 * whether another session still uses a package.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    /// Keeps no per-call state beyond the injected services, so every path and decision is
    /// recomputed from the package list, the ini hash and the group index on each logon and logoff.
    /// </summary>
    internal class FlexAppDiaModule_6_7_0 : IFlexAppDiaModule_6_7_0
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly IHashManager _hashManager;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Used only to run JIT playback at logon and to reverse it at logoff.
        /// </summary>
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        /// <summary>
        /// Replays a mounted folder at logon and reverses it at logoff, both for bulk folders and
        /// for single child mount folders.
        /// </summary>
        private readonly IPlayerExeCommand _playerExeCommand;
        private readonly IServiceManager _serviceManager;
        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// Creates a child VHD from a parent and mounts or unmounts child files, one at a time or
        /// as a set.
        /// </summary>
        private readonly IVhdExeCommand _vhdExeCommand;

        public FlexAppDiaModule_6_7_0(ILogManager logManager, IFilterModule filterModule,
            IVhdExeCommand vhdExeCommand, IPlayerExeCommand playerExeCommand, IComputerInfo computerInfo,
            ISettingsManager settingsManager, IModuleErrorHandler moduleErrorHandler,
            ICommandLineManager commandLineManager, IAppPaths appPaths, IBrisatecContainerService brisatecContainerService,
            IServiceManager serviceManager, IHashManager hashManager)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _vhdExeCommand = vhdExeCommand;
            _playerExeCommand = playerExeCommand;
            _computerInfo = computerInfo;
            _settingsManager = settingsManager;
            _moduleErrorHandler = moduleErrorHandler;
            _commandLineManager = commandLineManager;
            _appPaths = appPaths;
            _brisatecContainerService = brisatecContainerService;
            _serviceManager = serviceManager;
            _hashManager = hashManager;
        }

        #region Logon

        /// <summary>
        /// Nothing happens unless at least one group passes its filter. With AsyncModule set, the
        /// ini file named by the settings is deleted and the work runs here; otherwise the client
        /// is relaunched with /AsyncModule True, so that run takes the first branch. The JitCut
        /// Validate value is set in either case, including right after handing off to the
        /// relaunched process.
        /// </summary>
        public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                if (_settingsManager.AsyncModule)
                {
                    if (_settingsManager.AsyncModule && File.Exists(_settingsManager.Ini))
                    {
                        File.Delete(_settingsManager.Ini);
                    }
                    ProcessLogon(flexAppDias, iniFileNameAndPathHash);
                }
                else
                {
                    LaunchModuleInSeparateAsyncProcess();
                }

                SetJitCutConfig(_appPaths.JitCutExeConfig, true);
            }
        }

        #endregion Logon

        #region Logoff

        /// <summary>
        /// Logoff never relaunches; it always runs in this process once some group passes its
        /// filter.
        /// </summary>
        public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                ProcessLogoff(flexAppDias, iniFileNameAndPathHash);
            }
        }

        #endregion Logoff

        #region Common Methods

        /// <summary>
        /// An empty list returns false without touching the filter module; otherwise Any stops at
        /// the first group whose filter passes, so later filters are not evaluated here.
        /// </summary>
        private bool ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias)
        {
            if (!flexAppDias.Any())
            {
                return false;
            }

            // filter the input waiting as long as possible
            return flexAppDias.Any(x => _filterModule.Process(x.Filter));
        }

        #endregion Common Methods

        #region Logon Methods

        /// <summary>
        /// The list-level logoff runs before anything is mounted, so packages still set up from an
        /// earlier session are reversed, unmounted and deleted first. Each group is passed
        /// separately to the module error handler, both here and in the cleanup of the old temp
        /// folders.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            //this ensures that we dont have multiple packages mounted at the same time
            ProcessLogoff(flexAppDias, iniFileNameAndPathHash);

            //transition out obsolete children created by previous versions at children-vhd
            _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () =>
            {
                foreach (var folder in _appPaths.FlexAppDiaTempOld)
                {
                    if (Directory.Exists(folder))
                    {
                        HideDirectory(folder);
                    }
                }
            });

            // The root is hidden and given the Users inherit rule only when it is created here; an
            // existing root is left as it is.
            var mountRootDirectory = _appPaths.FlexAppDiaTemp;
            if (!Directory.Exists(mountRootDirectory))
            {
                _logManager.WriteDebug("creating mountRootDirectory=" + mountRootDirectory);
                Directory.CreateDirectory(mountRootDirectory);
                HideDirectory(mountRootDirectory);
            }

            //do all jitcuts first
            flexAppDias = JitCutsFirst(flexAppDias);

            // Counts positions after the JIT-first reordering; with the ini hash it names each
            // group's bulk folder, e.g. the third group uses <FlexAppDiaTempVhdMount>\<iniHash>\2.
            var index = 0;
            foreach (var flexAppDia in flexAppDias)
            {
                // Copied into a local so each delegate handed to the error handler sees its own
                // group.
                var localFlexAppDia = flexAppDia;
                _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () =>
                {
                    ProcessLogon(localFlexAppDia, iniFileNameAndPathHash, index);
                });
                index++;
            }
        }

        /// <summary>
        /// The filter is checked again per group because the list-level check only needs one group
        /// to pass. A group with a null or empty package list does nothing.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ProcessLogon(FlexAppDia flexAppDia, string iniFileNameAndPathHash, int index)
        {
            _logManager.WriteDebug("processing filters");
            if (!_filterModule.Process(flexAppDia.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            if ((flexAppDia.FlexAppPackages == null) || (flexAppDia.FlexAppPackages.Count == 0))
            {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            _logManager.WriteDebug("translating input data");
            var datas = new List<Data>();
            foreach (var flexAppDiasToFlexAppPackage in flexAppDia.FlexAppPackages)
            {
                // Every Data built from this group shares one BulkMountDir, since that path
                // depends only on the ini hash and the index.
                var data = new Data(flexAppDiasToFlexAppPackage, _hashManager, _appPaths, iniFileNameAndPathHash, index);
                datas.Add(data);
            }

            // OrderByDescending on a bool puts UseJit packages first and, being a stable sort,
            // keeps the others in their input order.
            _logManager.WriteDebug("sorting data");
            //get ready for launching packages
            datas = datas.OrderByDescending(x => x.UseJit).ToList();

            _logManager.WriteDebug("getting _computerInfo.IsRemoteDesktopServicesRoleInstalled");
            // On a Remote Desktop Services host every package, JIT or not, goes through the serial
            // path under its parent's mutex and nothing is bulk mounted; elsewhere only the
            // non-JIT ones are mounted as a set.
            var remote = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            _logManager.WriteDebug("_computerInfo.IsRemoteDesktopServicesRoleInstalled=" + remote);
            if (remote)
            {
                foreach (var data in datas)
                {
                    ProcessLogonSerially(data);
                }
            }
            else
            {
                //do all jits first
                foreach (var data in datas.Where(x => x.UseJit))
                {
                    ProcessLogonSerially(data);
                }

                //pause
                Thread.Sleep(1000);

                //do all not jitted in bulk
                var nonjitDatas = datas.Where(x => !x.UseJit);
                // The same index is passed on so the bulk folder matches the one the group's
                // logoff looks for.
                ProcessLogonForNonJitInBulk(nonjitDatas.ToList(), iniFileNameAndPathHash, index);
            }
        }

        /// <summary>
        /// Children are created first because the bulk mount needs every child file to exist. With
        /// an empty list only the loop runs and no folder is touched.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ProcessLogonForNonJitInBulk(List<Data> nonjitDatas, string iniFileNameAndPathHash,
            int index)
        {
            foreach (var data in nonjitDatas)
            {
                CreateChild(data);
            }

            if (nonjitDatas.Count > 0)
            {
                // Any previous bulk folder is deleted and recreated empty so that old content
                // cannot show up as a mount subfolder in GetMountDirs.
                if (Directory.Exists(nonjitDatas[0].BulkMountDir))
                {
                    _logManager.WriteDebug(@"Deleting bulk mount folder " + nonjitDatas[0].BulkMountDir);
                    Directory.Delete(nonjitDatas[0].BulkMountDir, true);
                }

                _logManager.WriteDebug(@"Creating bulk mount folder " + nonjitDatas[0].BulkMountDir);
                Directory.CreateDirectory(nonjitDatas[0].BulkMountDir);

                _logManager.WriteDebug("beginning mount attempts");
                // The first delegate mounts all child files into the one bulk folder in a single
                // call; the second, given to the retry helper alongside it, unmounts every child
                // in the set.
                Retry.Action(_logManager, 24, 5000, true, () =>
                    {
                        _vhdExeCommand.Mount(nonjitDatas.Select(x => x.ChildVhdFile).ToList(),
                            nonjitDatas[0].BulkMountDir);
                    },
                    () =>
                    {
                        foreach (var data in nonjitDatas)
                        {
                            _vhdExeCommand.Unmount(data.ChildVhdFile);
                        }
                    });
                _logManager.WriteDebug("completed mount attempts");

                var mountDirs = GetMountDirs(nonjitDatas[0].BulkMountDir);

                // Elevation is asked for only on a Remote Desktop Services host, and never when
                // this process runs as the account of the ProuNetClientService service.
                var elevate = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
                if (IsUserSameAsProuAsAServiceUser())
                {
                    elevate = false;
                }

                // One visible subfolder means the bulk folder itself is replayed; several mean
                // each subfolder is replayed on its own. With zero visible subfolders the else
                // branch has nothing to loop over, so nothing is replayed.
                if (mountDirs.Count == 1)
                {
                    _logManager.WriteDebug("did not find multiple subfolders under mountDiaRuleDirectory");
                    _playerExeCommand.ReplayAsync(nonjitDatas[0].BulkMountDir, elevate);
                }
                else
                {
                    _logManager.WriteDebug("found multiple subfolders under mountDiaRuleDirectory");
                    foreach (var mountDir in mountDirs)
                    {
                        _playerExeCommand.ReplayAsync(mountDir, elevate);
                    }
                }
            }
        }

        /// <summary>
        /// Looks only at immediate subfolders, drops hidden ones and any whose path contains the
        /// "!!!!!" marker, and returns full paths in the order GetDirectories gives them.
        /// </summary>
        [Log]
        protected virtual List<string> GetMountDirs(string bulkMountDir)
        {
            var mountDirs = new List<string>();
            var folders = Directory.GetDirectories(bulkMountDir);
            foreach (var folder in folders)
            {
                var directory = new DirectoryInfo(folder);
                if ((directory.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    _logManager.WriteDebug("skipping folder, folder is hidden.  folder = " + folder);
                    continue;
                }

                if (folder.Contains("!!!!!"))
                {
                    _logManager.WriteDebug("skipping folder, folder contains !!!!!.  folder = " + folder);
                    continue;
                }

                mountDirs.Add(folder);
            }

            return mountDirs;
        }

        /// <summary>
        /// The existence of ChildMountDir is the only sign that the package is already set up;
        /// because the path comes from the parent hash alone, that sign is shared by every session
        /// on the machine.
        /// </summary>
        [Log]
        protected virtual void CreateChild(Data data)
        {
            _logManager.WriteDebug("   ChildVhdFile = " + data.ChildVhdFile);
            _logManager.WriteDebug("   ChildVhdDir  = " + data.ChildVhdDir);

            if (!Directory.Exists(data.ChildMountDir))
            {
                _logManager.WriteDebug("   ChildMountDir does not exist, app is not already installed");

                //create child
                _logManager.WriteDebug("   creating child vhd");
                // ChildVhdDir is wiped before the child is created, which also removes any token
                // files left in it.
                if (Directory.Exists(data.ChildVhdDir))
                {
                    Directory.Delete(data.ChildVhdDir, true);
                }

                Directory.CreateDirectory(data.ChildVhdDir);
                Retry.Action(_logManager, 25, 5000, true, () =>
                {
                    _vhdExeCommand.CreateChild(data.ParentVhdFile, data.ChildVhdFile);
                }, null);

                //create dir
                _logManager.WriteDebug("   creating child mount dir");
                // The mount folder is created last, so if child creation throws, no mount folder
                // is left and the next call starts again from scratch.
                Directory.CreateDirectory(data.ChildMountDir);
            }
            else
            {
                _logManager.WriteDebug("   app is already installed, no need to create child vhd or child mount dir");
            }
        }

        [Log]
        protected virtual void ProcessLogonSerially(Data data)
        {
            //packages that share the same parent vhd must not be mounted or placed on top of each other at the same time.
            //there is no outside coordination for this, so a global lock per parent vhd keeps the work on the same
            //parent vhd from overlapping on this machine
            MutexUtil.MutexLock("Global\\flexappdia-" + data.ParentVhdMd5, 300000, _logManager,
                () =>
                {
                    // Read before CreateChild makes the folder, so it records whether the package
                    // was set up before this call; the mount below is skipped when it was.
                    var childMount = Directory.Exists(data.ChildMountDir);

                    //the child mount dir must exist
                    //if it does not we need to create it here
                    CreateChild(data);

                    //pause
                    Thread.Sleep(1000);
                    PackageXml packageXml;
                    // With logon true, JIT also needs an empty ChildMountDir. A folder CreateChild
                    // has just made is empty, so JIT is allowed; one that already holds mounted
                    // content is not, so the package is replayed from the existing mount instead.
                    var jit = UseJit(data, true, out packageXml);

                    var elevate = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
                    if (IsUserSameAsProuAsAServiceUser())
                    {
                        elevate = false;
                    }

                    if (jit)
                    {
                        //note that the jit methods do not mount the child vhd
                        //jitted packages cannot run against the child like the old school packages do
                        var id = Process.GetCurrentProcess().SessionId;
                        if (!elevate)
                        {
                            id = -1;
                        }

                        _logManager.WriteDebug("running jit playback");
                        _brisatecContainerService.JitPlayback(packageXml.Links, data.PackageXmlFile, data.ChildMountDir,
                            data.ChildVhdFile, data.PackageIcoFile, id);
                    }
                    else
                    {
                        // jit not being used so we have to mount the child vhd
                        if (!childMount)
                        {
                            _logManager.WriteDebug("mounting child vhd");
                            Retry.Action(_logManager, 25, 5000, true,
                                () => { _vhdExeCommand.Mount(data.ChildVhdFile, data.ChildMountDir); },
                                () => { _vhdExeCommand.Unmount(data.ChildVhdFile); });
                        }
                        else
                        {
                            _logManager.WriteDebug(" app is already installed, no need to mount child vhd");
                        }

                        _logManager.WriteDebug("replaying package");
                        // Replay runs whether the child was mounted just now or was already
                        // mounted.
                        _playerExeCommand.ReplayAsync(data.ChildMountDir, elevate);
                    }

                    _logManager.WriteDebug("writing user token file");
                    // The token file is named by the user's SID, so each session marks its own use
                    // of the package; the ProcessLogoff(Data) overload counts these files to
                    // decide whether to tear down.
                    if (File.Exists(data.UserTokenFile))
                    {
                        File.Delete(data.UserTokenFile);
                    }

                    File.WriteAllText(data.UserTokenFile, "");
                });
        }

        #endregion Logon Methods

        #region Logoff Methods

        /// <summary>
        /// Groups are processed in the order given, with the index taken from each position, and
        /// each group is passed separately to the error handler.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            var index = 0;
            foreach (var flexAppDia in flexAppDias)
            {
                var localFlexAppDia = flexAppDia;
                _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () =>
                {
                    ProcessLogoff(localFlexAppDia, iniFileNameAndPathHash, index);
                });
                index++;
            }
        }

        [Log(Args = true)]
        protected virtual void ProcessLogoff(FlexAppDia flexAppDia, string iniFileNameAndPathHash, int index)
        {
            if (!_filterModule.Process(flexAppDia.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            if ((flexAppDia.FlexAppPackages == null) || (flexAppDia.FlexAppPackages.Count == 0))
            {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            var datas = new List<Data>();
            foreach (var flexAppDiasToFlexAppPackage in flexAppDia.FlexAppPackages)
            {
                var data = new Data(flexAppDiasToFlexAppPackage, _hashManager, _appPaths, iniFileNameAndPathHash, index);
                datas.Add(data);
            }

            // The group's bulk playbacks are reversed with the same one-or-many rule as at logon,
            // before the per-package teardown unmounts the children below them.
            if (datas.Count > 0 && Directory.Exists(datas[0].BulkMountDir))
            {
                _logManager.WriteDebug("reversing bulk mount dir playbacks");
                var mountDirs = GetMountDirs(datas[0].BulkMountDir);
                if (mountDirs.Count == 1)
                {
                    _playerExeCommand.Reverse(datas[0].BulkMountDir, true);
                }
                else
                {
                    foreach (var mountDir in mountDirs)
                    {
                        _playerExeCommand.Reverse(mountDir, true);
                    }
                }
            }

            foreach (var data in datas)
            {
                ProcessLogoff(data);
            }

            // The bulk folder is removed last, and a failed delete throws.
            if (datas.Count > 0 && Directory.Exists(datas[0].BulkMountDir))
            {
                _logManager.WriteDebug("deleting bulk mount dir");
                TryDelete(datas[0].BulkMountDir, true);
            }
        }

        /// <summary>
        /// The user's own token is removed first. If any *.token file remains, another session
        /// still uses the package and the whole teardown returns early, leaving the mount, child
        /// file and folders in place. For example, with two users, the first logoff leaves one
        /// token and keeps everything; the second finds none and reverses, unmounts and deletes.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ProcessLogoff(Data data)
        {
            //same per parent vhd lock as in ProcessLogonSerially
            MutexUtil.MutexLock("Global\\flexappdia-" + data.ParentVhdMd5, 300000, _logManager, () =>
            {
                if (File.Exists(data.UserTokenFile))
                {
                    _logManager.WriteDebug("deleting user token file");
                    File.Delete(data.UserTokenFile);
                }

                if (Directory.Exists(data.ChildVhdDir))
                {
                    var tokenFiles = Directory.GetFiles(data.ChildVhdDir, "*.token", SearchOption.TopDirectoryOnly);
                    if (tokenFiles.Length > 0)
                    {
                        _logManager.WriteDebug("package usage is " + tokenFiles.Length + ", will not process");
                        return;
                    }

                    _logManager.WriteDebug("package usage is " + tokenFiles.Length + ", proceeding");

                    PackageXml packageXml;
                    // With logon false the empty-mount-folder check is skipped, so only the flag,
                    // the xml and ico files and the link list decide.
                    if (UseJit(data, false, out packageXml))
                    {
                        if (packageXml != null)
                        {
                            if (packageXml.Links != null)
                            {
                                try
                                {
                                    _brisatecContainerService.ReverseJitPlayback(packageXml.Links, data.PackageXmlFile,
                                        data.ChildMountDir, data.ChildVhdFile, data.PackageIcoFile);
                                }
                                catch (System.Net.WebException e)
                                {
                                    _logManager.WriteDebug("ReverseJitPlayback exception " + e.GetType().Name + " " + e.Message);
                                }
                            }
                        }
                    }

                    //unplay
                    _logManager.WriteDebug("reversing package");
                    // Reverse runs for JIT and non-JIT packages alike.
                    _playerExeCommand.Reverse(data.ChildMountDir, true);
                }

                // Unmounting depends only on the child file existing, so it also runs when
                // ChildVhdDir checks above were skipped.
                if (File.Exists(data.ChildVhdFile))
                {
                    //dismount
                    _logManager.WriteDebug("unmounting child vhd");
                    _vhdExeCommand.Unmount(data.ChildVhdFile);
                }

                if (Directory.Exists(data.ChildVhdDir))
                {
                    //delete dir
                    _logManager.WriteDebug("deleting child vhd dir");
                    // A child folder that will not delete only logs a warning, but a leftover
                    // mount folder throws; CreateChild treats that folder as proof the package is
                    // set up, so leaving it would skip child creation at the next logon.
                    TryDelete(data.ChildVhdDir, false);
                }

                if (Directory.Exists(data.ChildMountDir))
                {
                    //delete dir
                    _logManager.WriteDebug("deleting child mount dir");
                    TryDelete(data.ChildMountDir, true);
                }
            });
        }

        #endregion Logoff Methods

        #region Helper Methods

        /// <summary>
        /// Checks run in this order: the flag, the xml file, the ico file, the link list and, at
        /// logon only, an empty mount folder. packageXml is non-null only once the xml has been
        /// deserialized, so callers must check it when the result is false.
        /// </summary>
        [Log(Level = MessageLevel.Debug)]
        protected virtual bool UseJit(Data data, bool logon, out PackageXml packageXml)
        {
            packageXml = null;
            _logManager.WriteDebug("data.ChildVhdFile = " + data.ChildVhdFile);
            var useJit = true;

            if (!data.UseJit)
            {
                _logManager.WriteDebug("UseJit == false, will not use jit");
                return false;
            }

            if (!File.Exists(data.PackageXmlFile))
            {
                _logManager.WriteDebug("package.xml does not exist, will not use jit");
                return false;
            }

            if (!File.Exists(data.PackageIcoFile))
            {
                _logManager.WriteDebug("package.ico does not exist, will not use jit");
                return false;
            }

            if (useJit)
            {
                packageXml = PackageXmlSerializer.Deserialize(data.PackageXmlFile);
                if ((packageXml.Links == null) || (packageXml.Links.Count < 1))
                {
                    _logManager.WriteDebug("package.xml contains no link data, will not use jit");
                    return false;
                }

                if (logon)
                {
                    bool isEmpty;
                    // If the folder cannot be listed, for example because it is missing, it is
                    // counted as not empty and the package falls back to the non-JIT path.
                    try
                    {
                        isEmpty = (Directory.GetFiles(data.ChildMountDir).Length == 0 &&
                                Directory.GetDirectories(data.ChildMountDir).Length == 0);
                    }
                    catch
                    {
                        isEmpty = false;
                    }
                    if (!isEmpty)
                    {
                        _logManager.WriteDebug("child mount directory is not empty, will not use jit");
                        return false;
                    }
                }
            }

            _logManager.WriteDebug("useJit=" + useJit);
            return useJit;
        }

        /// <summary>
        /// Starts the client exe in logon mode for this module only, with AsyncModule True and the
        /// current filter results, so the new process runs ProcessLogon itself.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void LaunchModuleInSeparateAsyncProcess()
        {
            var tempDirectory = Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity");
            if (!Directory.Exists(tempDirectory))
            {
                Directory.CreateDirectory(tempDirectory);
            }

            // A GUID-named copy gives every launch its own ini file, and the async run deletes the
            // ini it is given before processing, so the original ini is left untouched. If the
            // source ini is missing, nothing is copied but the path is still passed.
            var tempIni = Path.Combine(tempDirectory,
                Guid.NewGuid().ToString() + ".ini"); //no iniversioning for temp copies anymore because its no longer used
            if (File.Exists(_settingsManager.Ini))
            {
                File.Copy(_settingsManager.Ini, tempIni);
            }

            var exe = _appPaths.ProfileUnityNetClientExe;
            var args = string.Format(
                "/LogPerModule False /Mode Logon /Module FlexAppDIA /AsyncModule True /FilterResults {0} /Ini \"{1}\"",
                _settingsManager.FilterResults, tempIni);
            _logManager.WriteDebug("exe  : " + exe);
            _logManager.WriteDebug("args : " + args);
            _commandLineManager.RunAsync(exe, args);
        }

        /// <summary>
        /// Hidden is added only if it is not already set, but the access rule is added on every
        /// call. ContainerInherit with ObjectInherit and InheritOnly gives Users full control over
        /// everything created beneath the folder, not over the folder itself.
        /// </summary>
        [Log(Args = true)]
        protected virtual void HideDirectory(string directory)
        {
            if (Directory.Exists(directory))
            {
                var directoryInfo = new DirectoryInfo(directory);
                if ((directoryInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    _logManager.WriteDebug("hiding directory");
                    directoryInfo.Attributes = directoryInfo.Attributes | FileAttributes.Hidden;
                }

                _logManager.WriteDebug("setting directory permissions");
                var doesNotInherentPermissions = directoryInfo.GetAccessControl();
                var sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                doesNotInherentPermissions.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(sid,
                    System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl
                        .InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.InheritOnly,
                    System.Security.AccessControl.AccessControlType.Allow));

                directoryInfo.SetAccessControl(doesNotInherentPermissions);
            }
        }

        /// <summary>
        /// The retry helper is called with its throw flag false, so success is judged by checking
        /// afterwards whether the folder still exists. throwError then chooses between an exception
        /// and just a warning. A missing folder is a no-op with a debug message.
        /// </summary>
        private void TryDelete(string directory, bool throwError)
        {
            if (Directory.Exists(directory))
            {
                _logManager.WriteDebug("deleting dir " + directory);

                Retry.Action(_logManager, 25, 5000, false, () =>
                {
                    if (Directory.Exists(directory))
                    {
                        Directory.Delete(directory, true);
                    }
                }, null);

                if (Directory.Exists(directory))
                {
                    _logManager.WriteWarning("unable to delete dir max tries exceeded");
                    if (throwError)
                    {
                        throw new Exception("unable to delete directory " + directory);
                    }
                }
            }
            else
            {
                _logManager.WriteDebug("dir " + directory + " does not exist, no need to delete");
            }
        }

        // determines if the user is the same as the ProuNetClientService user
        // used when the client is being run as a service
        // in that situation we cannot elevate so we always ensure we run the package directly with the current user
        private bool IsUserSameAsProuAsAServiceUser()
        {
            // if the service is not even installed we can exit
            if (!_serviceManager.IsInstalled("ProuNetClientService"))
            {
                _logManager.WriteDebug("ProuNetClientService service is NOT installed");
                return false;
            }

            // the service is installed, compare the account it runs as with the current user
            var serviceUser = _serviceManager.RunningAs("ProuNetClientService");
            // Both names are translated to SIDs and compared as strings, so two spellings that
            // resolve to one account match. If either translation fails, the users count as
            // different, which leaves elevate at the Remote Desktop Services flag.
            var currentUser = WindowsIdentity.GetCurrent().Name;

            _logManager.WriteDebug("currentUser    = " + currentUser);
            _logManager.WriteDebug("serviceUser    = " + serviceUser);

            var currentUserSid = TryGetSecurityIdentifier(currentUser);
            var serviceUserSid = TryGetSecurityIdentifier(serviceUser);
            _logManager.WriteDebug("currentUserSid = " + currentUserSid);
            _logManager.WriteDebug("serviceUserSid = " + serviceUserSid);

            if ((currentUserSid == null) || (serviceUserSid == null) ||
                !currentUserSid.ToString().Equals(serviceUserSid.ToString()))
            {
                _logManager.WriteDebug("ProuNetClientService service IS NOT the same as the current user");
                return false;
            }

            _logManager.WriteDebug("ProuNetClientService service IS the same as the current user");
            return true;
        }

        /// <summary>
        /// A null or empty name returns null without translating, and any exception from
        /// translation also gives null rather than propagating.
        /// </summary>
        private SecurityIdentifier TryGetSecurityIdentifier(string user)
        {
            try
            {
                return string.IsNullOrEmpty(user) ? null : (SecurityIdentifier)new NTAccount(user).Translate(typeof(SecurityIdentifier));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Walks configuration, applicationSettings, JitCut.Properties.Settings and then the
        /// setting named Validate, taking the first match at each level, and writes the bool as
        /// "True" or "False". A missing element makes First throw, which is logged as a warning and
        /// leaves the file unsaved.
        /// </summary>
        [Log(Args = true)]
        protected virtual void SetJitCutConfig(string file, bool validate)
        {
            if (!File.Exists(file))
            {
                _logManager.WriteDebug("file does not exist, will not process");
                return;
            }

            try
            {
                var xDocument = XDocument.Load(file);
                var x1 = xDocument
                    .Descendants("configuration").First()
                    .Descendants("applicationSettings").First()
                    .Descendants("JitCut.Properties.Settings").First()
                    .Descendants("setting").First(x => (x.Attribute("name") != null) && (x.Attribute("name").Value == "Validate"))
                    .Descendants("value").First();
                if (x1 != null)
                {
                    x1.Value = validate.ToString();
                }
                xDocument.Save(file);
            }
            catch (Exception x)
            {
                _logManager.WriteWarning("a problem occured setting the jitcutconfig file=" + file);
                _logManager.WriteWarning(x);
            }
        }

        /// <summary>
        /// Groups holding at least one JIT package move to the front, and the stable sort keeps
        /// order otherwise: [A no JIT, B JIT, C no JIT] becomes [B, A, C]. A group with null
        /// packages counts as having no JIT package.
        /// </summary>
        internal static IList<FlexAppDia> JitCutsFirst(IList<FlexAppDia> flexAppDias) => flexAppDias.OrderByDescending(x => x.FlexAppPackages != null && x.FlexAppPackages.Any(y => y.UseJit)).ToList();

        #endregion Helper Methods

        #region Data

        /// <summary>
        /// Derives every path for one package from its parent VHD. For VhdName "App.vhdx",
        /// parentName is "App", the xml and ico files are "App.package.xml" and "App.package.ico"
        /// beside it, and the child is "child-App.vhd" inside
        /// &lt;FlexAppDiaTempChildVhdFolder&gt;\&lt;hash&gt;.
        /// </summary>
        internal class Data
        {
            public Data(FlexAppDiasToFlexAppPackages input, IHashManager hashManager, IAppPaths appPaths, string iniFileNameAndPathHash, int index)
            {
                var parentName = Path.GetFileNameWithoutExtension(input.FlexAppPackage.VhdName);
                ParentVhdFile = Path.Combine(input.FlexAppPackage.VhdPath, input.FlexAppPackage.VhdName);
                // The hash of the full parent path keys the child folder, the mount folder and the
                // mutex name, so the same parent path from any group or session shares one child,
                // one mount and one lock.
                ParentVhdMd5 = hashManager.HashString(ParentVhdFile);
                PackageXmlFile = Path.Combine(input.FlexAppPackage.VhdPath, parentName + ".package.xml");
                PackageIcoFile = Path.Combine(input.FlexAppPackage.VhdPath, parentName + ".package.ico");
                ChildMountDir = Path.Combine(appPaths.FlexAppDiaTempVhdMount, ParentVhdMd5);
                ChildVhdDir = Path.Combine(appPaths.FlexAppDiaTempChildVhdFolder, ParentVhdMd5);
                ChildVhdFile = Path.Combine(ChildVhdDir, "child-" + parentName + ".vhd");
                // The current user's SID becomes the token file name; a failed translation throws
                // out of the constructor.
                UserTokenFile = Path.Combine(ChildVhdDir,
                    new NTAccount(WindowsIdentity.GetCurrent().Name)
                        .Translate(typeof(SecurityIdentifier)) +
                    ".token");
                UseJit = input.UseJit;
                // Depends only on the ini hash and the group index, e.g.
                // <FlexAppDiaTempVhdMount>\<iniHash>\0 for the first group, so every package in a
                // group shares it.
                BulkMountDir = Path.Combine(Path.Combine(appPaths.FlexAppDiaTempVhdMount, iniFileNameAndPathHash), index.ToString());
            }

            public string ParentVhdFile { get; }

            public string ParentVhdMd5 { get; }

            public string PackageXmlFile { get; }

            public string PackageIcoFile { get; }

            public string ChildMountDir { get; }

            public string BulkMountDir { get; }

            public string UserTokenFile { get; }

            public string ChildVhdDir { get; }

            public string ChildVhdFile { get; }
            /// <summary>
            /// The only settable property; the others are fixed at construction.
            /// </summary>
            public bool UseJit { get; set; }
        }

        #endregion Data
    }
}
