using System.Collections.Generic;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Folder operations over local and cloud paths, plus the store's region and bucket list.
    /// </summary>
    public interface ICloudDirectory : IDirectory
    {
        string GetRegion(string path);

        List<string> GetBuckets(string path);
    }
}
