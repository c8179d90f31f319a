/*
 * Declares import, filtered export and listing for one registry file format. Export takes include
 * and exclude lists for trees, keys and values, writes to a file path or a Stream, returns a bool
 * and hands back a hash. The interface is internal to its assembly.
 */
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    internal interface ILbrV1FileManager
    {
        void Import(string file);

        /// <summary>
        /// The six filter lists come in a fixed order: three include lists, then three exclude
        /// lists, each for trees, keys and values.
        /// </summary>
        bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, string file, out string hash);
        bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, Stream stream, out string hash);

        /// <summary>
        /// Writes a listing to the given StreamWriter, with abbreviate controlling the form; the
        /// overload below returns the entries as a list instead.
        /// </summary>
        void List(string file, bool abbreviate, StreamWriter outStreamWriter);
        List<LbrV1KeyValue> List(string file);
    }
}
