using System;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// Recognises and splits cloud paths: S3://bucket/key, AZ://container/blob, GS://bucket/object.
    /// The protocol is matched without regard to case; backslashes after it count as slashes.
    /// </summary>
    public static class CPath
    {
        public const string S3 = "S3://";
        public const string Azure = "AZ://";
        public const string Google = "GS://";

        public static bool IsS3(string path)
        {
            return path != null && path.StartsWith(S3, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsAzure(string path)
        {
            return path != null && path.StartsWith(Azure, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsGoogle(string path)
        {
            return path != null && path.StartsWith(Google, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCloud(string path)
        {
            return IsS3(path) || IsAzure(path) || IsGoogle(path);
        }

        public static FileSystemCategory Category(string path)
        {
            if (IsCloud(path))
            {
                return FileSystemCategory.Cloud;
            }
            if (path != null && (path.StartsWith(@"\\") || path.StartsWith("//")))
            {
                return FileSystemCategory.Other;
            }
            return FileSystemCategory.Local;
        }

        /// <summary>
        /// Splits a cloud path into its protocol ("S3", "AZ", "GS"), bucket (container) and key
        /// (blob name, "" for the bucket itself). Throws for a path that is not a cloud path.
        /// </summary>
        public static void Parse(string path, out string protocol, out string bucket, out string key)
        {
            if (!IsCloud(path))
            {
                throw new ArgumentException("not a cloud path: '" + path + "'", nameof(path));
            }
            protocol = path.Substring(0, 2).ToUpperInvariant();
            string rest = path.Substring(S3.Length).Replace('\\', '/').TrimStart('/');
            int slash = rest.IndexOf('/');
            bucket = slash < 0 ? rest : rest.Substring(0, slash);
            key = slash < 0 ? "" : rest.Substring(slash + 1);
        }

        /// <summary>
        /// Builds PROTOCOL://bucket/key, dropping the slash when the key is empty.
        /// </summary>
        public static string Build(string protocol, string bucket, string key)
        {
            return protocol + "://" + bucket + (string.IsNullOrEmpty(key) ? "" : "/" + key);
        }
    }
}
