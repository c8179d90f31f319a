/*
 * Shortens GUIDs to 22-character base64 text and supplies new GUIDs through IGuidProvider.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public static class GuidExtensions
    {
        public static string ToShortGuid(this System.Guid guid)
        {
            // Sixteen bytes encode to 24 base64 characters ending in "=="; dropping those two
            // characters and swapping / and + gives path- and URL-friendly text.
            return System.Convert.ToBase64String(guid.ToByteArray()).Substring(0, 22).Replace("/", "_").Replace("+", "-");
        }

        public static string ToShortGuid(this string guid)
        {
            return new System.Guid(guid).ToShortGuid();
        }
    }

    internal class GuidProvider : IGuidProvider
    {
        public System.Guid NewGuid { get { return System.Guid.NewGuid(); } }
    }
}
