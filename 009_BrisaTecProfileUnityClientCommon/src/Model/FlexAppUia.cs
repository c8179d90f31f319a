/*
 * Describes storage for one entry: a storage type, a mount location with a drive letter selector
 * or MountPath, a root folder, and VHD path, size, compression and type settings.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class FlexAppUia
    {
        #region Ctors

        public FlexAppUia() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual FlexAppStorageType StorageType { get; set; }

        public virtual DiskMountLocationType MountLocation { get; set; }

        public virtual DriveLetterType DriveLetter { get; set; }

        /// <summary>
        /// MountPath is the only non-virtual property in this class.
        /// </summary>
        public string MountPath { get; set; }

        public virtual string RootFolder { get; set; }

        public virtual FlexAppPlaybackType Playback { get; set; }

        public virtual string VhdPath { get; set; }

        /// <summary>
        /// Whole gigabytes as an int; 0 when unset and not range-checked here.
        /// </summary>
        public virtual int VhdSizeInGb { get; set; }

        public virtual bool EnableVhdCompression { get; set; }

        public virtual VirtualDiskType VhdType { get; set; }

        public virtual bool ReportAnonymousStats { get; set; }

        #endregion
    }
}
