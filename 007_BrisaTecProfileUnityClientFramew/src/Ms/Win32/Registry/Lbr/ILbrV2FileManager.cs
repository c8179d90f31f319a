/*
 * Declares the same import, filtered export and listing operations as the V1 interface, plus a
 * stream import, a single-key export with a chosen Format, and conversion between V1 and V2 entry
 * lists. The two Convert overloads let data read in one format be handed to code that expects the
 * other.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    internal interface ILbrV2FileManager
    {
        void Import(string file);
        /// <summary>
        /// The only stream-based Import across the two formats.
        /// </summary>
        void Import(Stream stream);

        bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, string file, out string hash);
        bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, Stream stream, out string hash);
        /// <summary>
        /// Exports one key rather than filter lists, and takes a Format; it still returns a bool
        /// and a hash.
        /// </summary>
        bool Export(string key, Stream stream, Format format, out string hash);

        void List(string file, bool abbreviate, StreamWriter outStreamWriter);
        List<LbrV2Key> List(string file);

        /// <summary>
        /// Converts a list of LbrV1KeyValue entries into LbrV2Key entries; the overload below goes
        /// the other way.
        /// </summary>
        List<LbrV2Key> Convert(List<LbrV1KeyValue> data);
        List<LbrV1KeyValue> Convert(List<LbrV2Key> data);
    }
}
