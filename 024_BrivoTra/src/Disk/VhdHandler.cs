using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using FlexDisk.Common.Utility;
using log4net;
using BrivoTra.Properties;
using BrivoTra.Utility;
using Microsoft.Win32;

namespace BrivoTra.Disk
{
    /// <summary>
    /// Prepares a user's profile disk at logon: creates it if absent, grows it to the configured
    /// size, handles multi-session differencing disks, attaches, then records the paths in the
    /// registry.
    /// </summary>
    internal class VhdHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _vhdExePath;
        private readonly string _triggerExePath;

        public bool MultiSession { get; set; }
        public string UserSid { get; set; }
        public string UserName { get; set; }

        public VhdHandler(string userSid, string userName, bool multiSession)
        {
            UserSid = userSid;
            UserName = userName;
            MultiSession = multiSession;

            // _vhdExePath is the tool run by every create, attach, merge and detach command below.
            ToolBox.GetBinaryPaths(out _vhdExePath, out _triggerExePath);

            Logger.Debug($"Tool paths: Vhd: {_vhdExePath}, Trigger: {_triggerExePath}.");
        }

        /// <summary>
        /// Throws Win32Exception with ERROR_FILE_EXISTS when the local hive is in use; failures
        /// from Create and Attach propagate. Registry write failures never throw.
        /// </summary>
        public void Execute()
        {
            string childVhdPath; //If null multi-session is disabled.
            string vhdFullPath; //The full path expected for the VHD

            ToolBox.GetVhdFilePaths(UserName, MultiSession, out childVhdPath, out vhdFullPath);

            Logger.Debug($"VHD file path resolved to: {vhdFullPath}. Checking for existence.");
            Logger.Debug($"Child VHD file path resolved to: {(string.IsNullOrEmpty(childVhdPath) ? "Not operating in Multi-session mode" : childVhdPath)}.");

            var systemProfileDir = ToolBox.GetDefaultProfileDirectory();

            // Fallback when no default profile directory is reported; expanded on the next line,
            // e.g. to "C:\Users".
            if (string.IsNullOrEmpty(systemProfileDir))
                systemProfileDir = "%SystemDrive%\\Users";
            
            systemProfileDir = Environment.ExpandEnvironmentVariables(systemProfileDir);
            systemProfileDir = Path.Combine(systemProfileDir, UserName);

            var ntUserHive = Path.Combine(systemProfileDir, "ntuser.dat");

            Logger.Info($"User's profile directory resolved to be: {systemProfileDir}. Checking hive file ntuser.dat.");

            // A locked ntuser.dat means a local profile for this user is in use, so no disk is
            // attached over it.
            if (File.Exists(ntUserHive) && ToolBox.IsFileInUse(ntUserHive))
            {
                Logger.Info($"It appears as though the user's profile is still active on this system. Not performing VHD operations.");
                throw new Win32Exception((int) ToolBox.Win32Error.ERROR_FILE_EXISTS);
            }

            Logger.Info("It does not appear that the user's profile already exists on this system or it is not actively in use.");

            Logger.Info("Checking for already existing VHD or VHDX.");

            //We need to determine if the disk exists
            var vhdResults = FsCheck.Exists(new[] { vhdFullPath, vhdFullPath.TrimEnd('x') });

            FsCheck vhdResult = vhdResults.FirstOrDefault();
            bool expandRequired = false;

            //We need to set these outside of the expected 'exists' segment to support 'cleanly' expanding virtual machines.
            var largestPartition = 0;

            //Total capacity in bytes
            long capacity = 0;

            //Maximum sectors allowed. This will help us determine if the misc tool are able to expand the volume
            long maxSectors = 0;

            // Filled in by Attach; a value of 0 makes UpdateRegistry remove the stored attach
            // time.
            long attachTimeMs = 0;

            //This will be our VHD file path that we pass to various tools. VHD or VHDX.
            //It can potentially be created if it is not detected
            if (vhdResult == null)
            {
                //Create a virtual disk file with a VHDX extension.
                Logger.Info($"VHD at path: {vhdFullPath} does not exist. Creating it.");

                // A new disk is created at the configured size, so expandRequired stays false on
                // this path.
                Create(vhdFullPath);

                Logger.Info($"VHD file created at path: {vhdFullPath}.");
            }
            else
            {
                Logger.Info($"Calculated VHD file path: {vhdResult.FilePath}.");
                // From here on, use whichever extension actually exists.
                vhdFullPath = vhdResult.FilePath;

                if (!vhdFullPath.EndsWith("x", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("Determined that the existing VHD is not a VHDX. Disabling multi-session support.");

                    //We need to disable multi-session support, as 'vhd' formats don't have our driver filter
                    //included. I've just now decided to not support it. Assuming we want to write a special minifilter
                    //for this and test it out, at some point we can test that out, but the issue is that it may be not
                    //well supported by other products out there. 
                    childVhdPath = string.Empty;
                }
                else
                {
                    Logger.Info($"Allowing multi-session mode if configured based on path: {vhdFullPath}.");
                }

                //We need to check the size of the disk, and if need be, expand it
                try
                {
                    ToolBox.GetVhdInformation(vhdFullPath, out largestPartition, out maxSectors, out capacity);

                    if (capacity != 0)
                    {
                        // Settings GB to bytes, e.g. 30 gives 30 * 1024^3 = 32,212,254,720.
                        var configuredCapacity = Convert.ToInt64(Settings.Default.VirtualDiskSizeInGB) * 1024L * 1024L * 1024L;

                        // Only growth is handled; a disk larger than configured is left as is.
                        if (capacity < configuredCapacity)
                        {
                            Logger.Info($"Detected VHD capacity configuration change. Attempting to increase VHD size to: {Settings.Default.VirtualDiskSizeInGB} GB. Current capacity: {capacity / 1024L / 1024L / 1024L} GB.");
                            expandRequired = true;
                        }
                    }
                    else
                    {
                        Logger.Warn($"Couldn't get capacity of VHD path: {vhdFullPath}. Unable to determine if extend / expand is required.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Error when attempting to get VHD capacity information for path: {vhdFullPath}. If the file is in use, this is expected. Continuing.", ex);
                    //ignored. API handles this.
                }
            }

            if (!string.IsNullOrEmpty(childVhdPath))
            {
                Logger.Info("Using Multi-session mode.");

                Logger.Info($"Locating existing differencing disks off of parent: {vhdFullPath}.");

                var childVhds = ToolBox.GetChildVhds(vhdFullPath);

                Logger.Info($"Located: {childVhds.Count} differencing disks.");

                // The parent is resized only when no differencing disks hang off it.
                if (expandRequired && childVhds.Count == 0)
                {
                    ExpandVirtualDisk(vhdFullPath, largestPartition, capacity, maxSectors);
                }
                else if(expandRequired && childVhds.Count > 0)
                {
                    Logger.Info("Disk capacity is less than configured capacity, but found child disks. Unable to expand capacity.");
                }

                //Need to branch out and iterate through children. Merge anything we can.
                //We are going to detach from any child vhd and reattach to the parent as long as we can
                //We need to issue a merge command for any child vhd disks we find off of the vhd path we were given

                //No matter what we need to iterate through all VHD children and try to merge them
                //and delete them.
                foreach (var childVhd in childVhds)
                {
                    Logger.Info($"Processing differencing disk: {childVhd}.");

                    try
                    {
                        Logger.Info($"Starting merge of child VHD: {childVhd} into parent: {vhdFullPath}.");
                        Logger.Info($"Attempting to detach disk: {childVhd}. Prior to merge operation in the case that it failed to be detached previously.");
                        // Detaches first so a child left attached earlier can be merged; a failed
                        // detach is logged and the merge is still tried.
                        var detached = TryDetach(childVhd);
                        Logger.Info($"Detach result (1 is success): {detached}.");
                        Merge(childVhd, vhdFullPath);

                        Logger.Info("Merge finished successfully. ");
                    }
                    catch (Win32Exception ex)
                    {
                        //This can occur if a disk cannot be merged because it
                        //contains differencing files (only created by the legacy build)
                        Logger.Info($"Merge of child: {childVhd} failed. Error: {ex}.");
                    }

                    //no matter what at this point we will want to wipe out our child vhd
                    Logger.Info($"Deleting child VHD path: {childVhd}.");
                    // Runs whether or not the merge succeeded, so a child that failed to merge is
                    // deleted with its changes.
                    if (!ToolBox.TryDelete(childVhd, out var deleteError))
                    {
                        Logger.Warn($"Failed to delete child VHD path: {childVhd}. Error: {deleteError}");
                    }
                }

                Logger.Info($"Creating differencing disk at path: {childVhdPath} with parent: {vhdFullPath}.");

                //Always assume we need to create, we cannot use an existing child vhd disk off of a parent
                //configuration change should dictate that.
                Create(childVhdPath, vhdFullPath);

                Logger.Info($"Differencing disk created at path: {childVhdPath} with parent: {vhdFullPath}.");

                try
                {
                    Logger.Info("Attaching to differencing disk.");
                    Attach(childVhdPath, out attachTimeMs);
                    Logger.Info("Differencing disk attached.");
                }
                catch (Win32Exception)
                {
                    //If we can't attach here, it probably means that the file is hosed
                    //delete and recreate
                    Logger.Info($"Failed to attach to existing child disk at path: {childVhdPath}. Recreating.");

                    File.Delete(childVhdPath);

                    Logger.Info($"Existing differencing disk deleted at path: {childVhdPath}. Creating a new one.");

                    Create(childVhdPath, vhdFullPath);
                    
                    Logger.Info($"New differencing disk created at path: {childVhdPath}. Attaching it to the system.");
                    // Retried once only; a second attach failure leaves Execute.
                    Attach(childVhdPath, out attachTimeMs);
                    Logger.Info("Differencing disk attached.");
                }
            }
            else
            {
                //non multi-session mode, only a main vhd file

                if (expandRequired)
                {
                    // Single disk mode expands before attaching; a false result is logged inside
                    // and the attach still goes ahead.
                    ExpandVirtualDisk(vhdFullPath, largestPartition, capacity, maxSectors);
                }

                //just attach the one vhd, we aren't going to merge anything
                Logger.Info($"Attaching to disk file at path: {vhdFullPath}.");

                Attach(vhdFullPath, out attachTimeMs);

                Logger.Info($"Disk file path: {vhdFullPath} attached.");
            }

            //We will need to write the VHD file path to the registry
            Logger.Info("Updating registry with final VHD file path to allow for detachment later.");

            //Since so many error prone things can happen here, I decided to not throw. If we are able to mount the disk,
            //we can then continue with process image mounting operations, but if we cannot mount, we need to log this
            //to the best of our ability.
            UpdateRegistry(vhdFullPath, childVhdPath ?? string.Empty, attachTimeMs);

            Logger.Info("Registry updated.");
        }

        /// <summary>
        /// This method will allow for the expansion of disk volumes (partition expansion) if required.
        /// </summary>
        private static bool ExpandVirtualDisk(string vhdFilePath, int largestPartition, long capacity, long maxSectors)
        {
            // New total size, not an increment, e.g. a 30 GB setting gives 30720 MiB.
            int newSizeInMebiBytes = Settings.Default.VirtualDiskSizeInGB * 1024;
            Logger.Info($"Expanding disk to match configured capacity: {newSizeInMebiBytes} MiB.");

            //wish there was a way to do this without calling diskpart twice.
            DiskPart.Expand(vhdFilePath, newSizeInMebiBytes);
            // Expand grows the virtual disk, then Extend grows the partition into the new space;
            // the partition cannot grow before the disk has.
            DiskPart.Extend(vhdFilePath, largestPartition);

            Logger.Info($"Disk expansion / partition extension completed. Verifying information.");

            long newMaxSectors;
            long newCapacity;

            // Re-read to verify; an unchanged capacity or sector count means that step had no
            // effect.
            ToolBox.GetVhdInformation(vhdFilePath, out largestPartition, out newMaxSectors, out newCapacity);

            if (newCapacity == capacity)
            {
                Logger.Error($"Unable to modify the capacity of the VHD at path: {vhdFilePath}.");
                return false;
            }

            if (newMaxSectors == maxSectors)
            {
                Logger.Error($"Unable to extend partition: {largestPartition} of VHD path: {vhdFilePath}.");
                return false;
            }

            Logger.Info("Disk expand operation completed successfully.");

            return true;
        }

        /// <summary>
        /// operationTimeMs covers only the tool run; Execute stores it in the registry. Failures
        /// are logged and rethrown.
        /// </summary>
        public void Attach(string vhdFilePath, out long operationTimeMs)
        {
            //If the disk path contains spaces, we need to 'quote' it in CMD.
            if (vhdFilePath.Contains(" "))
            {
                vhdFilePath = $"\"{vhdFilePath}\"";
            }

            Logger.Debug($"Attaching to VHD path: {vhdFilePath}.");

            var tempPath = ToolBox.GetTempPath();
            // The path already carries quotes here when it contains spaces.
            var arguments = $"/p {vhdFilePath} /attachonly /log {tempPath}";
            var stopwatch = new Stopwatch();

            try
            {
                stopwatch.Start();
                Command.Run(_vhdExePath, arguments);
                stopwatch.Stop();
                operationTimeMs = stopwatch.ElapsedMilliseconds;
            }
            catch (Win32Exception ex)
            {
                Logger.Error($"Failed to attach VHD path: {vhdFilePath}. Error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// With a parent path the tool is asked for a differencing disk; without one, a base disk
        /// with the configured size, volume label and owner SID.
        /// </summary>
        public void Create(string vhdFilePath, string parentVhdPath = "")
        {
            try
            {
                Logger.Info($"Creating VHD at path: {vhdFilePath}.");

                var tempPath = ToolBox.GetTempPath();

                CreateDiskDirectory(vhdFilePath);

                vhdFilePath = ToolBox.QuotePath(vhdFilePath);
                parentVhdPath = ToolBox.QuotePath(parentVhdPath);

                var arguments = string.Empty;

                if (!string.IsNullOrEmpty(parentVhdPath))
                {
                    arguments += $" /c /p {vhdFilePath} /x {parentVhdPath} /log {tempPath}";
                }
                else
                {
                    var diskLabel = VolumeLabelUtil.GetProfileDiskVolumeLabel(UserName);
                    Logger.Debug($"ProfileDisk volume label will be: {diskLabel}.");

                    // Size flag in whole GB, e.g. a setting of 30 gives "/s 30G".
                    arguments = $"/c /p {vhdFilePath} /s {Convert.ToInt32(Settings.Default.VirtualDiskSizeInGB)}G /d {diskLabel} /sid {UserSid} /log {tempPath}";

                    if (Settings.Default.VirtualDiskCompression)
                    {
                        arguments += " /z";
                    }

                    // Any other VirtualDiskFormat value leaves the format choice to the tool.
                    if (Settings.Default.VirtualDiskFormat.Equals("Fixed", StringComparison.CurrentCultureIgnoreCase))
                    {
                        arguments += " /f";
                    }
                }

                try
                {
                    Command.Run(_vhdExePath, arguments);
                }
                catch (Win32Exception winEx)
                {
                    // The tool may report failure after writing the file, so a non-empty file at
                    // the path counts as success.
                    Logger.Error($"Failed to create VHD. Error: {winEx.Message} Checking VHD file.");

                    // Strips the quotes added by QuotePath to get a usable file path.
                    var actualFilePath = vhdFilePath.TrimStart('"').TrimEnd('"');

                    Logger.Debug($"Trimmed VHD path that we will be checking on. {actualFilePath}.");

                    var fi = new FileInfo(actualFilePath);

                    if (fi.Exists && fi.Length > 0)
                    {
                        Logger.Debug("VHD file exists and is not empty. Assuming error was erroneous.");
                    }
                    else
                    {
                        Logger.Debug($"VHD path: {actualFilePath} does not exist or is empty. VHD operations did fail.");
                        throw;
                    }
                }
            }
            catch (Win32Exception ex)
            {
                Logger.Error($"Unable to create VHD file at path: {vhdFilePath}. Error: {ex}");
                throw;
            }
        }

        public void Merge(string childVhdFilePath, string parentVhdFilePath)
        {
            childVhdFilePath = ToolBox.QuotePath(childVhdFilePath);
            parentVhdFilePath = ToolBox.QuotePath(parentVhdFilePath);

            Logger.Debug($"Merging VHD path: {childVhdFilePath} into parent: {parentVhdFilePath}.");

            var tempPath = ToolBox.GetTempPath();
            var arguments = $"/p {childVhdFilePath} /y /log {tempPath}";

            try
            {
                // Win32Exception is rethrown so Execute can log it and still delete the child.
                Command.Run(_vhdExePath, arguments);
            }
            catch (Win32Exception ex)
            {
                Logger.Error($"Failed to merge VHD file path: {childVhdFilePath}. Error: {ex.Message}");
                throw;
            }
        }

        public void Detach(string vhdFilePath)
        {
            //If the disk path contains spaces, we need to 'quote' it in CMD.
            vhdFilePath = ToolBox.QuotePath(vhdFilePath);

            Logger.Debug($"Issuing unmount command for VHD path: {vhdFilePath}.");

            var tempPath = ToolBox.GetTempPath();
            var arguments = $"/p {vhdFilePath} /unmount /log {tempPath}";

            try
            {
                Command.Run(_vhdExePath, arguments);
            }
            catch (Win32Exception ex)
            {
                Logger.Error($"Failed to detach VHD using: {arguments}. Error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Returns false on any exception; expected when the disk was never attached on this
        /// system.
        /// </summary>
        public bool TryDetach(string vhdFilePath)
        {
            try
            {
                Detach(vhdFilePath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to detach VHD at path: {vhdFilePath}. Error: {ex} :: This may be normal if the disk was not previously attached to this system.");
            }

            return false;
        }

        /// <summary>
        /// Raises Win32Exception with ERROR_FILE_NOT_FOUND when the path has no directory part or
        /// creation fails, so callers handle one error type.
        /// </summary>
        private void CreateDiskDirectory(string vhdFilePath)
        {
            var directoryName = Path.GetDirectoryName(vhdFilePath);

            if (directoryName == null)
            {
                //not possible as we checked to see if it was rooted.
                Logger.Error($"Unable to get directory for disk path: {vhdFilePath}. Cannot continue");
                throw new Win32Exception((int)ToolBox.Win32Error.ERROR_FILE_NOT_FOUND);
            }

            if (Directory.Exists(directoryName))
                return;

            //Let's create the directory then
            try
            {
                Directory.CreateDirectory(directoryName);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to create target disk directory: {directoryName}. Error: {ex.Message}");
                throw new Win32Exception((int)ToolBox.Win32Error.ERROR_FILE_NOT_FOUND);
            }
        }

        /// <summary>
        /// Values sit under HKLM per user SID so a later step can detach the disks. An empty child
        /// path or a zero time removes values left by an earlier logon.
        /// </summary>
        private void UpdateRegistry(string vhdFilePath, string childVhdFilePath = "", long attachTimeMs = 0)
        {
            try
            {
                Logger.Debug($"Writing VHD path in profile key for reference: {vhdFilePath}.");
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                    using (var subKey = key.CreateSubKey(@"Software\Renvetor Labs\ProfileDisk\" + UserSid))
                    {
                        if (subKey != null)
                        {
                            Logger.Debug($"Writing registry key: {subKey.Name} value: ProfileVhdPath = {vhdFilePath}.");
                            subKey.SetValue("ProfileVhdPath", vhdFilePath);
                            Logger.Debug("Value written successfully.");

                            if (!string.IsNullOrEmpty(childVhdFilePath))
                            {
                                Logger.Debug($"Writing registry key: {subKey.Name} value: ProfileChildVhdPath = {childVhdFilePath}.");
                                subKey.SetValue("ProfileChildVhdPath", childVhdFilePath);
                                Logger.Debug("Value written successfully.");
                            }
                            else
                            {
                                Logger.Debug("Removing child disk value from registry since multi-session was not used.");

                                // DeleteValue throws for a missing value, hence the check first.
                                if (subKey.GetValue("ProfileChildVhdPath") != null)
                                    subKey.DeleteValue("ProfileChildVhdPath");
                            }

                            if (attachTimeMs > 0)
                            {
                                Logger.Debug($"Writing registry key: {subKey.Name} value: ProfileAttachTimeMs = {attachTimeMs}.");
                                subKey.SetValue("ProfileAttachTimeMs", attachTimeMs);
                                Logger.Debug("Value written successfully.");
                            }
                            else
                            {
                                Logger.Debug("Removing attach time value from registry since it was not set.");

                                if (subKey.GetValue("ProfileAttachTimeMs") != null)
                                    subKey.DeleteValue("ProfileAttachTimeMs");
                            }
                        }
                        else
                        {
                            Logger.Warn("Unable to create or open user profile key.");
                        }
                    }
            }
            catch (Exception ex)
            {
                Logger.Warn($"Failed to write registry entry indicating VHD path. VHD may not be managed properly. Error: {ex.Message}");
                //We will allow for execution to continue here. Throwing this exception will force this to display
                //as logon error, and it may not be.
            }
        }
    }
}
