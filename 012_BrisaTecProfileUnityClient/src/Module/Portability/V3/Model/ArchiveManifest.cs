using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model
{
    /// <summary>
    /// The list of archives a logoff wrote (folder, file name and hash of each), kept beside the
    /// archives and in the user profile, so a logon can skip archives it already restored.
    /// </summary>
    public class ArchiveManifest
    {
        public ArchiveManifest()
        {
            Data = new List<ArchiveManifestEntry>();
            OtherFilesCreated = new List<string>();
            PossibleFiles = new List<string>();
        }

        public List<ArchiveManifestEntry> Data { get; set; }

        /// <summary>
        /// Files the save wrote besides the archives (they are not deleted as stale).
        /// </summary>
        public List<string> OtherFilesCreated { get; set; }

        /// <summary>
        /// Every archive file name the save could write; filled while saving, not stored.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<string> PossibleFiles { get; set; }

        public int Count
        {
            get { return Data.Count; }
        }

        public bool ContainsKey(string path, string fileName)
        {
            return Find(path, fileName) != null;
        }

        /// <summary>
        /// The hash of the archive at path\fileName; setting it adds or replaces the entry.
        /// </summary>
        public string this[string path, string fileName]
        {
            get { return Find(path, fileName)?.Hash; }
            set
            {
                lock (Data)
                {
                    var entry = Find(path, fileName);
                    if (entry == null)
                    {
                        Data.Add(new ArchiveManifestEntry { Path = path, FileName = fileName, Hash = value });
                    }
                    else
                    {
                        entry.Hash = value;
                    }
                }
            }
        }

        private ArchiveManifestEntry Find(string path, string fileName)
        {
            lock (Data)
            {
                return Data.FirstOrDefault(x => string.Equals(x.Path, path, System.StringComparison.OrdinalIgnoreCase)
                                             && string.Equals(x.FileName, fileName, System.StringComparison.OrdinalIgnoreCase));
            }
        }
    }

    public class ArchiveManifestEntry
    {
        public string Path { get; set; }
        public string FileName { get; set; }
        public string Hash { get; set; }

        /// <summary>
        /// Set when this save rewrote the archive.
        /// </summary>
        public bool Changed { get; set; }
    }
}
