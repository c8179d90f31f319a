/*
 * One manifest record of a Lou archive, describing a file or a directory and serialized field by
 * field with BinaryWriter and BinaryReader. A record takes 31 bytes plus the UTF-16 name. Read
 * must consume the fields in exactly the order Write produces them.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.V1
{
    using System;
    using System.IO;
    using System.Text;

    internal class ManifestEntry
    {
        #region Fields
        public bool IsDirectory;

        public long OriginalSize;

        /// <summary>
        /// Byte length of the entry's stored data block; the extractor uses it to skip blocks it
        /// does not write.
        /// </summary>
        public long CompressedSize;

        /// <summary>
        /// Raw FileAttributes bits, cast back to FileAttributes during extraction.
        /// </summary>
        public int Attributes;

        public DateTime LastWriteTimeUtc;

        /// <summary>
        /// Byte count of the UTF-16 name, not its character count; the RelativeFileNameAndPath
        /// setter keeps it in step with the name.
        /// </summary>
        public short RelativeFileNameAndPathSize { get; private set; }

        //concatenated Unicode (UTF16) string of manifest

        private string _relativeFileNameAndPath;
        private byte[] _relativeFileNameAndPathBytes;

        public string RelativeFileNameAndPath
        {
            get { return _relativeFileNameAndPath; }
            // Each assignment re-encodes the name, e.g. a.txt becomes 10 bytes, so the size
            // written before the name matches the bytes that follow it.
            set
            {
                _relativeFileNameAndPath = value;
                _relativeFileNameAndPathBytes = Encoding.Unicode.GetBytes(_relativeFileNameAndPath);
                RelativeFileNameAndPathSize = (short)_relativeFileNameAndPathBytes.Length;
            }
        }

        /// <summary>
        /// Not part of the serialized record; neither Write nor Read touches it.
        /// </summary>
        public string TempFile;

        #endregion

        #region Methods

        internal void Write(BinaryWriter binaryWriter)
        {
            binaryWriter.Write(IsDirectory);
            binaryWriter.Write(OriginalSize);
            binaryWriter.Write(CompressedSize);
            binaryWriter.Write(Attributes);
            // Stored as ticks and rebuilt in Read with new DateTime(ticks).
            binaryWriter.Write(LastWriteTimeUtc.Ticks);
            binaryWriter.Write(RelativeFileNameAndPathSize);
            binaryWriter.Write(_relativeFileNameAndPathBytes);
        }

        internal static ManifestEntry Read(BinaryReader binaryReader)
        {
            var manifestEntry = new ManifestEntry();
            manifestEntry.IsDirectory = binaryReader.ReadBoolean();
            manifestEntry.OriginalSize = binaryReader.ReadInt64();
            manifestEntry.CompressedSize = binaryReader.ReadInt64();
            manifestEntry.Attributes = binaryReader.ReadInt32();
            manifestEntry.LastWriteTimeUtc = new DateTime(binaryReader.ReadInt64());
            manifestEntry.RelativeFileNameAndPathSize = binaryReader.ReadInt16();
            // The length prefix says how many name bytes to read. Assigning the decoded name then
            // recomputes the size and the cached bytes through the setter.
            var bytes = binaryReader.ReadBytes(manifestEntry.RelativeFileNameAndPathSize);
            var relativeFileNameAndPath = Encoding.Unicode.GetString(bytes);
            manifestEntry.RelativeFileNameAndPath = relativeFileNameAndPath;

            return manifestEntry;
        }

        #endregion
    }
}
