using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    /// <summary>
    /// Contract for per-package child disks: creation and mounting report failed packages through
    /// out lists, while deletion and unmounting report nothing and leave parent disks in place.
    /// </summary>
    interface IVhdManager
    {
        /// <summary>
        /// create virtual disk.
        /// </summary>
        void CreateChildren(List<Package> packages, out List<Package> failedPackages, bool fast);

        /// <summary>
        /// delete virtual disk of child disk, do not delete parent disk.
        /// </summary>
        void DeleteChildren(List<Package> packages);

        /// <summary>
        /// mount dia files.
        /// </summary>
        void MountChildren(List<Package> packages, out List<Package> failedPackages);

        /// <summary>
        /// unmount dia files.
        /// </summary>
        void UnmountChildren(List<Package> packages);
    }
}
