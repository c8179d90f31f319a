/*
 * Kinds of package storage: Vhd is 0, and the others follow as 1 to 4.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml
{
    public enum PackageType
    {
        Vhd = 0,
        LocalDisk,
        FlexDisk,
        Cloud,
        LwCloud
    }
}
