using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
	/// <summary>
	/// if there are some prohibited directories in the FS tree, the methods wil return the 
	/// accessable one. So there is no exception (like UnauthorizedAccess) any more
	/// </summary>
	public class FilesystemSearch : IFilesystemSearch
	{
		/// <summary>
		/// Receives the skipped-entry reports written by GetFiles, GetDirectories and
		/// GetFilesAndFolders.
		/// </summary>
		private readonly ILogManager _logManager;
		
		#region settings

		/// <summary>
		/// default true: exclude patterns are matched in memory against the found entries instead of searching the filesystem again
		/// </summary>
		public readonly bool InMemoryExclude = true;

		/// <summary>
		/// try GetFiles/GetDirectories first and fall back to SafeGetFiles/SafeGetDirectories on failure
		/// </summary>
		public readonly bool TryUnsafeSearchFirst = true;

		#endregion

		#region public methods

		public FilesystemSearch(ILogManager logManager)
		{
			_logManager = logManager;
		}

		/// <summary>
		/// <para>try UnauthorizedAccessException -> SafeGetFiles</para>
		/// </summary>
		public virtual void GetFiles(string path, string searchPattern, SearchOption searchOption, List<string> results)
		{
			// If the one-call search fails anywhere in the tree, the whole search is rerun folder
			// by folder. Entries the failed call already added to results stay in place, so
			// results may then hold duplicates.
			if (TryUnsafeSearchFirst)
			{
				try
				{
					UnsafeGetFiles(path, searchPattern, searchOption, results);
				}
				catch (Exception ex)
				{
					_logManager.WriteInfo("UnsafeGetFiles failed with " + ex.GetType().Name + " " + ex.Message + ", running SafeGetFiles");

					SafeGetFiles(path, searchPattern, searchOption, results);
				}
			}
			else
			{
				SafeGetFiles(path, searchPattern, searchOption, results);
			}
		}

		/// <summary>
		/// <para>try UnauthorizedAccessException -> SafeGetDirectories</para>
		/// </summary>
		public virtual void GetDirectories(string path, string searchPattern, SearchOption searchOption, List<string> results)
		{
			if (TryUnsafeSearchFirst)
			{
				try
				{
					UnsafeGetDirectories(path, searchPattern, searchOption, results);
				}
				catch (Exception ex)
				{
					_logManager.WriteInfo("UnsafeGetDirectories failed with " + ex.GetType().Name + " " + ex.Message + ", running SafeGetDirectories");

					SafeGetDirectories(path, searchPattern, searchOption, results);
				}
			}
			else
			{
				SafeGetDirectories(path, searchPattern, searchOption, results);
			}
		}

		/// <summary>
		/// As GetFiles, but with skipReparsePoints no junction or symbolic link folder is entered.
		/// </summary>
		public virtual void GetFiles(string path, string searchPattern, SearchOption searchOption, List<string> results, bool skipReparsePoints)
		{
			if (!skipReparsePoints)
			{
				GetFiles(path, searchPattern, searchOption, results);
				return;
			}
			GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly, results);
			if (searchOption == SearchOption.TopDirectoryOnly) return;
			foreach (var subDir in NonReparseSubDirectories(path))
				GetFiles(subDir, searchPattern, searchOption, results, true);
		}

		/// <summary>
		/// As GetDirectories, but with skipReparsePoints junctions and symbolic link folders are
		/// neither listed nor entered.
		/// </summary>
		public virtual void GetDirectories(string path, string searchPattern, SearchOption searchOption, List<string> results, bool skipReparsePoints)
		{
			if (!skipReparsePoints)
			{
				GetDirectories(path, searchPattern, searchOption, results);
				return;
			}
			var found = new List<string>();
			GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly, found);
			results.AddRange(found.Where(x => (File.GetAttributes(x) & FileAttributes.ReparsePoint) == 0));
			if (searchOption == SearchOption.TopDirectoryOnly) return;
			foreach (var subDir in NonReparseSubDirectories(path))
				GetDirectories(subDir, searchPattern, searchOption, results, true);
		}

		private IEnumerable<string> NonReparseSubDirectories(string path)
		{
			var subDirs = new List<string>();
			GetDirectories(path, "*", SearchOption.TopDirectoryOnly, subDirs);
			return subDirs.Where(x => (File.GetAttributes(x) & FileAttributes.ReparsePoint) == 0);
		}

		/// <summary>
		/// <para>GetDirectories/GetFiles with possibility to specify exclude patterns and to return in one array</para>
		/// </summary>
		public List<string> GetFilesAndFolders(string path, IList<string> excludePatterns, IList<string> includePatterns, SearchOption searchOption)
		{
			// Collects paths that could not be read, grouped by exception type name. It is logged
			// once after the search.
			var removedFiles = new Dictionary<string, List<string>>();

			var results = GetFilesAndDirectories(path, excludePatterns, includePatterns, searchOption, removedFiles);

			LogProblemFiles(removedFiles);
			return results;
		}

		/// <summary>
		/// <para>GetDirectories/GetFiles for one search pattern, returned in one array</para>
		/// </summary>
		public List<string> GetFilesAndFolders(string path, string searchPattern, SearchOption searchOption)
		{
			var removedFiles = new Dictionary<string, List<string>>();
			var results = GetFilesAndDirectories(path, null, new[] { searchPattern } , searchOption, removedFiles);
			LogProblemFiles(removedFiles);
			return results;
		}


		/// <summary>
		/// Each include pattern is searched separately. Excludes are then matched in memory against
		/// the found entries, or searched again on disk when InMemoryExclude is off.
		/// </summary>
		protected List<string> GetFilesAndDirectories(string path, IList<string> excludePatterns, IList<string> includePatterns, SearchOption searchOption, Dictionary<string, List<string>> removedFiles)
		{
			var rtn = new List<string>();

			foreach (var includePattern in includePatterns)
			{
				rtn.AddRange(GetFilesAndDirectories(path, includePattern, searchOption, removedFiles));
			}

			var exclude = new List<string>();
			var excludeList = excludePatterns == null ? new List<string>() : excludePatterns.ToList();

			if (InMemoryExclude)
			{
				foreach (var excludePattern in excludeList)
				{
					exclude.AddRange(FilesystemMatch(rtn, excludePattern));
				}
			}
			else
			{
				foreach (var excludePattern in excludeList)
				{
					exclude.AddRange(GetFilesAndDirectories(path, excludePattern, searchOption, removedFiles));
				}
			}

			// The comparison ignores case, and Except also drops repeated entries.
			var results = rtn.Except(exclude, StringComparer.OrdinalIgnoreCase).ToList();

			var lengthExclude = new List<string>();

			// Also drops entries whose path contains an excluded entry as a substring, which
			// removes everything below an excluded folder. Unlike the step above, this check is
			// ordinal and case-sensitive.
			foreach (var result in rtn)
			{
				foreach (var exclPattern in exclude)
				{
					if (result.Contains(exclPattern))
					{
						lengthExclude.Add(result);
					}
				}
			}

			results = results.Except(lengthExclude).Distinct().ToList();

			return results;
		}

		#endregion

		#region GetFiles in parts

		protected virtual void UnsafeGetFiles(string path, string searchPattern, SearchOption searchOption, List<string> results)
		{
			// simple
			results.AddRange(System.IO.Directory.GetFiles(path, searchPattern, searchOption));
		}

		protected virtual void SafeGetFiles(string path, string searchPattern, SearchOption searchOption, List<string> results)
		{
			SafeGetFilesUnlogged(path, searchPattern, searchOption, results);
		}

		/// <summary>
		/// Lists the files of this folder first and then recurses into each subfolder. Any folder
		/// that cannot be read adds nothing and does not stop the search.
		/// </summary>
		protected void SafeGetFilesUnlogged(string path, string searchPattern, SearchOption searchOption, List<string> results)
		{
			// first self

			try
			{
				var selfResults = System.IO.Directory.GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
				results.AddRange(selfResults);
			}
			catch
			{
				// file not found or access denied
			}

			// subdirectories

			if (searchOption == SearchOption.TopDirectoryOnly) return;

			var dirResults = new string[] { };

			try
			{
				dirResults = System.IO.Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
			}
			catch
			{
				// Permission denied, ...
			}

			foreach (var result in dirResults)
			{
				try
				{
					SafeGetFilesUnlogged(result, searchPattern, searchOption, results);
				}
				catch
				{
					// Permission denied, ...
				}
			}
		}

		#endregion

		#region GetDirectories in parts

		protected virtual void UnsafeGetDirectories(string path, string searchPattern, SearchOption searchOption, List<string> results)
		{
			// simple
			results.AddRange(System.IO.Directory.GetDirectories(path, searchPattern, searchOption));
		}

		protected virtual void SafeGetDirectories(string path, string searchPattern, SearchOption searchOption, List<string> results)
		{
			SafeGetDirectoriesUnlogged(path, searchPattern, searchOption, results);
		}

		/// <summary>
		/// If a folder cannot be listed, that folder's own path is taken back out of results, so
		/// unreadable folders are not reported.
		/// </summary>
		protected void SafeGetDirectoriesUnlogged(string path, string searchPattern, SearchOption searchOption, List<string> results)
		{
			// first self

			var subDirs = new string[] { };

			try
			{
				subDirs = System.IO.Directory.GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);
			}
			catch
			{
				// file not found or access denied
				if (results.Contains(path))
					results.Remove(path);
			}

			results.AddRange(subDirs);

			// subdirectories

			if (searchOption == SearchOption.TopDirectoryOnly) return;

			foreach (var subdir in subDirs)
			{
				try
				{
					SafeGetDirectoriesUnlogged(subdir, searchPattern, searchOption, results);
				}
				catch
				{
					// Permission denied, ...
					if (results.Contains(subdir))
						results.Remove(subdir);
				}
			}
		}

		#endregion

		#region GetFilesAndDirectories

		protected virtual List<string> GetFilesAndDirectories(string path, string searchPattern, SearchOption searchOption, Dictionary<string, List<string>> removedFiles)
		{
			var results = new List<string>();

			// A null pattern or one starting with a backslash gives an empty result.
			if ((searchPattern == null) || (searchPattern.StartsWith("\\"))) return results;

			// patterns with subfolders like sub\file are split into path and pattern
			string newPath, newSearchPattern, additionalResultFromNewPath;
			AdjustPathAndPattern(path, searchPattern, out newPath, out newSearchPattern, out additionalResultFromNewPath);

			if (TryUnsafeSearchFirst)
			{
				try
				{
					results.AddRange(UnsafeGetFilesAndDirectories(newPath, newSearchPattern, searchOption, removedFiles));
				}
				catch (Exception ex)
				{
					_logManager.WriteInfo("UnsafeGetFilesAndDirectories failed with " + ex.GetType().Name + " " + ex.Message + ", running SafeGetFilesAndDirectories");

					results.AddRange(SafeGetFilesAndDirectories(newPath, newSearchPattern, searchOption, removedFiles));
				}
			}
			else
			{
				results.AddRange(SafeGetFilesAndDirectories(newPath, newSearchPattern, searchOption, removedFiles));

			}

			// A pattern ending in a plain name such as "sub\name" can point at a file. In that
			// case the path itself is added, but only if it is not already listed as a problem,
			// the search found something, and the path exists as a file rather than a folder.
			if (additionalResultFromNewPath != null)
			{
				var isAdded = false;

				foreach (var removedFile in removedFiles)
				{
					foreach (var removedFilename in removedFile.Value)
					{
						if (additionalResultFromNewPath == removedFilename)
							isAdded = true;
					}
				}

				if ((!isAdded) && (path != newPath) && (results.Count > 0) && (!Directory.Exists(newPath)) && File.Exists(newPath))
					results.Add(newPath);
			}

			return results;
		}

		protected virtual List<string> UnsafeGetFilesAndDirectories(string path, string searchPattern, SearchOption searchOption, Dictionary<string, List<string>> removedFiles)
		{
			// simple

			var dirs = System.IO.Directory.GetDirectories(path, searchPattern, searchOption);
			var files = System.IO.Directory.GetFiles(path, searchPattern, searchOption);

			// put it together

			var rtnTmp = new List<string>();
			rtnTmp.AddRange(dirs);
			rtnTmp.AddRange(files);
			// The sort uses the default culture-aware string comparison.
			return rtnTmp.OrderBy(x => x).ToList();
		}

		protected virtual List<string> SafeGetFilesAndDirectories(string path, string searchPattern, SearchOption searchOption, Dictionary<string, List<string>> removedFiles)
		{
			return SafeGetFilesAndDirectoriesUnlogged(path, searchPattern, searchOption, removedFiles).ToList();
		}

		/// <summary>
		/// The subfolder results are lazy and are only built when the caller enumerates them.
		/// Failures in deeper folders are therefore recorded in removedFiles during that
		/// enumeration, not during this call.
		/// </summary>
		protected IEnumerable<string> SafeGetFilesAndDirectoriesUnlogged(string path, string searchPattern, SearchOption searchOption, Dictionary<string, List<string>> removedFiles)
		{
			try
			{
				var results = Enumerable.Empty<string>();

				if (searchOption == SearchOption.AllDirectories)
				{
					string[] subDirs;
					try
					{
						subDirs = System.IO.Directory.GetDirectories(path);
					}
					catch (Exception ex)
					{
						AddFileException(ex, path, removedFiles);
						return Enumerable.Empty<string>();
					}

					try
					{
						// Entries from subfolders come before the entries of the current folder.
						results = subDirs.AsEnumerable()
							.SelectMany(x =>
							{
								try
								{
									return SafeGetFilesAndDirectoriesUnlogged(x, searchPattern, searchOption, removedFiles);
								}
								catch (Exception ex)
								{
									AddFileException(ex, x, removedFiles);
									return Enumerable.Empty<string>();
								}
							});
					}
					catch (Exception ex)
					{
						AddFileException(ex, path, removedFiles);
						return Enumerable.Empty<string>();
					}
				}

				var dirs = new string[] { };
				try
				{
					dirs = System.IO.Directory.GetDirectories(path, searchPattern);
				}
				catch (Exception ex)
				{
					AddFileException(ex, path, removedFiles);
				}

				var files = new string[] { };
				try
				{
					files = System.IO.Directory.GetFiles(path, searchPattern);
				}
				catch (Exception ex)
				{
					AddFileException(ex, path, removedFiles);
				}

				var lastResults = new List<string>();
				lastResults.AddRange(dirs);
				lastResults.AddRange(files);

				results = results
					.Concat(lastResults);

				return results;
			}
			catch (Exception ex)
			{
				AddFileException(ex, path, removedFiles);
				return Enumerable.Empty<string>();
			}
		}

		#endregion

		#region helpers

		/// <summary>
		/// Example: path "C:\P" and pattern "sub\a.lnk" give newPath "C:\P\sub" and pattern
		/// "a.lnk". Pattern "sub\x" gives the same newPath and also returns it as
		/// additionalResultFromNewPath, because "x" has no '.' or '*'.
		/// </summary>
		internal static void AdjustPathAndPattern(string path, string searchPattern, out string newPath, out string newSearchPattern, out string additionalResultFromNewPath)
		{
			newPath = path;
			newSearchPattern = searchPattern;
			additionalResultFromNewPath = null;

			if ((newSearchPattern == null) || (!newSearchPattern.Contains("\\"))) return;

			var lastPos = searchPattern.LastIndexOf("\\", StringComparison.Ordinal);
			var subdir = searchPattern.Substring(0, lastPos);
			newPath = Path.Combine(path, subdir);
			newSearchPattern = searchPattern.Substring(lastPos + 1);

			if ((!newSearchPattern.Contains(".")) && (!newSearchPattern.Contains("*")))
				additionalResultFromNewPath = newPath;

			// A pattern ending in a backslash, such as "sub\", lists everything in that subfolder.
			if (newSearchPattern == "")
				newSearchPattern = "*";
		}

		/// <summary>
		/// <para>transform a wild-pattern like using * and ? to regular expressions</para>
		/// </summary>
		internal static string WildPatternToRegex(string wildPattern)
		{
			if (wildPattern == null) return null;

			// Example: "*.lnk" becomes "^.*\.lnk$". '?' becomes ".?", so it also matches no
			// character at all.
			var rtn = "^" + Regex.Escape(wildPattern).Replace("\\*", ".*").Replace("\\?", ".?") + "$";

			return rtn;
		}

		/// <summary>
		/// <para>example: *.sln to find all sln-files</para>
		/// </summary>
		internal static List<string> FilesystemMatch(List<string> files, string pattern)
		{
			var sb = new List<string>();

			if (string.IsNullOrEmpty(pattern)) return sb;

			var adjustedPattern = pattern;
			// "*.*" and "." both mean every entry.
			adjustedPattern = adjustedPattern.Equals("*.*") ? "*" : adjustedPattern;
			adjustedPattern = adjustedPattern.Equals(".") ? "*" : adjustedPattern;
			// Example: "Tools\*.lnk" becomes "*\Tools\*.lnk". Patterns with a folder part are
			// matched against the full path, and all others against the file name only.
			adjustedPattern = adjustedPattern.Contains("\\") && !adjustedPattern.StartsWith("*\\") ? "*\\" + adjustedPattern : adjustedPattern;
			var searchWithFolder = adjustedPattern.Contains("\\");
			var regex = WildPatternToRegex(adjustedPattern);

			foreach (var file in files)
			{

				var filenameOnly = Path.GetFileName(file) ?? "";

				if (Regex.IsMatch((searchWithFolder ? file : filenameOnly), regex, RegexOptions.IgnoreCase))
					sb.Add(file);
			}

			var returnValue = sb.OrderBy(x => x).Distinct().ToList();

			return returnValue;
		}

		private static void AddFileException(Exception exception, string file, Dictionary<string, List<string>> removedFiles)
		{
			if (removedFiles == null) return;

			// Entries are grouped under the short exception type name, for example
			// "UnauthorizedAccessException".
			var key = exception.GetType().Name;

			if (removedFiles.ContainsKey(key))
				removedFiles[key].Add(file);
			else
				removedFiles.Add(key, new List<string> { file });
		}

		private void LogProblemFiles(Dictionary<string, List<string>> removedFiles)
		{
			if ((removedFiles != null) && (removedFiles.Count > 0))
			{
				_logManager.WriteDebug("the following files were removed because of problems");

				foreach (var affected in removedFiles)
				{
					_logManager.WriteDebug("   " + affected.Key);

					foreach (var filename in affected.Value)
					{
						_logManager.WriteDebug("      " + filename);
					}
				}
			}
		}

		#endregion
	}
}
