/*
 * Wraps an IDiskPart with file-system checks before and after each virtual disk operation. Create
 * and CreateChild refuse an existing target, and CreateChild also needs its parent to exist. The
 * other public methods throw ArgumentException when the file is missing and only then call
 * diskpart. Because diskpart's exit code is not surfaced, Create, CreateChild and Mount confirm
 * success by inspecting the file or folder afterwards. Format stops the ShellHWDetection service
 * around the diskpart call and starts it again afterwards, logging service failures as warnings
 * instead of throwing.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.IO;
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public class VhdExeCommandV2 : IVhdExeCommandV2
    {
        private readonly IDiskPart _diskPart;
        private readonly ILogManager _logManager;

        public VhdExeCommandV2(ILogManager logManager, IDiskPart diskPart)
        {
            _logManager = logManager;
            _diskPart = diskPart;
        }

        /// <summary>
        /// The missing parent folder is created first, and the final existence check is the only
        /// sign that diskpart succeeded.
        /// </summary>
        [Log(Args = true)]
        public virtual void Create(string file, long sizeInMb, bool typeFixed)
        {
            if (File.Exists(file))
                throw new ArgumentException("file: " + file + " exists");
            if (sizeInMb <= 0)
                throw new ArgumentException(string.Format("sizeInMb: {0} <= 0", sizeInMb));
            string parentDirectory = Directory.GetParent(file).FullName;
            if (Directory.Exists(parentDirectory) == false)
                Directory.CreateDirectory(parentDirectory);
            _diskPart.Create(file, sizeInMb, typeFixed);
            if (File.Exists(file) == false)
                throw new FileNotFoundException("file " + file + " was not found");
        }

        /// <summary>
        /// Argument order is parent then file, the reverse of IDiskPart.Create(file, parent).
        /// </summary>
        [Log(Args = true)]
        public virtual void CreateChild(string parent, string file)
        {
            if (File.Exists(file))
                throw new ArgumentException("file: " + file + " exists");
            if (File.Exists(parent) == false)
                throw new ArgumentException("parent: " + parent + " does not exist");
            string parentDirectory = Directory.GetParent(file).FullName;
            if (Directory.Exists(parentDirectory) == false) Directory.CreateDirectory(parentDirectory);
            _diskPart.Create(file, parent);
            if (File.Exists(file) == false) throw new FileNotFoundException("file " + file + " was not found");
        }


        [Log(Args = true)]
        public virtual void Attach(string file)
        {
            if (File.Exists(file) == false) throw new ArgumentException("file: " + file + " does not exist");
            _diskPart.Attach(file);
        }

        [Log(Args = true)]
        public virtual void Detach(string file)
        {
            if (File.Exists(file) == false) throw new ArgumentException("file: " + file + " does not exist");
            _diskPart.Detach(file);
        }

        /// <summary>
        /// The finally block restarts the service even when the format throws, and it still runs
        /// when stopping failed. Both service helpers swallow their own errors, so only a diskpart
        /// exception escapes.
        /// </summary>
        [Log(Args = true)]
        public virtual void Format(string file, string label)
        {
            if (File.Exists(file) == false) throw new ArgumentException("file: " + file + " does not exist");
            const string serviceName = "ShellHWDetection";
            try
            {
                TryStopService(serviceName);
                _diskPart.Format(file, label);
            }
            finally
            {
                TryStartService(serviceName);
            }
        }

        [Log(Args = true)]
        public virtual void Mount(string file, string mountpoint)
        {
            if (File.Exists(file) == false)
                throw new ArgumentException("file: " + file + " does not exist");

            // Any existing folder is deleted recursively with its contents and recreated, so
            // diskpart always gets an empty folder to assign.
            if (Directory.Exists(mountpoint))
                Directory.Delete(mountpoint, true);
            Directory.CreateDirectory(mountpoint);
            _diskPart.Mount(file, mountpoint);
            // A successfully assigned mount folder becomes a reparse point, which is the success
            // signal here.
            if ((new FileInfo(mountpoint).Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                return;
            // The throw in finally always runs, so callers get this ArgumentException whether or
            // not the Detach cleanup succeeds, and it replaces any exception Detach raised.
            try
            {
                _logManager.WriteWarning("mountpoint: " + mountpoint + " did not become a ReparsePoint, attempting cleanup", Array.Empty<object>());
                _diskPart.Detach(file);
              }
            finally
            {
                throw new ArgumentException("mountpoint: " + mountpoint + " did not become a ReparsePoint");
            }
        }

        [Log(Args = true)]
        public virtual void Unmount(string file)
        {
            if (File.Exists(file) == false) throw new ArgumentException("file: " + file + " does not exist");
            _diskPart.Unmount(file);
        }

        [Log(Args = true)]
        public virtual void Merge(string file)
        {
            if (File.Exists(file) == false) throw new ArgumentException("file: " + file + " does not exist");
            _diskPart.Merge(file);
            // After the merge the child file is deleted, leaving only the parent, which now holds
            // the merged data.
            if (File.Exists(file)) File.Delete(file);
        }

        [Log(Args = true)]
        public virtual void Compact(string file)
        {
            if (File.Exists(file) == false) throw new ArgumentException("file: " + file + " does not exist");
            _diskPart.Compact(file);
        }

        [Log(Args = true)]
        public virtual long Size(string file)
        {
            // Returns kilobytes: for example 3,145,728 bytes gives 3072. It returns 0 only if the
            // file vanishes between the check and reading FileInfo.
            if (File.Exists(file) == false) throw new ArgumentException("file: " + file + " does not exist");
            FileInfo f = new FileInfo(file);
            return f.Exists ? f.Length / 1024L : 0L;
        }

         /// <summary>
         /// Stop is requested without waiting for the service to reach the stopped state, and any
         /// error, including a missing service, becomes a warning.
         /// </summary>
         [Log(Args = true)]
        protected virtual void TryStopService(string serviceName)
        {
            try
            {
                ServiceController o = new ServiceController(serviceName);
                o.Stop();
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("unable to stop service: " + serviceName + " message: " + ex.Message, Array.Empty<object>());
            }
        }

        /// <summary>
        /// Mirrors TryStopService: a start that fails, including for a service that is already
        /// running, is logged as a warning rather than thrown.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TryStartService(string serviceName)
        {
            try
            {
                ServiceController o = new ServiceController(serviceName);
                o.Start();
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("unable to start service: " + serviceName + " message: " + ex.Message, Array.Empty<object>());
            }
        }
            }
}
