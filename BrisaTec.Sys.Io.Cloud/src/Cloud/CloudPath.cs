using System.Linq;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Path handling for any path: cloud paths are joined and split on "/", other paths by
    /// System.IO.Path.
    /// </summary>
    public class CloudPath : ICloudPath
    {
        public bool IsCloud(string path)
        {
            return CPath.IsCloud(path);
        }

        public bool IsS3(string path)
        {
            return CPath.IsS3(path);
        }

        public bool IsAzure(string path)
        {
            return CPath.IsAzure(path);
        }

        public bool IsGoogle(string path)
        {
            return CPath.IsGoogle(path);
        }

        public FileSystemCategory Category(string path)
        {
            return CPath.Category(path);
        }

        public void Parse(string path, out string protocol, out string bucket, out string key)
        {
            CPath.Parse(path, out protocol, out bucket, out key);
        }

        public string Combine(params string[] paths)
        {
            // With no parts, or a first part that is not a cloud path, every part is joined by the
            // local rules of System.IO.Path.
            if (paths.Length == 0 || !CPath.IsCloud(paths[0]))
            {
                return System.IO.Path.Combine(paths);
            }
            // Empty parts are dropped. The first part keeps its leading protocol and loses only
            // trailing slashes, and the rest lose slashes at both ends, so "X/", "/dir/" and "f"
            // give "X/dir/f".
            return string.Join("/", paths.Where(p => !string.IsNullOrEmpty(p))
                .Select((p, i) => i == 0 ? p.TrimEnd('/', '\\') : p.Trim('/', '\\')));
        }

        public string GetFileName(string path)
        {
            if (!CPath.IsCloud(path))
            {
                return System.IO.Path.GetFileName(path);
            }
            // Backslashes count as separators too. With no slash at all, LastIndexOf gives -1 and
            // the whole path is returned.
            string normal = path.Replace('\\', '/');
            return normal.Substring(normal.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// For a cloud path, everything before the last "/"; null for a bucket itself.
        /// </summary>
        public string GetDirectoryName(string path)
        {
            if (!CPath.IsCloud(path))
            {
                return System.IO.Path.GetDirectoryName(path);
            }
            // The trailing slash is trimmed so that "a/b/" gives "a", not "a/b". A slash found
            // within the first CPath.S3.Length characters, or none at all, gives null.
            string normal = path.Replace('\\', '/').TrimEnd('/');
            int slash = normal.LastIndexOf('/');
            return slash < CPath.S3.Length ? null : normal.Substring(0, slash);
        }
    }
}
