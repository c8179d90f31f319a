/*
 * Declares package storage kinds, numbered 0 to 5, and virtual disk types, numbered 0 to 1, with
 * explicit values.
 */
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Common.Files.PackageXml
{
    public enum PackageType
    {
        Vhd = 0,
        LocalDisk = 1,
        FlexDisk = 2,
        Cloud = 3,
        LwCloud = 4,
        VhdxO = 5
    }

    public enum VirtualDiskType
    {
        Fixed = 0,
        Expandable = 1
    }
}
