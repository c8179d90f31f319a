using System;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// What a file system knows about one folder; a time is null where the store keeps none.
    /// </summary>
    public class FsDirectoryInfo
    {
        public string FullName { get; set; }

        public DateTime? CreationTimeUtc { get; set; }
    }
}
