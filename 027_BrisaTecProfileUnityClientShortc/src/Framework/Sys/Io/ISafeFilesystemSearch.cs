/*
 * Declares directory searches. GetFiles and GetDirectories append matches to a list the caller
 * passes in, so one list can gather several calls. The GetFilesAndFolders overloads return a list
 * instead, filtered by one pattern or by include and exclude lists.
 */
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Io
{
    public interface ISafeFilesystemSearch
    {
        void GetFiles(string path, string searchPattern, SearchOption searchOption, List<string> results);
        void GetDirectories(string path, string searchPattern, SearchOption searchOption, List<string> results);
        List<string> GetFilesAndFolders(string path, string searchPattern, SearchOption searchOpt);
        List<string> GetFilesAndFolders(string path, IList<string> excludePatterns, IList<string> includePatterns, SearchOption searchOption);
    }
}
