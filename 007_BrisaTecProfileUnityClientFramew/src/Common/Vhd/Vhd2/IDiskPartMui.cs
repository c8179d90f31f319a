/*
 * Exposes two read-only strings, GetNoVolumes and GetNoDiskSelected.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2
{
    public interface IDiskPartMui
    {
        string GetNoVolumes { get; }
        string GetNoDiskSelected { get; }
    }
}
