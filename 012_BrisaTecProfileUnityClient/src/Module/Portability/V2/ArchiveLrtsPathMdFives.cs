/*
 * One directory entry of the manifest: a path plus an archive-name-to-Md5 map, read by
 * ArchiveLrts.GetMd5.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal class ArchiveLrtsPathMdFives
    {
        #region properties
        public string Path { get; set; }

        public Dictionary<string, string> ArchiveMdFives { get; set; }
        #endregion properties
    }
}
