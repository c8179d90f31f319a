/*
 * Builds, writes and reads the last-run-timestamp file of classic archives: a header line, then
 * "[path]" sections, each followed by FileName=Md5 lines. Translate groups a flat list of archives
 * by path into that structure, and Serialize writes it to ArchiveLrts.File. Deserialize rebuilds
 * it from disk and returns null for a missing file or a malformed one.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    class ClassicArchiveLrtsSerializer : IClassicArchiveLrtsSerializer
    {
        internal const string Header = "; ProfileUnity Last Run Timestamp";
        internal const string FileName = "ProfileUnity.lrts";

        public ArchiveLrts Deserialize(string file)
        {
            if (!File.Exists(file))
                return null;

            var archiveLrts = new ArchiveLrts();
            archiveLrts.FileName = Path.GetFileName(file);
            archiveLrts.Path = Path.GetDirectoryName(file);
            archiveLrts.PathMdFives = new List<ArchiveLrtsPathMdFives>();

            var lines = File.ReadAllText(file)
                .Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();

            // The first non-blank line must match the header exactly.
            if (lines[0] != Header) return null;
            lines.RemoveAt(0);

            ArchiveLrtsPathMdFives archiveLrtsPathMdFives = null;

            foreach (var line in lines)
            {
                var split = line.Split('=');

                // A bracketed line opens a new section, and the key=value lines that follow go
                // into the most recent section.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    archiveLrtsPathMdFives = new ArchiveLrtsPathMdFives();
                    archiveLrtsPathMdFives.Path = line.Substring(1, line.Length - 2);

                    archiveLrtsPathMdFives.ArchiveMdFives = new Dictionary<string, string>();
                    archiveLrts.PathMdFives.Add(archiveLrtsPathMdFives);
                }
                else if (split.Length == 2)
                {
                    var key = split[0];
                    var value = split[1];

                    // A key=value line before any section header rejects the file. A repeated key
                    // within one section makes Dictionary.Add throw.
                    if (archiveLrtsPathMdFives == null) return null;
                    archiveLrtsPathMdFives.ArchiveMdFives.Add(key, value);
                }
                else return null;
            }

            return archiveLrts;
        }

        public void Serialize(ArchiveLrts archiveLrts)
        {
            if (archiveLrts == null) return;

            var lines = new System.Text.StringBuilder();

            // Nothing is written when no section holds an entry, so an empty ArchiveLrts leaves
            // any existing file untouched.
            if (archiveLrts.PathMdFives.Sum(x => x.ArchiveMdFives.Count) <= 0) return;

            lines.AppendLine(Header);

            foreach (var archiveLrtsPathMdFives in archiveLrts.PathMdFives)
            {
                if (archiveLrtsPathMdFives == null) return;
                if (archiveLrtsPathMdFives.ArchiveMdFives.Count <= 0) return;

                lines.AppendLine("[" + archiveLrtsPathMdFives.Path + "]");

                foreach (var keyValuePair in archiveLrtsPathMdFives.ArchiveMdFives)
                {
                    var key = keyValuePair.Key;
                    var value = keyValuePair.Value;

                    lines.AppendLine(key + "=" + value);
                }
            }

            // The output is the header, then for each section its "[path]" line and its "name=md5"
            // lines, in the order the dictionary enumerates them.
            File.WriteAllText(archiveLrts.File, lines.ToString());
        }

        /// <summary>
        /// Path is left null and FileName is set to ProfileUnity.lrts. Null entries are dropped, so
        /// a list holding only nulls gives an ArchiveLrts with no sections.
        /// </summary>
        public ArchiveLrts Translate(List<ClassicArchive> classicArchives)
        {
            if (classicArchives.Count == 0) return null;

            var archiveLrts = new ArchiveLrts();
            archiveLrts.Path = null;
            archiveLrts.FileName = FileName;
            archiveLrts.PathMdFives = new List<ArchiveLrtsPathMdFives>();

            foreach (var items in classicArchives.Where(x => x != null).GroupBy(x => x.Path))
            {
                var archiveLrtsPathMdFives = new ArchiveLrtsPathMdFives();
                archiveLrtsPathMdFives.Path = items.Key;
                archiveLrtsPathMdFives.ArchiveMdFives = new Dictionary<string, string>();

                archiveLrts.PathMdFives.Add(archiveLrtsPathMdFives);

                foreach (var classicArchive in items)
                {
                    // Within one path a repeated file name keeps the last Md5: a.7z with md5 X
                    // followed by a.7z with md5 Y gives a.7z=Y.
                    if (archiveLrtsPathMdFives.ArchiveMdFives.ContainsKey(classicArchive.FileName))
                        archiveLrtsPathMdFives.ArchiveMdFives[classicArchive.FileName] = classicArchive.Md5;
                    else archiveLrtsPathMdFives.ArchiveMdFives.Add(classicArchive.FileName, classicArchive.Md5);
                }
            }

            return archiveLrts;
        }
    }
}
