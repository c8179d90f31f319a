/*
 * Declares the operations for moving registry data to and from files or streams: import a file,
 * export trees, keys and values selected by include and exclude filters while returning a hash,
 * list a file's contents, and write a list of LbrV1KeyValue entries.
 */
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    internal interface IRegFileManager
    {
        void Import(string file);
        bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude,
        IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude,
        string file, out string hash);
        /// <summary>
        /// Takes the same six filters as the file overload but writes to a caller-supplied stream.
        /// </summary>
        bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude,
            IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude,
            Stream stream, out string hash);
        void List(string file, bool abbreviate, StreamWriter outStreamWriter);
        void Write(List<LbrV1KeyValue> registryBinaryValues, string file);
    }
}
