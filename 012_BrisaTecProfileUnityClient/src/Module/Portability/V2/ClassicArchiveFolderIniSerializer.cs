/*
 * Reads and writes the folder delete list of a classic archive: a "[Delete]" header followed by
 * one FolderType=patterns line per folder type. Deserialize returns null for a missing file or for
 * most format errors, and Serialize writes a file only when there is something to put in it.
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

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    class ClassicArchiveFolderIniSerializer : IClassicArchiveFolderIniSerializer
    {
        internal const string Delete = "[Delete]";

        public FolderArchiveIni Deserialize(string file)
        {
            if (!File.Exists(file)) return null;

            var archive = new FolderArchiveIni();
            archive.File = file;
            archive.DeletePatterns = new Dictionary<FilesystemFolderType, List<string>>();

            // Splitting on CRLF with empty entries removed drops blank lines, so the header check
            // looks at the first non-blank line.
            var lines = File.ReadAllText(file)
                .Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (lines[0] != Delete) return null;
            lines.RemoveAt(0);

            foreach (var line in lines)
            {
                // Split has no limit, so a pattern containing '=' produces more than two parts and
                // rejects the file.
                var split = line.Split('=');
                if (split.Length != 2) return null;

                var key = split[0];
                var value = split[1];

                // An empty pattern list rejects the whole file. Serialize writes "*" for empty
                // patterns and no line for a folder type without any, so its output never hits this.
                if(string.IsNullOrEmpty(value)) return null;

                FilesystemFolderType filesystemFolderType;
                try
                {
                    // Any exception from translating the key, such as one for an unknown folder
                    // name, becomes a null result.
                    filesystemFolderType = ClassicArchiveTranslator.ToFolder(key);
                }
                catch
                {
                    return null;
                }

                List<string> patterns;

                // Commas take priority: a value holding any comma is split only on commas, so tabs
                // in that value stay inside the patterns; otherwise the value is split on tabs.
                if (value.Contains(","))
                {
                    patterns = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                    patterns = value.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }

                // A second line for the same folder type makes Dictionary.Add throw, and that
                // exception is not caught here.
                archive.DeletePatterns.Add(filesystemFolderType, patterns);
            }

            return archive;
        }

        public void Serialize(FolderArchiveIni folderArchiveIni)
        {
            var lines = new System.Text.StringBuilder();

            if (folderArchiveIni.DeletePatterns.Count > 0)
            {
                lines.AppendLine(Delete);
            }

            foreach (var deletePattern in folderArchiveIni.DeletePatterns)
            {
                var key = ClassicArchiveTranslator.ToName(deletePattern.Key);
                // Null and empty patterns become "*" before joining, so value is empty only when
                // the list itself is empty, and that folder type is then left out.
                var values = deletePattern.Value.Select(x => x ?? "*").Select(x => x == "" ? "*" : x);

                var value = string.Join("\t", values.ToArray());
                if (value == "") continue;

                lines.AppendLine(key + "=" + value);
            }

            // With an empty DeletePatterns nothing is written, and any existing file is left as it
            // is.
            if (lines.Length > 0)
                File.WriteAllText(folderArchiveIni.File, lines.ToString());
        }
    }
}
