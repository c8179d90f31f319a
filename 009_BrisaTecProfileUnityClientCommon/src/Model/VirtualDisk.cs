/*
 * Holds one virtual disk as data: a mount location with drive letter selector or MountPath, a
 * storage type and Path, size, compression, disk type, a multisession flag and a Label.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class VirtualDisk
    {
        #region Ctors

        public VirtualDisk() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual DiskMountLocationType MountLocation { get; set; }

        public virtual DriveLetterType DriveLetter { get; set; }

        public virtual string MountPath { get; set; }

        public virtual VirtualDiskStorageType StorageType { get; set; }

        public virtual string Path { get; set; }

        /// <summary>
        /// Whole gigabytes as an int, 0 when unset, with no range check.
        /// </summary>
        public virtual int SizeInGb { get; set; }

        public virtual bool EnableCompression { get; set; }

        public virtual VirtualDiskType Type { get; set; }

        public virtual bool Multisession { get; set; }

        public virtual string Label { get; set; }

        #endregion
    }
}
