using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    /// <summary>
    /// NTFS junctions (mount point reparse points) and symbolic links: made and read through
    /// kernel32 (DeviceIoControl with the reparse point control codes, CreateSymbolicLink).
    /// </summary>
    public class JunctionPoint : IJunctionPoint
    {
        private const uint IoReparseTagMountPoint = 0xA0000003;
        private const uint IoReparseTagSymlink = 0xA000000C;
        private const uint FsctlSetReparsePoint = 0x000900A4;
        private const uint FsctlGetReparsePoint = 0x000900A8;
        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint OpenExisting = 3;
        private const uint FileFlagBackupSemantics = 0x02000000;
        private const uint FileFlagOpenReparsePoint = 0x00200000;
        private const int SymbolicLinkFlagDirectory = 1;
        private const int SymbolicLinkFlagAllowUnprivilegedCreate = 2;
        /// <summary>
        /// Junction targets are stored with this prefix, and StripPrefix removes it when they are
        /// read back.
        /// </summary>
        private const string NonInterpretedPathPrefix = @"\??\";

        /// <summary>A symbolic link's reparse data; PathBuffer holds both names, located by the offsets and lengths (bytes).</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SymbolicLinkReparseData
        {
            public uint ReparseTag;
            public ushort ReparseDataLength;
            public ushort Reserved;
            public ushort SubstituteNameOffset;
            public ushort SubstituteNameLength;
            public ushort PrintNameOffset;
            public ushort PrintNameLength;
            public uint Flags;
            /// <summary>
            /// ReadReparseData sizes its buffer from this struct, so SizeConst sets the largest
            /// reparse data that can be read.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x3FF0)]
            public byte[] PathBuffer;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, byte[] inBuffer, int inBufferSize, byte[] outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateSymbolicLink(string symlinkFileName, string targetFileName, int flags);

        /// <summary>Makes junctionPoint (a new empty folder) point at targetDir; an existing folder there is replaced only with overwrite.</summary>
        public void Create(string junctionPoint, string targetDir, bool overwrite)
        {
            // The junction stores an absolute path, so a relative targetDir is resolved against
            // the current directory first.
            targetDir = Path.GetFullPath(targetDir);
            if (!Directory.Exists(targetDir))
                throw new IOException("target path does not exist or is not a directory: " + targetDir);
            if (Directory.Exists(junctionPoint))
            {
                if (!overwrite)
                    throw new IOException("directory already exists and overwrite parameter is false: " + junctionPoint);
                // Directory.Delete without recursion throws if the existing folder is not empty.
                // Overwrite therefore replaces only empty folders or links.
                Directory.Delete(junctionPoint);
            }
            Directory.CreateDirectory(junctionPoint);

            var substituteName = Encoding.Unicode.GetBytes(NonInterpretedPathPrefix + targetDir);
            // Layout: 8-byte header (tag, data length, reserved), four 2-byte offset/length
            // fields, the name bytes, then 4 bytes for two UTF-16 nulls. Example: target "C:\T"
            // becomes "\??\C:\T", 16 bytes, so data is 36 bytes.
            var data = new byte[8 + 8 + substituteName.Length + 4];
            BitConverter.GetBytes(IoReparseTagMountPoint).CopyTo(data, 0);
            // ReparseDataLength excludes the 8-byte header. For 36 bytes it is 28.
            BitConverter.GetBytes((ushort)(data.Length - 8)).CopyTo(data, 4);
            BitConverter.GetBytes((ushort)0).CopyTo(data, 8);
            BitConverter.GetBytes((ushort)substituteName.Length).CopyTo(data, 10);
            // The print name starts after the substitute name's terminating null and has length 0.
            // Example: offset 18 for a 16-byte name.
            BitConverter.GetBytes((ushort)(substituteName.Length + 2)).CopyTo(data, 12);
            BitConverter.GetBytes((ushort)0).CopyTo(data, 14);
            substituteName.CopyTo(data, 16);
            using (var handle = OpenReparsePoint(junctionPoint, GenericWrite))
            {
                if (!DeviceIoControl(handle, FsctlSetReparsePoint, data, data.Length, null, 0, out _, IntPtr.Zero))
                {
                    var error = Marshal.GetLastWin32Error();
                    // The error is read before the delete, which could change it. The empty folder
                    // made above is removed so no plain folder is left in place of the junction.
                    Directory.Delete(junctionPoint);
                    throw new IOException("unable to create junction point " + junctionPoint, new Win32Exception(error));
                }
            }
        }

        public void CreateSymlink(string junctionPoint, string targetPath, bool overwrite, bool file)
        {
            if (File.Exists(junctionPoint) || Directory.Exists(junctionPoint))
            {
                if (!overwrite)
                    throw new IOException("path already exists and overwrite parameter is false: " + junctionPoint);
                // Delete throws for an existing path that is not a link, so overwrite never
                // removes a real file or folder.
                Delete(junctionPoint);
            }
            // The unprivileged flag lets non-elevated callers create links where the system allows
            // it. Without file, a directory link is made.
            var flags = SymbolicLinkFlagAllowUnprivilegedCreate | (file ? 0 : SymbolicLinkFlagDirectory);
            if (!CreateSymbolicLink(junctionPoint, targetPath, flags))
                throw new IOException("unable to create symbolic link " + junctionPoint, new Win32Exception(Marshal.GetLastWin32Error()));
        }

        /// <summary>Removes the link (junction or symbolic link) only; what it points at stays. A missing path is no error.</summary>
        public void Delete(string junctionPoint)
        {
            if (Directory.Exists(junctionPoint))
            {
                // Only reparse-point folders are deleted. Deleting a junction removes the link,
                // not the target's contents.
                if (!Exists(junctionPoint))
                    throw new IOException("path is not a junction point: " + junctionPoint);
                Directory.Delete(junctionPoint);
            }
            else if (File.Exists(junctionPoint))
            {
                if (!Exists(junctionPoint))
                    throw new IOException("path is not a symbolic link: " + junctionPoint);
                File.Delete(junctionPoint);
            }
        }

        /// <summary>True when the path is a reparse point (junction or symbolic link).</summary>
        public bool Exists(string path)
        {
            if (!Directory.Exists(path) && !File.Exists(path))
                return false;
            // Any reparse point counts, not only the junction and symbolic link tags.
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
        }

        public SymbolicLinkReparseData GetSymlinkData(string path)
        {
            var data = ReadReparseData(path);
            // Pinned so the array's address stays fixed while PtrToStructure reads it.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (SymbolicLinkReparseData)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(SymbolicLinkReparseData));
            }
            finally
            {
                handle.Free();
            }
        }

        public string GetSymlinkTarget(string path)
        {
            var data = GetSymlinkData(path);
            if (data.ReparseTag != IoReparseTagSymlink)
                return null;
            // The offset and length are in bytes from the start of PathBuffer.
            return StripPrefix(Encoding.Unicode.GetString(data.PathBuffer, data.SubstituteNameOffset, data.SubstituteNameLength));
        }

        /// <summary>The folder a junction points at, or null when the path is another kind of reparse point.</summary>
        public string GetTarget(string junctionPoint)
        {
            var data = ReadReparseData(junctionPoint);
            if (BitConverter.ToUInt32(data, 0) != IoReparseTagMountPoint)
                return null;
            // Junction data has no Flags field, so its path buffer starts at byte 16, after the
            // header and the four offset/length fields. Symbolic link data starts at byte 20.
            return StripPrefix(Encoding.Unicode.GetString(data, 16 + BitConverter.ToUInt16(data, 8), BitConverter.ToUInt16(data, 10)));
        }

        private static string StripPrefix(string name)
        {
            return name.StartsWith(NonInterpretedPathPrefix) ? name.Substring(NonInterpretedPathPrefix.Length) : name;
        }

        private static byte[] ReadReparseData(string path)
        {
            var data = new byte[Marshal.SizeOf(typeof(SymbolicLinkReparseData))];
            using (var handle = OpenReparsePoint(path, GenericRead))
            {
                if (!DeviceIoControl(handle, FsctlGetReparsePoint, null, 0, data, data.Length, out _, IntPtr.Zero))
                    throw new IOException("unable to read reparse point " + path, new Win32Exception(Marshal.GetLastWin32Error()));
            }
            return data;
        }

        private static SafeFileHandle OpenReparsePoint(string path, uint access)
        {
            // Backup semantics are needed to open a folder. Opening the reparse point itself,
            // rather than following it, gives the link and not its target.
            var handle = CreateFile(path, access, 7, IntPtr.Zero, OpenExisting, FileFlagBackupSemantics | FileFlagOpenReparsePoint, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new IOException("unable to open reparse point " + path, new Win32Exception(Marshal.GetLastWin32Error()));
            return handle;
        }
    }
}
