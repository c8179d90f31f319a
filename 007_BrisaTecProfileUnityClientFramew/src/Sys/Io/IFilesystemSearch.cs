/*
 * Declares file and directory searches that add matches into a caller-supplied list, overloads
 * that can skip reparse points, and combined file-and-folder searches that return a new list,
 * optionally filtered by include and exclude patterns.
 */
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    public interface IFilesystemSearch
    {
        void GetFiles(string path, string searchPattern, SearchOption searchOption, List<string> results);
        void GetDirectories(string path, string searchPattern, SearchOption searchOption, List<string> results);
        void GetFiles(string path, string searchPattern, SearchOption searchOption, List<string> results, bool skipReparsePoints);
        void GetDirectories(string path, string searchPattern, SearchOption searchOption, List<string> results, bool skipReparsePoints);
		List<string> GetFilesAndFolders(string path, string searchPattern, SearchOption searchOpt);
		List<string> GetFilesAndFolders(string path, IList<string> excludePatterns, IList<string> includePatterns, SearchOption searchOption);
	}
}
