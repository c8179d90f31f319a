/*
 * Names an ini file and, for each filesystem folder type, the list of delete patterns for that
 * folder.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal class FolderArchiveIni
    {
        
        #region properties
        public string File { get; set; }

        public Dictionary<FilesystemFolderType, List<string>> DeletePatterns { get; set; }
        #endregion properties
        
    }
}
