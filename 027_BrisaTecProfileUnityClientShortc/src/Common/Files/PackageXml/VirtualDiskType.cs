/*
 * How a package's virtual disk is allocated: Fixed is 0 and Expandable is 1.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml
{
    public enum VirtualDiskType
    {
        Fixed = 0,
        Expandable
    }
}
