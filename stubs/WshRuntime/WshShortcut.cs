// Stand-in for the Windows Script Host shortcut object: loads an existing .lnk (shell link binary
// format: header, optional item id list, link info with the local target path, then the counted
// strings), and Save writes one with the link info and strings.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    internal class WshShortcut : IWshShortcut
    {
        private const int HasLinkTargetIdList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8,
            HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;

        private static readonly byte[] LinkClsid = new Guid("00021401-0000-0000-C000-000000000046").ToByteArray();

        public WshShortcut(string fullName)
        {
            FullName = fullName;
            if (File.Exists(fullName))
            {
                Load(File.ReadAllBytes(fullName));
            }
        }

        public string FullName { get; }
        public string Arguments { get; set; } = "";
        public string Description { get; set; } = "";
        public string TargetPath { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";

        /// <summary>
        /// Only the link info block sets TargetPath, so a link that carries just an item id list
        /// keeps an empty target here, whereas the Windows object resolves the target from that
        /// list. Icon, hotkey and window style are not read, and the relative path is skipped.
        /// </summary>
        private void Load(byte[] data)
        {
            var flags = BitConverter.ToInt32(data, 20);
            var pos = 76;
            if ((flags & HasLinkTargetIdList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(data, pos);
            }
            if ((flags & HasLinkInfo) != 0)
            {
                var headerSize = BitConverter.ToInt32(data, pos + 4);
                var localBasePath = (BitConverter.ToInt32(data, pos + 8) & 1) == 0 ? ""
                    : headerSize >= 0x24 ? ReadUnicodeZ(data, pos + BitConverter.ToInt32(data, pos + 28))
                    : ReadAnsiZ(data, pos + BitConverter.ToInt32(data, pos + 16));
                var suffix = headerSize >= 0x24 ? ReadUnicodeZ(data, pos + BitConverter.ToInt32(data, pos + 32))
                    : ReadAnsiZ(data, pos + BitConverter.ToInt32(data, pos + 24));
                TargetPath = localBasePath + suffix;
                pos += BitConverter.ToInt32(data, pos);
            }
            var unicode = (flags & IsUnicode) != 0;
            if ((flags & HasName) != 0) Description = ReadCounted(data, ref pos, unicode);
            if ((flags & HasRelativePath) != 0) ReadCounted(data, ref pos, unicode);
            if ((flags & HasWorkingDir) != 0) WorkingDirectory = ReadCounted(data, ref pos, unicode);
            if ((flags & HasArguments) != 0) Arguments = ReadCounted(data, ref pos, unicode);
        }

        /// <summary>
        /// Writes no item id list and always records a fixed drive with an empty volume label and
        /// an ANSI path, whatever the target's real volume. Links saved through the Windows shell
        /// record the target's actual volume.
        /// </summary>
        public void Save()
        {
            var flags = HasLinkInfo | IsUnicode;
            if (!string.IsNullOrEmpty(Description)) flags |= HasName;
            if (!string.IsNullOrEmpty(WorkingDirectory)) flags |= HasWorkingDir;
            if (!string.IsNullOrEmpty(Arguments)) flags |= HasArguments;

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(76);
                writer.Write(LinkClsid);
                writer.Write(flags);
                writer.Write(new byte[76 - 24]);
                writer.Seek(60, SeekOrigin.Begin);
                writer.Write(1); // ShowCommand: normal window
                writer.Seek(76, SeekOrigin.Begin);

                // Link info: a 0x1C header, a volume id with an empty label, the ANSI target path
                // and an empty common path suffix.
                var basePath = Encoding.Default.GetBytes((TargetPath ?? "") + "\0");
                const int volumeIdSize = 0x11;
                writer.Write(0x1C + volumeIdSize + basePath.Length + 1);
                writer.Write(0x1C);
                writer.Write(1);
                writer.Write(0x1C);
                writer.Write(0x1C + volumeIdSize);
                writer.Write(0);
                writer.Write(0x1C + volumeIdSize + basePath.Length);
                writer.Write(volumeIdSize);
                writer.Write(3); // fixed drive
                writer.Write(0);
                writer.Write(0x10);
                writer.Write((byte)0);
                writer.Write(basePath);
                writer.Write((byte)0);

                if ((flags & HasName) != 0) WriteCounted(writer, Description);
                if ((flags & HasWorkingDir) != 0) WriteCounted(writer, WorkingDirectory);
                if ((flags & HasArguments) != 0) WriteCounted(writer, Arguments);
                writer.Write(0); // terminal block
                File.WriteAllBytes(FullName, stream.ToArray());
            }
        }

        private static string ReadCounted(byte[] data, ref int pos, bool unicode)
        {
            int count = BitConverter.ToUInt16(data, pos);
            pos += 2;
            var text = unicode ? Encoding.Unicode.GetString(data, pos, count * 2) : Encoding.Default.GetString(data, pos, count);
            pos += unicode ? count * 2 : count;
            return text;
        }

        private static void WriteCounted(BinaryWriter writer, string text)
        {
            writer.Write((ushort)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        private static string ReadAnsiZ(byte[] data, int pos)
        {
            var end = Array.IndexOf(data, (byte)0, pos);
            return Encoding.Default.GetString(data, pos, end - pos);
        }

        private static string ReadUnicodeZ(byte[] data, int pos)
        {
            var end = pos;
            while (data[end] != 0 || data[end + 1] != 0) end += 2;
            return Encoding.Unicode.GetString(data, pos, end - pos);
        }
    }
}
