using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    /// <summary>
    /// Registry export and import in either format: LBR (binary, written as V2; V1 files are
    /// still read) or .reg text. Reading tells the format from the file's first bytes.
    /// </summary>
    internal class RegistryFileManager : IRegistryFileManager
    {
        /// <summary>
        /// FormatOf compares the start of a file with these bytes one by one to recognise V2.
        /// </summary>
        private static readonly byte[] LbrV2Marker = { 0x0F, 0x46, 0x08, 0x4E, 0x1C, 0x02 };
        private readonly ILbrV1FileManager _lbrV1FileManager;
        private readonly ILbrV2FileManager _lbrV2FileManager;
        private readonly ILogManager _logManager;
        private readonly IRegFileManager _regFileManager;

        public RegistryFileManager(ILbrV1FileManager lbrV1FileManager, ILbrV2FileManager lbrV2FileManager, IRegFileManager regFileManager, ILogManager logManager)
        {
            _lbrV1FileManager = lbrV1FileManager;
            _lbrV2FileManager = lbrV2FileManager;
            _regFileManager = regFileManager;
            _logManager = logManager;
        }

        [Log]
        public virtual bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, string file, Format format, out string hash)
        {
            // Every format other than Reg writes LBR V2; V1 is only ever read.
            return format == Format.Reg
                ? _regFileManager.Export(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude, file, out hash)
                : _lbrV2FileManager.Export(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude, file, out hash);
        }

        [Log]
        public virtual bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, Stream stream, Format format, out string hash)
        {
            return format == Format.Reg
                ? _regFileManager.Export(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude, stream, out hash)
                : _lbrV2FileManager.Export(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude, stream, out hash);
        }

        [Log]
        public virtual bool Export(string key, Stream stream, Format format, out string hash)
        {
            // Exports the whole tree under one key, with no other include or exclude filters.
            return Export(new[] { key }, null, null, null, null, null, stream, format, out hash);
        }

        [Log]
        public virtual void WriteReg(string file, List<LbrV2Key> data)
        {
            // The .reg writer takes only V1 key values, so the V2 keys are converted first.
            _regFileManager.Write(_lbrV2FileManager.Convert(data), file);
        }

        [Log]
        public virtual void Import(Stream stream)
        {
            // The importers work on files, so the stream is copied to a temp file. The file stream
            // is closed before the import so the file can be opened again, and finally deletes it
            // even when the import throws.
            var file = Path.GetTempFileName();
            try
            {
                using (var fileStream = File.Create(file))
                    stream.CopyTo(fileStream);
                Import(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Log]
        public virtual void Import(string file)
        {
            switch (FormatOf(file))
            {
                case Version.V2:
                    _lbrV2FileManager.Import(file);
                    break;
                case Version.V1:
                    _lbrV1FileManager.Import(file);
                    break;
                default:
                    // .reg text is imported by reg.exe.
                    _regFileManager.Import(file);
                    break;
            }
        }

        [Log]
        public virtual void List(string file, bool abbreviate, StreamWriter outStreamWriter)
        {
            switch (FormatOf(file))
            {
                case Version.V2:
                    _lbrV2FileManager.List(file, abbreviate, outStreamWriter);
                    break;
                case Version.V1:
                    _lbrV1FileManager.List(file, abbreviate, outStreamWriter);
                    break;
                default:
                    _regFileManager.List(file, abbreviate, outStreamWriter);
                    break;
            }
        }

        [Log]
        public virtual List<LbrV2Key> List(string file)
        {
            switch (FormatOf(file))
            {
                case Version.V2:
                    return _lbrV2FileManager.List(file);
                case Version.V1:
                    return _lbrV2FileManager.Convert(_lbrV1FileManager.List(file));
                default:
                    // Only LBR files can be turned into key lists; .reg text ends up here.
                    throw new InvalidDataException(file + " is not an LBR file");
            }
        }

        /// <summary>V2 by its marker, Unassigned for .reg text (it starts with a BOM or "Windows Registry"/"REGEDIT"), else V1.</summary>
        private static Version FormatOf(string file)
        {
            var head = new byte[32];
            int read;
            using (var stream = File.OpenRead(file))
                read = stream.Read(head, 0, head.Length);
            // A file shorter than the marker is never taken as V2.
            var isV2 = read >= LbrV2Marker.Length;
            for (var i = 0; isV2 && i < LbrV2Marker.Length; i++)
                isV2 = head[i] == LbrV2Marker[i];
            if (isV2)
                return Version.V2;
            // With an FF FE mark the head is decoded as UTF-16 from byte 2, otherwise as ASCII; a
            // file under two bytes leaves the zeroed head, so it takes the ASCII path.
            var text = (head[0] == 0xFF && head[1] == 0xFE ? Encoding.Unicode.GetString(head, 2, read - 2) : Encoding.ASCII.GetString(head, 0, read)).TrimStart('\uFEFF');
            // Anything not recognised as .reg text is taken as V1, an empty file included.
            return text.StartsWith("Windows Registry") || text.StartsWith("REGEDIT") ? Version.Unassigned : Version.V1;
        }
    }
}
