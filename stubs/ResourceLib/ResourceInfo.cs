// Stand-in for Vestris.ResourceLib's ResourceInfo: reads the resource section of a PE file
// (exe, dll, mui) with a plain reader, string tables decoded into StringResource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Vestris.ResourceLib.Kernel32;

namespace Vestris.ResourceLib
{
    public class ResourceInfo : IDisposable
    {
        public Dictionary<ResourceId, List<Resource>> Resources { get; } = new Dictionary<ResourceId, List<Resource>>();

        public List<ResourceId> ResourceTypes { get; } = new List<ResourceId>();

        public List<Resource> this[ResourceTypes type]
        {
            get
            {
                List<Resource> list;
                return Resources.TryGetValue(new ResourceId((uint)type), out list) ? list : new List<Resource>();
            }
        }

        public void Load(string filename)
        {
            var data = File.ReadAllBytes(filename);
            int pe = BitConverter.ToInt32(data, 0x3C);
            if (BitConverter.ToUInt32(data, pe) != 0x4550)
                throw new InvalidDataException(filename + " is not a PE file");
            int sections = BitConverter.ToUInt16(data, pe + 6);
            int optionalSize = BitConverter.ToUInt16(data, pe + 20);
            int optional = pe + 24;
            int directories = optional + (BitConverter.ToUInt16(data, optional) == 0x20b ? 112 : 96);
            uint resourceRva = BitConverter.ToUInt32(data, directories + 2 * 8);
            if (resourceRva == 0)
                return;
            int sectionTable = optional + optionalSize;
            Func<uint, int> toOffset = rva =>
            {
                for (int i = 0; i < sections; i++)
                {
                    int s = sectionTable + i * 40;
                    uint va = BitConverter.ToUInt32(data, s + 12);
                    uint size = Math.Max(BitConverter.ToUInt32(data, s + 8), BitConverter.ToUInt32(data, s + 16));
                    if (rva >= va && rva < va + size)
                        return (int)(rva - va + BitConverter.ToUInt32(data, s + 20));
                }
                throw new InvalidDataException("rva outside sections: " + rva);
            };
            int root = toOffset(resourceRva);
            foreach (var typeEntry in Entries(data, root, root))
            {
                var resources = new List<Resource>();
                ResourceTypes.Add(typeEntry.Key);
                Resources[typeEntry.Key] = resources;
                foreach (var nameEntry in Entries(data, root, root + typeEntry.Value))
                    foreach (var langEntry in Entries(data, root, root + nameEntry.Value))
                    {
                        int entry = root + langEntry.Value;
                        int size = BitConverter.ToInt32(data, entry + 4);
                        var bytes = new byte[size];
                        Array.Copy(data, toOffset(BitConverter.ToUInt32(data, entry)), bytes, 0, size);
                        var resource = typeEntry.Key.Id == (uint)Kernel32.ResourceTypes.STRING
                            ? new StringResource(bytes, nameEntry.Key)
                            : new Resource();
                        resource.Type = typeEntry.Key;
                        resource.Name = nameEntry.Key;
                        resource.Language = (ushort)langEntry.Key.Id;
                        resource.Size = size;
                        resources.Add(resource);
                    }
            }
        }

        // One level of the resource tree: each entry's id (number or name) and the offset (from
        // the section's root) of its subdirectory or data entry.
        private static IEnumerable<KeyValuePair<ResourceId, int>> Entries(byte[] data, int root, int directory)
        {
            int count = BitConverter.ToUInt16(data, directory + 12) + BitConverter.ToUInt16(data, directory + 14);
            for (int i = 0; i < count; i++)
            {
                int e = directory + 16 + i * 8;
                uint name = BitConverter.ToUInt32(data, e);
                uint offset = BitConverter.ToUInt32(data, e + 4) & 0x7FFFFFFF;
                ResourceId id;
                if ((name & 0x80000000) != 0)
                {
                    int s = root + (int)(name & 0x7FFFFFFF);
                    id = new ResourceId(Encoding.Unicode.GetString(data, s + 2, BitConverter.ToUInt16(data, s) * 2));
                }
                else
                    id = new ResourceId(name);
                yield return new KeyValuePair<ResourceId, int>(id, (int)offset);
            }
        }

        /// <summary>
        /// Nothing to release, as Load reads the file into memory; ResourceLib's Dispose frees the
        /// module it loaded.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
