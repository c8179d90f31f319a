using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography
{
    /// <summary>
    /// The hash of a folder: one entry per file (path relative to the folder and its hash) and
    /// the hash over all entries in path order.
    /// </summary>
    public class HashDirectoryData
    {
        public string Path { get; set; }
        public string Hash { get; set; }
        public List<HashFileData> Files { get; set; } = new List<HashFileData>();
    }

    public class HashFileData
    {
        public string RelativePath { get; set; }
        public string Hash { get; set; }
    }
}
