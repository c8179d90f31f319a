/*
 * Checks file-system preconditions around each virtual disk operation, delegates the diskpart work
 * to IDiskPart, then verifies the visible result where it can. A created file must exist, a mount
 * folder must become a reparse point and stop being one after unmounting, and a merged child file
 * is removed. Precondition failures throw ArgumentException before diskpart runs. Format also
 * stops the Shell Hardware Detection service for the diskpart session and restarts it afterwards,
 * and Size reports the file length in kilobytes.
 */
using System;
using System.IO;
using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2
{
    public class VhdExeCommandV2 : IVhdExeCommandV2
    {
        #region private fields
        private readonly IDiskPart _diskPart;
        private readonly ILogManager _logManager;
        #endregion
        #region constructors

        public VhdExeCommandV2(ILogManager logManager, IDiskPart diskPart)
        {
            _logManager = logManager;
            _diskPart = diskPart;
        }

        #endregion

        #region diskpart commands

        /// <summary>
        /// Rejects an existing target and a size of zero or less, creates the parent folder if
        /// needed, and after diskpart returns treats a missing file as failure, since DiskPart
        /// itself does not check diskpart's reply.
        /// </summary>
        public void Create(string file, long sizeInMb, bool typeFixed)
        {
            if (File.Exists(file))
                throw new ArgumentException("file: " + file + " exists");
            if (sizeInMb <= 0)
                throw new ArgumentException(string.Format("sizeInMb: {0} <= 0", sizeInMb));
            var folder = Directory.GetParent(file).FullName;
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            _diskPart.Create(file, sizeInMb, typeFixed);
            if (!File.Exists(file))
                throw new FileNotFoundException("file " + file + " was not found");
        }

        /// <summary>
        /// Same flow for a differencing disk; the parent file must already exist.
        /// </summary>
        public void Create(string file, string parent)
        {
            if (File.Exists(file))
                throw new ArgumentException("file: " + file + " exists");

            if (!File.Exists(parent))
                throw new ArgumentException("parent: " + parent + " does not exist");

            var folder = Directory.GetParent(file).FullName;
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            _diskPart.Create(file, parent);
            if (!File.Exists(file))
                throw new FileNotFoundException("file " + file + " was not found");
        }

        /// <summary>
        /// Attach and AttachAndGetDriveLetter only require that the file exists; the retry count
        /// and pause pass through unchanged.
        /// </summary>
        public void Attach(string file, int maxTries, int sleepMs)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");

            _diskPart.Attach(file, maxTries, sleepMs);
        }

        public char AttachAndGetDriveLetter(string file, int maxTries, int sleepMs)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");

            return _diskPart.AttachAndGetDriveLetter(file, maxTries, sleepMs);
        }

        public void Detach(string file)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");

            _diskPart.Detach(file);
        }

        /// <summary>
        /// ShellHWDetection is the Windows Shell Hardware Detection service, which reacts to newly
        /// arriving volumes; it is stopped while the disk is attached, partitioned and formatted,
        /// and the restart in finally runs whether Format succeeds or throws. Both service calls
        /// log errors instead of throwing.
        /// </summary>
        public void Format(string file, string label, int maxTries, int sleepMs)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");

            var serviceName = "ShellHWDetection";

            try
            {
                TryStopService(serviceName);
                // diskpart format vdisk
                _diskPart.Format(file, label, maxTries, sleepMs);
            }
            finally
            {
                TryStartService(serviceName);
            }
        }


        public void Mount(string file, string mountpoint, int maxTries, int sleepMs)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");

            // Any existing folder at mountpoint is deleted with all its contents and recreated
            // empty, since diskpart mounts a volume only to an empty folder.
            if (Directory.Exists(mountpoint))
                Directory.Delete(mountpoint, true);
            
            Directory.CreateDirectory(mountpoint);

            _diskPart.Mount(file, mountpoint, maxTries, sleepMs);

            // A successful mount turns the folder into a reparse point; if it did not, the disk is
            // detached and an ArgumentException is raised from finally, so it is thrown even when
            // the detach itself throws.
            if ((new FileInfo(mountpoint).Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
            {
                try
                {
                    _logManager.WriteError("mountpoint: " + mountpoint + " did not become a ReparsePoint, attempting cleanup");
                    _diskPart.Detach(file);
                }
                finally
                {
                    throw new ArgumentException("mountpoint: " + mountpoint + " did not become a ReparsePoint");
                }
            }
        }

        public void Unmount(string file, string mountpoint)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");

            // A null mountpoint skips the folder checks and the unmount only detaches; otherwise
            // the folder must exist and be a reparse point before diskpart runs, and must not be
            // one afterwards.
            if (mountpoint != null)
            {
                if (!Directory.Exists(mountpoint))
                    throw new ArgumentException("mountpoint: " + mountpoint + " does not exist");

                if ((new FileInfo(mountpoint).Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                    throw new ArgumentException("mountpoint: " + mountpoint + " is not a ReparsePoint");
            }

            _diskPart.Unmount(file, mountpoint);

            if (mountpoint != null && (new FileInfo(mountpoint).Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                throw new ArgumentException("mountpoint: " + mountpoint + " is still a ReparsePoint");
        }

        /// <summary>
        /// After diskpart merges the child into its parent, the child file is deleted here if it
        /// still exists, so a successful call leaves only the parent.
        /// </summary>
        public void Merge(string file)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");
            // diskpart Merge vDisk
            _diskPart.Merge(file);
            // check on file being gone, and delete if not
            if (File.Exists(file))
                File.Delete(file);
        }

        public void Compact(string file)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");
            // diskpart compact vDisk
            _diskPart.Compact(file);
        }

        public void Expand(string file, long newCapacityMegabytes)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");
            // diskpart expand vDisk maximum=megabytes
            _diskPart.Expand(file, newCapacityMegabytes);
        }

        public void Extend(string file, int partNumber, int maxTries, int sleepMs)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");
            // diskpart extend vDisk partNumber
            _diskPart.Extend(file, partNumber, maxTries, sleepMs);
        }
        #endregion

        /// <summary>
        /// Returns the length in kilobytes, rounded down; for example, 5,242,880 bytes gives 5120.
        /// The fileInfo.Exists test returns 0 if the file is removed between the two checks.
        /// </summary>
        public long Size(string file)
        {
            if (!File.Exists(file))
                throw new ArgumentException("file: " + file + " does not exist");
            var fileInfo = new FileInfo(file);
            return fileInfo.Exists ? fileInfo.Length / 1024 : 0;
        }

        #region private methods

        /// <summary>
        /// ServiceController.Stop only requests the stop and does not wait for the service to
        /// finish stopping; any failure, such as a missing service or lacking rights, is logged and
        /// not rethrown.
        /// </summary>
        private void TryStopService(string serviceName)
        {
            try
            {
                var service = new ServiceController(serviceName);
                service.Stop();
            }
            catch (Exception e)
            {
                _logManager.WriteError("unable to stop service: " + serviceName + " message: " + e.Message);
            }
        }

        /// <summary>
        /// Errors here, including starting a service that is already running, are logged rather
        /// than thrown, so the finally in Format cannot replace an exception from the diskpart
        /// work.
        /// </summary>
        private void TryStartService(string serviceName)
        {
            try
            {
                var service = new ServiceController(serviceName);
                service.Start();
            }
            catch (Exception e)
            {
                _logManager.WriteError("unable to start service: " + serviceName + " message: " + e.Message);
            }
        }

        #endregion
    }
}
