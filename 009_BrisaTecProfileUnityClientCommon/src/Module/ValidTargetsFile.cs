/*
 * Keeps, for each file prefix, a plain text file of shortcut target paths in one folder under the
 * machine temp directory. Read turns the file into a list of unique, non-blank lines. Add and
 * Remove both call Read, merge in or take away the link targets of the given package XML objects,
 * sort the result and rewrite the whole file, creating the folder when it is missing. Delete
 * removes the file for one prefix, and DeleteAll removes the folder with every prefix's file in
 * it. The folder path is worked out once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Common.Module
{
    public class ValidTargetsFile : IValidTargetsFile
    {
	    private readonly ILogManager _logManager;
	    /// <summary>
	    /// Set from Folder() at construction. It is kept unexpanded here, and only FileNameAndPath
	    /// expands environment variables in it.
	    /// </summary>
	    internal string _folder;

	    public ValidTargetsFile(ILogManager logManager)
	    {
		    _logManager = logManager;
		    _folder = Folder();
	    }

        public virtual IList<string> Read(string filePrefix)
        {
            var file = FileNameAndPath(filePrefix, _folder);
            // A missing file reads as an empty list, so the first Add starts from nothing.
            if (!File.Exists(file))
            {
                return new List<string>();
            }
            // Lines are split only on CRLF. For example, "a\r\n\r\nb\r\n" gives ["a","b"], while a
            // file that uses bare LF endings stays one entry.
            var strings = File.ReadAllText(file).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var list = new List<string>();
            list.AddRange(strings);
	        // Distinct is case-sensitive and keeps the first occurrence in file order.
	        return list.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
        }

        public virtual void Add(string filePrefix, IList<PackageXml> packageXmls)
        {
            var targets = new List<string>();
            var existingTargets = (Read(filePrefix)).ToList();
            _logManager?.WriteDebug("existing targets:");
            existingTargets.ForEach(x => _logManager?.WriteDebug($"   {x}"));
            // Null links are skipped through x?.Target, and empty targets are dropped.
            var addedTargets = packageXmls.SelectMany(x => x.Links).Select(x => x?.Target).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            // When there is nothing to add, the method returns before the file is touched, so no
            // file is created.
            if (addedTargets.Count == 0)
            {
                return;
            }
            targets.AddRange(existingTargets);
            targets.AddRange(addedTargets);
            // The merged list is sorted with the default string comparer, so the file content is
            // the same whatever order the targets were added in.
            targets = targets.Distinct().OrderBy(x => x).ToList();
            _logManager?.WriteDebug("final targets:");
            targets.ForEach(x => _logManager?.WriteDebug($"   {x}"));
            var file = FileNameAndPath(filePrefix, _folder);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            var sb = new StringBuilder();
            targets.ForEach(x => sb.AppendLine(x));
            _logManager?.WriteDebug($"writing file={file}");
	        // The folder may be gone after DeleteAll, so it is recreated before writing.
	        if (!Directory.Exists(_folder))
	        {
		        Directory.CreateDirectory(_folder);
	        }
            File.WriteAllText(file, sb.ToString());
        }

        public virtual void Remove(string filePrefix, IList<PackageXml> packageXmls)
        {
            var targets = new List<string>();
            var existingTargets = (Read(filePrefix)).ToList();
            _logManager?.WriteDebug("existing targets:");
            existingTargets.ForEach(x => _logManager?.WriteDebug($"   {x}"));
            var removedTargets = packageXmls.SelectMany(x => x.Links).Select(x => x?.Target).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            if (removedTargets.Count == 0)
            {
                return;
            }
            targets.AddRange(existingTargets);
            // Matching is exact and case-sensitive. Existing [A, B] with removed [b] stays [A, B].
            targets.RemoveAll(removedTargets.Contains);
            targets = targets.Distinct().OrderBy(x => x).ToList();
            _logManager?.WriteDebug("new targets:");
            targets.ForEach(x => _logManager?.WriteDebug($"   {x}"));
            var file = FileNameAndPath(filePrefix, _folder);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            var sb = new StringBuilder();
            targets.ForEach(x => sb.AppendLine(x));
            _logManager?.WriteDebug($"writing file={file}");
	        if (!Directory.Exists(_folder))
	        {
		        Directory.CreateDirectory(_folder);
	        }
            File.WriteAllText(file, sb.ToString());
        }

        public virtual void Delete(string filePrefix)
        {
	        var file = FileNameAndPath(filePrefix, _folder);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        public virtual void DeleteAll()
        {
            if (Directory.Exists(_folder))
            {
                // The recursive delete removes the files of every prefix at once.
                Directory.Delete(_folder, true);
            }
        }

        internal static string Folder()
        {
            // This uses the machine Temp variable rather than the user's Temp, so the path does
            // not change with the user profile. Where there are no machine variables (Mono on
            // Linux gives null), the process temp folder is used.
            return Path.Combine(Environment.GetEnvironmentVariable("Temp", EnvironmentVariableTarget.Machine) ?? Path.GetTempPath(), "flexappdia");
        }

        internal static string FileNameAndPath(string filePrefix, string path)
        {
            return Path.Combine(Environment.ExpandEnvironmentVariables(path), filePrefix + ".targets.txt");
        }
    }
}
