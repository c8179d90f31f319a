/*
 * One folder within an archive: its type and location, its staging file names, its include and
 * exclude pattern lists, and an IsMerge flag.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal class FolderArchive
    {
        
        #region properties
        public FilesystemFolderType Folder { get; set; }

        public bool IsMerge { get; set; }

        public string FolderPath { get; set; }

        public string FolderName { get; set; }

        public string StagingFile { get; set; }

        public string StagingPathFile { get; set; }

        public List<string> SearchPattern { get; set; }

        public List<string> ExcludePattern { get; set; }
        #endregion properties
    }
}
