/*
 * Declares registry export, import and listing over files or streams; export filters by include
 * and exclude sets of trees, keys and values, writes in a Format, and reports a bool plus a hash.
 */
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    public interface IRegistryFileManager
    {
        /// <summary>
        /// The file and stream overloads take the same six filter sets, and the single-key overload
        /// takes none.
        /// </summary>
        bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, string file, Format format, out string hash);
        bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, Stream stream, Format format, out string hash);
        bool Export(string key, Stream stream, Format format, out string hash);
        void WriteReg(string file, List<LbrV2Key> data);
        void Import(Stream stream);
        void Import(string file);
        void List(string file, bool abbreviate, StreamWriter outStreamWriter);
        List<LbrV2Key> List(string file);
    }
}
