// Stand-in for Vestris.ResourceLib's Resource, ResourceId, StringResource and
// Kernel32.ResourceTypes: the members 007's ResourceReader calls.
using System.Collections.Generic;
using System.Text;

namespace Vestris.ResourceLib
{
    public class ResourceId
    {
        public ResourceId(uint id) { Id = id; }

        public ResourceId(string name) { _name = name; }

        private readonly string _name;

        public uint Id { get; }

        /// <summary>The name, or the number as text for a numbered resource.</summary>
        public string Name => _name ?? Id.ToString();

        public override string ToString() => Name;

        public override bool Equals(object obj) => obj is ResourceId other && other.Id == Id && other._name == _name;

        public override int GetHashCode() => Name.GetHashCode();
    }

    public class Resource
    {
        public ResourceId Type { get; internal set; }
        public ResourceId Name { get; internal set; }
        public ushort Language { get; internal set; }
        public int Size { get; internal set; }
        public string TypeName => Type?.Name;
    }

    /// <summary>
    /// A string table block: block N holds the strings numbered (N-1)*16 to (N-1)*16+15, each a
    /// length-prefixed UTF-16 string; empty slots are left out.
    /// </summary>
    public class StringResource : Resource
    {
        public Dictionary<ushort, string> Strings { get; } = new Dictionary<ushort, string>();

        internal StringResource(byte[] data, ResourceId block)
        {
            int offset = 0;
            for (int i = 0; i < 16 && offset + 2 <= data.Length; i++)
            {
                int length = System.BitConverter.ToUInt16(data, offset);
                offset += 2;
                if (length > 0)
                    Strings[(ushort)((block.Id - 1) * 16 + i)] = Encoding.Unicode.GetString(data, offset, length * 2);
                offset += length * 2;
            }
        }
    }
}

namespace Vestris.ResourceLib.Kernel32
{
    public enum ResourceTypes
    {
        STRING = 6
    }
}
