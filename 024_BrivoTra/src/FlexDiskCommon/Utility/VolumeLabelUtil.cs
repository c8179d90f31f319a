using System.Linq;

namespace FlexDisk.Common.Utility
{
    public static class VolumeLabelUtil
    {
        /// <summary>
        /// "Profile-" and the user's name, as an NTFS label goes on a command line: letters, digits,
        /// '-', '_' and '.' only, at most 32 characters. "DOMAIN\bob smith" gives "Profile-DOMAINbobsmith".
        /// </summary>
        public static string GetProfileDiskVolumeLabel(string userName)
        {
            var label = "Profile-" + new string((userName ?? "").Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.').ToArray());
            return label.Length > 32 ? label.Substring(0, 32) : label;
        }
    }
}
