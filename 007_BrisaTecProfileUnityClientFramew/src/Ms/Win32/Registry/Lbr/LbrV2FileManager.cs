/*
 * Moves registry data in both directions between the live registry and a binary backup layout.
 * Export collects keys through ReadFromRegistry, which reads the included trees, keys and single
 * values, drops duplicates, applies the exclusion filters and reverses the order.
 * WriteDataToStream then writes a 16-byte header and one record per key through a hashing stream
 * and returns the digest as text. Import and both List overloads parse the same layout through
 * ReadDataFromStream, and Import hands the keys to LbrV2NativeApi.WriteKeys. The two Convert
 * methods translate between this grouped key model and the flat LbrV1KeyValue list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    /// <summary>
    /// Holds only the injected hash provider, used for each export, and the logger that is passed
    /// on to registry writes.
    /// </summary>
    internal class LbrV2FileManager : ILbrV2FileManager
    {
        private readonly IFipsCompliantHashAlgorithmProvider _fipsComplicantHashAlgorithmProvider;
        private readonly ILogManager _logManager;

        public LbrV2FileManager(IFipsCompliantHashAlgorithmProvider fipsComplicantHashAlgorithmProvider, ILogManager logManager)
        {
            _fipsComplicantHashAlgorithmProvider = fipsComplicantHashAlgorithmProvider;
            _logManager = logManager;
        }

        [Log]
        public virtual void Import(string file)
        {
            // The whole file is parsed before anything reaches the registry, so an exception while
            // parsing stops the import before any registry write.
            var data = ReadDataFromFile(file);
            WriteDataToRegistry(data);
        }

        [Log]
        public void Import(Stream stream)
        {
            // ReadDataFromStream seeks to offset 16 and disposes its reader, so the stream must be
            // seekable and is closed afterwards.
            var data = ReadDataFromStream(stream);
            WriteDataToRegistry(data);
        }

        [Log]
        public virtual bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude,
                                   IEnumerable<string> valuesToExclude, string file, out string hash)
        {
            // When the filters select no keys, hash stays null, no output is written and the false
            // return tells the caller nothing was exported.
            hash = null;
            var registryKeys = ReadFromRegistry(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude);
            if (registryKeys.Count == 0)
            {
                return false;
            }

            WriteDataToFile(registryKeys, file, out hash);

            return true;
        }

        [Log]
        public virtual bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude,
                                   IEnumerable<string> valuesToExclude, Stream stream, out string hash)
        {
            hash = null;
            var registryKeys = ReadFromRegistry(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude);
            if (registryKeys.Count == 0)
            {
                return false;
            }

            WriteDataToStream(registryKeys, stream, out hash);

            return true;
        }

        [Log]
        public virtual bool Export(string key, Stream stream, Format format, out string hash)
        {
            // Treats the single key as a tree to include, with every other filter left null.
            return Export(new[] {key}, null, null, null, null, null, stream, out hash);
        }

        [Log]
        public virtual void List(string file, bool abbreviate, StreamWriter outStreamWriter)
        {
            var data = ReadDataFromFile(file);
            foreach (var registryKey in data)
            {
                // Each key prints on its own line as ROOT\subkey, followed by one line per value
                // from LbrCommon.ListRegistryValue.
                outStreamWriter.Write(registryKey.RootKey + "\\" + registryKey.Key);
                outStreamWriter.WriteLine("");
                foreach (var registryValue in registryKey.Values)
                {
                    LbrCommon.ListRegistryValue(registryValue.Name, ref registryValue.Data, registryValue.Type, registryValue.TypeAsInt, abbreviate, outStreamWriter);
                    outStreamWriter.WriteLine("");
                }
            }
        }

        [Log]
        public virtual List<LbrV2Key> List(string file)
        {
            return ReadDataFromFile(file);
        }

        [Log]
        public virtual List<LbrV2Key> Convert(List<LbrV1KeyValue> data)
        {
            // Groups the flat V1 list by exact KeyName. The first entry for a name creates the V2
            // key and later entries append to it, while entries flagged IsKey only ensure that the
            // key exists. The root cast relies on LbrV1NativeApi.RootKey and RootKey sharing
            // numeric values.
            var result = new List<LbrV2Key>();

            foreach (var keyValue in data)
            {
                var keyAdded = result.FirstOrDefault(x => x.FullKey == keyValue.KeyName);

                if (keyAdded == null)
                {
                    keyAdded = new LbrV2Key();
                    LbrV1NativeApi.RootKey rootKeyV1;
                    string subKey;
                    LbrV1NativeApi.SplitKey(keyValue.KeyName, out rootKeyV1, out subKey);
                    keyAdded.FullKey = keyValue.KeyName;
                    keyAdded.RootKey = (RootKey) rootKeyV1;
                    keyAdded.Key = subKey;
                    keyAdded.Values = new List<LbrV2Value>();
                    result.Add(keyAdded);
                }

                if (keyValue.IsKey)
                {
                    continue;
                }

                var valueAdded = new LbrV2Value();
                valueAdded.Data = keyValue.Value;
                valueAdded.Name = keyValue.ValueName;
                valueAdded.Type = keyValue.RegistryValueType;
                // The raw numeric type is derived from the enum, so WriteValue stores the same
                // number that the enum holds.
                valueAdded.TypeAsInt = System.Convert.ToUInt32(keyValue.RegistryValueType);
                keyAdded.Values.Add(valueAdded);
            }

            return result;
        }

        [Log]
        public virtual List<LbrV1KeyValue> Convert(List<LbrV2Key> data)
        {
            // Flattens each key into one IsKey entry followed by one entry per value, which is the
            // shape the other Convert overload groups back.
            var result = new List<LbrV1KeyValue>();

            foreach (var registryKey in data)
            {
                var registryKeyV1 = new LbrV1KeyValue();
                registryKeyV1.IsKey = true;
                registryKeyV1.KeyName = registryKey.FullKey;
                result.Add(registryKeyV1);

                foreach (var registryValue in registryKey.Values)
                {
                    var registryValueV1 = new LbrV1KeyValue();
                    registryValueV1.IsKey = false;
                    registryValueV1.KeyName = registryKey.FullKey;
                    registryValueV1.ValueName = registryValue.Name;
                    registryValueV1.RegistryValueType = registryValue.Type;
                    registryValueV1.Value = registryValue.Data;
                    result.Add(registryValueV1);
                }
            }

            return result;
        }

        /// <summary>
        /// The order of stages matters. Includes are gathered first, duplicates are removed, single
        /// values are merged, and then exclusions run, so an excluded tree also drops values that
        /// were explicitly included. Trees and keys differ only in the flag passed to ReadKeys, and
        /// both append to the same list.
        /// </summary>
        private List<LbrV2Key> ReadFromRegistry(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude, IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude,
                                                IEnumerable<string> valuesToExclude)
        {
            var data = new List<LbrV2Key>();

            if (treesToInclude != null)
            {
                foreach (var treeToInclude in treesToInclude)
                {
                    LbrV2NativeApi.ReadKeys(treeToInclude, data, true);
                }
            }

            if (keysToInclude != null)
            {
                foreach (var keyToInclude in keysToInclude)
                {
                    LbrV2NativeApi.ReadKeys(keyToInclude, data, false);
                }
            }

            // eliminate duplicates
            data = data.GroupBy(x => x.FullKey).Select(group => group.First()).ToList();

            if (valuesToInclude != null)
            {
                foreach (var valueToInclude in valuesToInclude)
                {
                    string value;
                    string keyToInclude;
                    // Example: HKEY_CURRENT_USER\Software\App\Color reads value Color of key
                    // HKEY_CURRENT_USER\Software\App. A null result from ReadValue is skipped.
                    LbrCommon.SplitKeyValue(valueToInclude, out keyToInclude, out value);

                    var registryKey = LbrV2NativeApi.ReadValue(keyToInclude, value);
                    if (registryKey != null)
                    {
                        // Matches on both the root and the subkey.
                        var keyAlreadyExists = data.Find(x => x.RootKey == registryKey.RootKey && string.Equals(x.Key, registryKey.Key, StringComparison.InvariantCultureIgnoreCase));
                        if (keyAlreadyExists != null)
                        {
                            var valueAlreadyExists = keyAlreadyExists.Values.FirstOrDefault(x => x.Name == value);
                            // Only the first value of the returned key is merged, and only when
                            // the existing key has no value of that name yet, compared
                            // case-sensitively. A key not yet present is added whole.
                            if (valueAlreadyExists == null && registryKey.Values.Count > 0)
                            {
                                keyAlreadyExists.Values.Add(registryKey.Values[0]);
                            }
                        }
                        else
                        {
                            data.Add(registryKey);
                        }
                    }
                }
            }


            if (treesToExclude != null)
            {
                // Both sides are lower-cased and wrapped in backslashes, so a filter matches at
                // any depth. Filter Software\A removes HKEY_CURRENT_USER\Software\A\B because
                // \hkey_current_user\software\a\b\ contains \software\a\.
                foreach (var registryKeyFilter in treesToExclude)
                {
                    // Whole path-segment match: excluding "Software\A" drops that key and
                    // everything below, but not "Software\AB".
                    data.RemoveAll(x => ("\\" + x.FullKey.ToLowerInvariant() + "\\").Contains("\\" + registryKeyFilter.ToLowerInvariant().Trim('\\') + "\\"));
                }
            }

            if (keysToExclude != null)
            {
                foreach (var registryKeyFilter in keysToExclude)
                {
                    // Unlike tree exclusion, this removes only the key whose full path equals the
                    // filter, ignoring case, and its subkeys stay.
                    data.RemoveAll(x => string.Equals(x.FullKey, registryKeyFilter, StringComparison.InvariantCultureIgnoreCase));
                }
            }

            if (valuesToExclude != null)
            {
                foreach (var registryValueToRemoveFilter in valuesToExclude)
                {
                    string keyName, valueName;
                    // The filter's last segment names the value to drop from the matching key. The
                    // key itself is kept even if it ends up with no values.
                    LbrCommon.SplitKeyValue(registryValueToRemoveFilter, out keyName, out valueName);
                    var keyToRemove = data.Find(x => string.Equals(x.FullKey, keyName, StringComparison.InvariantCultureIgnoreCase));
                    if (keyToRemove != null)
                    {
                        keyToRemove.Values.RemoveAll(x => string.Equals(x.Name, valueName, StringComparison.InvariantCultureIgnoreCase));
                    }
                }
            }


            // The first key should be the last one to be imported.
            data.Reverse();

            return data;
        }

        private void WriteDataToFile(List<LbrV2Key> data, string file, out string hash)
        {
            // FileMode.Create replaces any existing file. With no keys, the method returns before
            // the file is touched.
            hash = null;

            if (data.Count == 0)
            {
                return;
            }

            using (var fileStream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                WriteDataToStream(data, fileStream, out hash);
            }
        }

        private void WriteDataToStream(List<LbrV2Key> data, Stream stream, out string hash)
        {
            hash = null;

            if (data.Count == 0)
            {
                return;
            }

            // A fresh hash instance is created per export. Every byte the writer emits, header
            // included, passes through hashStream, and the digest is read only after both wrappers
            // are disposed.
            var hashAlgorithm = _fipsComplicantHashAlgorithmProvider.CreateInstance();
            using (var hashStream = new HashStream(stream, hashAlgorithm, false, false))
            using (var binaryWriter = new BinaryWriter(hashStream))
            {
                WriteHeader(binaryWriter);

                foreach (var registryKey in data)
                {
                    WriteKey(registryKey, binaryWriter);
                }
            }

            hash = HashManager.ToString(hashAlgorithm.Hash);
        }

        private static void WriteHeader(BinaryWriter binaryWriter)
        {
            // The six fixed bytes are zero-padded to a 16-byte header, which ReadDataFromStream
            // skips by position without checking it.
            var bytes = BitConverter2.HexToBytes("0F-46-08-4E-1C-02");
            var paddedBytes = new byte[16];
            Array.Copy(bytes, paddedBytes, Math.Min(16, bytes.Length));
            binaryWriter.Write(paddedBytes);
        }

        /// <summary>
        /// Record layout, with every integer little-endian as BinaryWriter writes it: uint32 root,
        /// uint16 key byte length, UTF-16 key bytes, uint16 value count, then each value as written
        /// by WriteValue. A write that throws is attempted once more with the same argument, and a
        /// second failure propagates.
        /// </summary>
        private static void WriteKey(LbrV2Key registryKey, BinaryWriter binaryWriter)
        {
            try
            {
                binaryWriter.Write((uint) registryKey.RootKey);
            }
            catch
            {
                binaryWriter.Write((uint) registryKey.RootKey);
            }

            // The uint16 fields keep only the low 16 bits of a length or count, so key names must
            // stay under 65536 bytes and keys under 65536 values to read back the same.
            var keyBytes = Encoding.Unicode.GetBytes(registryKey.Key);
            // ushort so we have 2 bytes to store the length
            var keyBytesLength = (ushort) keyBytes.Length;

            try
            {
                binaryWriter.Write(keyBytesLength);
            }
            catch
            {
                binaryWriter.Write(keyBytesLength);
            }

            try
            {
                binaryWriter.Write(keyBytes);
            }
            catch
            {
                binaryWriter.Write(keyBytes);
            }

            try
            {
                binaryWriter.Write((ushort) registryKey.Values.Count);
            }
            catch
            {
                binaryWriter.Write((ushort) registryKey.Values.Count);
            }

            foreach (var registryValue in registryKey.Values)
            {
                WriteValue(registryValue, binaryWriter);
            }
        }

        private static LbrV2Key ReadKey(BinaryReader binaryReader)
        {
            var registryKey = new LbrV2Key();

            // Fields are read in exactly the order WriteKey writes them. FullKey is rebuilt from
            // the root enum name, for example HKEY_CURRENT_USER\Software, which is the text form
            // SplitKey parses.
            registryKey.RootKey = (RootKey) binaryReader.ReadUInt32();

            var keyLength = binaryReader.ReadUInt16();
            var keyBytes = binaryReader.ReadBytes(keyLength);
            var key = Encoding.Unicode.GetString(keyBytes);

            registryKey.Key = key;
            registryKey.FullKey = registryKey.RootKey + "\\" + registryKey.Key;

            var valuesCount = binaryReader.ReadUInt16();

            registryKey.Values = new List<LbrV2Value>();
            for (var i = 0; i < valuesCount; ++i)
            {
                registryKey.Values.Add(ReadValue(binaryReader));
            }

            return registryKey;
        }

        /// <summary>
        /// Value layout: uint32 raw type, uint16 name byte length, UTF-16 name bytes, int32 data
        /// length, then the data bytes.
        /// </summary>
        private static void WriteValue(LbrV2Value registryValue, BinaryWriter binaryWriter)
        {
            try
            {
                binaryWriter.Write(registryValue.TypeAsInt);
            }
            catch
            {
                binaryWriter.Write(registryValue.TypeAsInt);
            }

            var nameBytes = Encoding.Unicode.GetBytes(registryValue.Name);
            // ushort so we have 2 bytes to store the length
            var nameLength = (ushort) nameBytes.Length;

            try
            {
                binaryWriter.Write(nameLength);
            }
            catch
            {
                binaryWriter.Write(nameLength);
            }

            try
            {
                binaryWriter.Write(nameBytes);
            }
            catch
            {
                binaryWriter.Write(nameBytes);
            }


            // A null Data is stored as length 0 with no data bytes, so it reads back as an empty
            // array, not null. The literal 0 is an int, so it takes the 4 bytes that ReadInt32
            // expects.
            if (registryValue.Data == null)
            {
                try
                {
                    binaryWriter.Write(0);
                }
                catch
                {
                    binaryWriter.Write(0);
                }

                try
                {
                    binaryWriter.Write(new byte[0]);
                }
                catch
                {
                    binaryWriter.Write(new byte[0]);
                }
            }
            else
            {
                try
                {
                    binaryWriter.Write(registryValue.Data.Length);
                }
                catch
                {
                    binaryWriter.Write(registryValue.Data.Length);
                }

                try
                {
                    binaryWriter.Write(registryValue.Data);
                }
                catch
                {
                    binaryWriter.Write(registryValue.Data);
                }
            }
        }

        private static LbrV2Value ReadValue(BinaryReader binaryReader)
        {
            var registryValue = new LbrV2Value();

            registryValue.TypeAsInt = binaryReader.ReadUInt32();

            // Raw types 0 through 11 map directly onto RegistryValueType. Anything larger becomes
            // RegCustom, while TypeAsInt keeps the original number for listing and for WriteValue.
            if (registryValue.TypeAsInt <= 11)
            {
                registryValue.Type = (RegistryValueType) registryValue.TypeAsInt;
            }
            else
            {
                registryValue.Type = RegistryValueType.RegCustom;
            }

            var nameLength = binaryReader.ReadUInt16();
            var nameBytes = binaryReader.ReadBytes(nameLength);
            var name = Encoding.Unicode.GetString(nameBytes);

            registryValue.Name = name;

            var dataLength = binaryReader.ReadInt32();
            if (dataLength < 0)
            {
                throw new InvalidDataException("invalid data length " + dataLength);
            }

            // The read is capped at the bytes left in the stream, so a stated length of 100 with
            // 40 bytes left yields 40 bytes. This needs a stream that reports Length.
            var remaining = binaryReader.BaseStream.Length - binaryReader.BaseStream.Position;
            var data = binaryReader.ReadBytes((int) Math.Min(dataLength, Math.Max(0, remaining)));

            registryValue.Data = data;

            return registryValue;
        }

        private List<LbrV2Key> ReadDataFromFile(string file)
        {
            // The file is copied into memory in 32 KB chunks, so parsing gets a seekable stream
            // with a known Length, which ReadDataFromStream and ReadValue rely on.
            using (var memoryStream = new MemoryStream())
            {
                using (var fileStream = File.OpenRead(file))
                {
                    var buffer = new byte[32768];
                    int bytesRead;
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        memoryStream.Write(buffer, 0, bytesRead);
                    }
                }

                memoryStream.Position = 0;
                return ReadDataFromStream(memoryStream);
            }
        }

        private List<LbrV2Key> ReadDataFromStream(Stream stream)
        {
            var data = new List<LbrV2Key>();

            using (var binaryReader = new BinaryReader(stream))
            {
                // Skips the 16-byte header and reads key records until PeekChar reports the end of
                // the stream. Disposing the reader also closes the stream.
                stream.Position = 16; // header
                while (binaryReader.PeekChar() != -1)
                {
                    data.Add(ReadKey(binaryReader));
                }
            }

            return data;
        }

        [Log]
        protected virtual void WriteDataToRegistry(List<LbrV2Key> data)
        {
            // Protected virtual, so a derived class can replace the registry write step. All keys
            // go in one call along with the logger.
            LbrV2NativeApi.WriteKeys(data, _logManager);
        }
    }
}
