/*
 * Creates, mounts and labels per-user virtual disks at logon and unmounts them at logoff. Logon
 * and Logoff proceed only when at least one disk's filter passes; they then handle every disk in
 * list order, each in its own error-handler call, and recheck each disk's filter. A disk mounts at
 * a drive letter, and is skipped entirely if that drive already exists, or at a folder that is
 * emptied and recreated. Before mounting, the disk file is unmounted as cleanup and created if
 * missing, and mounting goes through Retry.Action. The volume label is numbered from 1 by list
 * position, and folder mounts are labelled through the Windows API, with WMI as a fallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class VirtualDiskModule : IVirtualDiskModule
    {
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IVhdExeCommand _vhdExeCommand;

        public VirtualDiskModule(
            ILogManager logManager,
            IFilterModule filterModule,
            IVhdExeCommand vhdExeCommand,
            IModuleErrorHandler moduleErrorHandler)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _vhdExeCommand = vhdExeCommand;
            _moduleErrorHandler = moduleErrorHandler;
        }

        public virtual void Logon(IList<VirtualDisk> virtualDisks)
        {
            if (ShouldLogonBePerformed(virtualDisks)) ProcessLogon(virtualDisks);
        }

        public virtual void Logoff(IList<VirtualDisk> virtualDisks)
        {
            if (ShouldLogoffBePerformed(virtualDisks)) ProcessLogoff(virtualDisks);
        }

        private bool ShouldLogonBePerformed(IEnumerable<VirtualDisk> virtualDisks)
        {
            // An empty list returns false. Otherwise this is true as soon as any disk's filter
            // passes.
            return virtualDisks.Any(x => _filterModule.Process(x.Filter));
        }

        private bool ShouldLogoffBePerformed(IEnumerable<VirtualDisk> virtualDisks)
        {
            return virtualDisks.Any(x => _filterModule.Process(x.Filter));
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<VirtualDisk> virtualDisks)
        {
            _logManager.WriteInfo("VirtualDiskModule.ProcessLogon start");
            for (var index = 0; index < virtualDisks.Count; index++)
            {
                var virtualDisk = virtualDisks[index];
                // The lambda captures the per-iteration copy i rather than the loop variable
                // index, which is shared across iterations.
                var i = index;
                _moduleErrorHandler.Handle(Model.Module.VirtualDisks, () => ProcessLogon(virtualDisk, i));
            }

            _logManager.WriteInfo("VirtualDiskModule.ProcessLogon end");
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogoff(IList<VirtualDisk> virtualDisks)
        {
            _logManager.WriteInfo("VirtualDiskModule.ProcessLogoff start");
            foreach (var virtualDisk in virtualDisks)
                _moduleErrorHandler.Handle(Model.Module.VirtualDisks, () => ProcessLogoff(virtualDisk));
            _logManager.WriteInfo("VirtualDiskModule.ProcessLogoff end");
        }

        [Log(Args = true)]
        protected virtual void ProcessLogon(VirtualDisk virtualDisk, int index)
        {
            string vhdMountPath;

            if (!_filterModule.Process(virtualDisk.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            // Only Vhd storage is handled; any other type throws inside this disk's Handle call.
            if (virtualDisk.StorageType != StorageType.Vhd)
                throw new Exception($"unexpected StorageType = {virtualDisk.StorageType}");

            if (virtualDisk.MountLocation == DiskMountLocationType.DriveLetter)
            {
                vhdMountPath = $"{virtualDisk.DriveLetter}:";
                // If the drive already exists, this disk's logon stops completely: no create, no
                // mount and no label.
                if (DriveMappingModule.DriveManager.Exists($"{virtualDisk.DriveLetter}:"))
                {
                    _logManager.WriteDebug("drive already exists, skipping create/mount action.");
                    return;
                }
            }
            else if (virtualDisk.MountLocation == DiskMountLocationType.Path)
            {
                // A null mount path becomes "", and a trailing backslash is trimmed, e.g.
                // "C:\Data\" becomes "C:\Data".
                vhdMountPath = virtualDisk.MountPath ?? "";
                if (vhdMountPath.EndsWith(@"\"))
                    vhdMountPath = vhdMountPath.Substring(0, vhdMountPath.Length - 1);

                // An existing mount folder is deleted recursively with its contents and recreated
                // empty, so the mount target is an empty directory.
                if (Directory.Exists(vhdMountPath))
                {
                    _logManager.WriteDebug("Deleting vhdMountPath " + vhdMountPath);
                    Directory.Delete(vhdMountPath, true);
                }

                _logManager.WriteDebug("Creating vhdMountPath " + vhdMountPath);
                Directory.CreateDirectory(vhdMountPath);
            }
            else
            {
                throw new Exception($"unexpected MountLocation = {virtualDisk.MountLocation}");
            }


            // A trailing backslash on the disk path is trimmed, as for the mount path.
            var vhdFileNameAndPath = virtualDisk.Path;
            if (vhdFileNameAndPath != null && vhdFileNameAndPath.EndsWith(@"\"))
                vhdFileNameAndPath = vhdFileNameAndPath.Substring(0, vhdFileNameAndPath.Length - 1);


            // unmount for cleanup, the vhd has been seen mounted in the wrong location
            if (File.Exists(vhdFileNameAndPath))
                try
                {
                    // Any exception from Unmount is discarded, so a disk that is not currently
                    // mounted does not stop logon.
                    _vhdExeCommand.Unmount(vhdFileNameAndPath);
                }
                catch
                {
                }

            // The folder that holds the disk file is created if absent, before the disk is mounted
            // or created.
            var vhdDirectory = Path.GetDirectoryName(vhdFileNameAndPath) ?? "";
            if (!Directory.Exists(vhdDirectory))
            {
                _logManager.WriteDebug("Creating vhdPath " + vhdDirectory);
                Directory.CreateDirectory(vhdDirectory);
            }

            if (File.Exists(vhdFileNameAndPath))
            {
                // Both branches mount through Retry.Action with the same arguments (10, 1000,
                // true). The else branch first creates the disk, using its size in GB, its
                // compression flag and whether its type is Fixed.
                Retry.Action(
                    _logManager,
                    10,
                    1000,
                    true,
                    () => _vhdExeCommand.Mount(vhdFileNameAndPath, vhdMountPath));
            }
            else
            {
                _vhdExeCommand.Create(
                    vhdFileNameAndPath,
                    virtualDisk.SizeInGb,
                    virtualDisk.EnableCompression,
                    virtualDisk.Type == VirtualDiskType.Fixed);

                Retry.Action(
                    _logManager,
                    10,
                    1000,
                    true,
                    () => _vhdExeCommand.Mount(vhdFileNameAndPath, vhdMountPath));
            }


            // set volume label
            if (virtualDisk.MountLocation == DiskMountLocationType.DriveLetter)
                SetLogicalDiskLabel($"ProfileUnity Virtual Disk {index + 1}", virtualDisk.DriveLetter.ToString());
            else if (virtualDisk.MountLocation == DiskMountLocationType.Path)
                SetVolumnLabel($"ProfileUnity Virtual Disk {index + 1}", vhdMountPath);
            else
                throw new Exception($"unexpected MountLocation = {virtualDisk.MountLocation}");
        }

        [Log(Args = true)]
        protected virtual void ProcessLogoff(VirtualDisk virtualDisk)
        {
            // Disks that fail their filter are left mounted at logoff.
            if (!_filterModule.Process(virtualDisk.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            if (virtualDisk.StorageType != StorageType.Vhd)
                throw new Exception($"unexpected StorageType = {virtualDisk.StorageType}");


            var vhdFileNameAndPath = virtualDisk.Path;
            if (vhdFileNameAndPath != null && vhdFileNameAndPath.EndsWith(@"\"))
                vhdFileNameAndPath = vhdFileNameAndPath.Substring(0, vhdFileNameAndPath.Length - 1);


            // Unmounting happens only when the disk file exists. There is no retry here, and any
            // exception leaves this method.
            if (File.Exists(vhdFileNameAndPath)) _vhdExeCommand.Unmount(vhdFileNameAndPath);
        }


        /// <summary>
        /// Win32 SetVolumeLabel returns false on failure, and the error code is then read through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetVolumeLabel(string lpRootPathName, string lpVolumeName);

        private static void SetLogicalDiskLabel(string label, string driveLetter)
        {
            // Uses the same WMI lookup by DeviceID "X:" as the drive-letter label in the other
            // module. First() throws when no logical disk matches.
            var mc = new ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM Win32_LogicalDisk where DeviceID='" + driveLetter + ":'").Get().Cast<ManagementObject>()
                .First();
            mc.SetPropertyValue("VolumeName", label);
            mc.Put();
        }

        [Log(Args = true)]
        protected virtual void SetVolumnLabel(string label, string mountpath)
        {
            // A trailing backslash is ensured, then every backslash is doubled, e.g.
            // "C:\Mount\Disk" becomes "C:\\Mount\\Disk\\". Both the API call and the WMI query
            // receive this doubled form.
            if (!mountpath.EndsWith(@"\")) mountpath += @"\";
            mountpath = mountpath.Replace(@"\", @"\\");

            try
            {
                _logManager.WriteDebug("setting volume label via win api...");
                // A false result is turned into a Win32Exception, which the catch below logs
                // before falling back to WMI.
                if (!SetVolumeLabel(mountpath, label)) throw new Win32Exception(Marshal.GetLastWin32Error());
                _logManager.WriteDebug("successfully set volume label");
                return;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("pinvoke setvolumelabel error");
                _logManager.WriteWarning(e);
            }

            try
            {
                _logManager.WriteDebug("setting volume label via wmi...");
                // Single quotes in the path are escaped for the WQL literal. FirstOrDefault yields
                // null when no volume matches: a warning is logged and the method returns without
                // setting a label.
                var mc = new ManagementObjectSearcher(@"root\CIMV2",
                        @"SELECT * FROM Win32_Volume where Name='" + mountpath.Replace("'", @"\'") + @"'").Get().Cast<ManagementObject>()
                    .FirstOrDefault();

                if (mc == null) _logManager.WriteWarning("wmi setvolumelabel managmentobject is null");
                mc?.SetPropertyValue("Label", label);
                mc?.Put();
                _logManager.WriteDebug("successfully set volume label");
                return;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("wmi setvolumelabel error");
                _logManager.WriteWarning(e);
            }

            // This line is reached only when both attempts threw. The failure is only logged and
            // is not raised to the caller.
            _logManager.WriteWarning("was unable to set volume label");
        }
    }
}
