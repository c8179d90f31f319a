/*
 * Contract to look up a string in a file by name and numeric key, and to print a file to a
 * TextWriter.
 */
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2
{
    public interface IResourceReader
    {
        string Get(string file, string name, ushort key);
        void Print(string file, TextWriter writer);
    }
}
