/*
 * Enums for the Lou archive code, each with Unassigned as 0: compression levels from None to
 * Ultra, archive formats, and the internal archive version V1.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou
{
    public enum CompressionLevel
    {
        Unassigned = 0,
        None = 1,
        Fast = 2,
        Low = 3,
        Normal = 4,
        High = 5,
        Ultra = 6
    }

    public enum ArchiveFormat
    {
        Unassigned = 0,

        SevenZip = 1,
        Zip = 2,
        Tar = 3,
        Lou = 4
    }

    internal enum ArchiveVersion
    {
        Unassigned = 0,

        V1 = 1
    }
}
