using System;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// What a file system knows about one file; a time is null where the store keeps none.
    /// </summary>
    public class FsFileInfo
    {
        public string FullName { get; set; }

        public long Length { get; set; }

        public DateTime? LastWriteTimeUtc { get; set; }
    }
}
