/*
 * Holds a manifest stored at Path/FileName. For each directory path, it maps archive file names to
 * their Md5 strings, and GetMd5 reads from that map.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal class ArchiveLrts
    {

        #region properties
        public string FileName { get; set; }

        public string Path { get; set; }

        public string File => System.IO.Path.Combine(Path, FileName);

        public List<ArchiveLrtsPathMdFives> PathMdFives { get; set; }

        #endregion properties

        #region method
        /// <summary>
        /// Finds the first entry whose Path equals path exactly (ordinal, case-sensitive). It
        /// returns null when that entry or the file-name key is missing. PathMdFives must be
        /// non-null.
        /// </summary>
        public string GetMd5(string path, string archiveFileName)
        {
            var archiveLrtsPathMd5 = PathMdFives.FirstOrDefault(x => x.Path == path);
            if (archiveLrtsPathMd5 != null && archiveLrtsPathMd5.ArchiveMdFives.ContainsKey(archiveFileName))
            {
                return (archiveLrtsPathMd5.ArchiveMdFives[archiveFileName]);
            }

            return (null);
        }
        #endregion method
    }
}
