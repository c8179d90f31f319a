using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    /// <summary>
    /// Makes names safe for Windows paths: each character Windows refuses is replaced by '_'. The
    /// Windows sets are used on every platform, so a name sanitizes the same everywhere.
    /// </summary>
    public static class PathUtil
    {
        private static readonly char[] InvalidPathChars = "\"<>|".Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();
        private static readonly char[] InvalidFileNameChars = InvalidPathChars.Concat(@":*?\/").ToArray();

        /// <summary>For one path segment, e.g. "DOMAIN\user" gives "DOMAIN_user".</summary>
        public static string SanitizeFileName(string fileName)
        {
            return Replace(fileName, InvalidFileNameChars);
        }

        /// <summary>For a whole path: separators and the drive colon stay, e.g. "c:\a|b" gives "c:\a_b".</summary>
        public static string SanitizePath(string path)
        {
            return Replace(path, InvalidPathChars);
        }

        private static string Replace(string text, char[] invalid)
        {
            return text == null ? null : new string(text.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
