/*
 * Reads and writes the registry delete list of a classic archive: a "[RegXport]" header followed
 * by DeleteTree=, DeleteKey= and DeleteValue= lines, each naming one registry path. Deserialize
 * sorts the lines into three lists by key. It returns null for a missing file, a wrong header or
 * any unknown line. Serialize writes the lists back in tree, key, value order.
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
    class ClassicArchiveRegistryIniSerializer : IClassicArchiveRegistryIniSerializer
    {
        internal const string RegXport = "[RegXport]";
        internal const string DeleteTree = "DeleteTree";
        internal const string DeleteKey = "DeleteKey";
        internal const string DeleteValue = "DeleteValue";

        public RegistryArchiveIni Deserialize(string file)
        {
            if (!File.Exists(file)) return null;

            var treesToDelete = new List<string>();
            var keysToDelete = new List<string>();
            var valuesToDelete = new List<string>();

            var lines = File.ReadAllText(file)
                .Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Lines come from splitting on CRLF with empty entries removed, so the header check
            // looks at the first non-blank line.
            if (lines[0] != RegXport) return null;
            lines.RemoveAt(0);

            foreach (var line in lines)
            {
                var split = line.Split(new[] {'='}, 2);
                // Only the first '=' separates key from value. A line without '=' rejects the whole
                // file, as does any unknown key.
                if (split.Length != 2) return null;

                var key = split[0];
                var value = split[1];

                // Key comparison is exact and case-sensitive, so a line starting "deletetree="
                // rejects the file.
                if (key == DeleteTree)
                    treesToDelete.Add(value);
                else if (key == DeleteKey)
                    keysToDelete.Add(value);
                else if (key == DeleteValue)
                    valuesToDelete.Add(value);
                else return null;
            }

            var archive = new RegistryArchiveIni
            {
                File = file,
                TreesToDelete = treesToDelete,
                KeysToDelete = keysToDelete,
                ValuesToDelete = valuesToDelete
            };

            return archive;
        }

        public void Serialize(RegistryArchiveIni registryArchiveIni)
        {
            var lines = new System.Text.StringBuilder();

            // The header is written only when at least one list has entries. With all three lists
            // empty nothing is written, and an existing file is left as it is.
            if (registryArchiveIni.TreesToDelete.Count > 0 ||
                registryArchiveIni.KeysToDelete.Count > 0 ||
                registryArchiveIni.ValuesToDelete.Count > 0)
            {
                lines.AppendLine(RegXport);
            }

            // Because output is grouped by kind, a file read and written again keeps the order
            // within each list but not the original interleaving of lines.
            foreach (var path in registryArchiveIni.TreesToDelete)
                lines.AppendLine(DeleteTree + "=" + path);
            foreach (var path in registryArchiveIni.KeysToDelete)
                lines.AppendLine(DeleteKey + "=" + path);
            foreach (var path in registryArchiveIni.ValuesToDelete)
                lines.AppendLine(DeleteValue + "=" + path);

            if (lines.Length > 0)
                File.WriteAllText(registryArchiveIni.File, lines.ToString());
        }
    }
}
