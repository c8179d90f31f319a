/*
 * In-memory form of a Lou archive: its header plus the manifest entries in the order they were
 * read.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.V1
{
    using System.Collections.Generic;

    internal class Archive
    {
        #region Fields

        public Header Header = null;
        public List<ManifestEntry> Manifest = new List<ManifestEntry>();

        #endregion
    }
}
