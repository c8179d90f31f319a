using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    /// <summary>
    /// File access through kernel32's CreateFile, for names .NET's FileStream refuses, such as
    /// alternate data streams ("file:Zone.Identifier").
    /// </summary>
    public class Win32FileManager : IWin32FileManager
    {
        /// <summary>
        /// Values of the Windows CreateFile access, share, disposition and attribute arguments.
        /// </summary>
        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint FileShareRead = 1;
        private const uint FileShareWrite = 2;
        private const uint CreateAlways = 2;
        private const uint OpenExisting = 3;
        private const uint FileAttributeNormal = 0x80;
        /// <summary>
        /// CreateFile can only open a folder when this flag is set.
        /// </summary>
        private const uint FileFlagBackupSemantics = 0x02000000;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        public void Create(string fileName, byte[] dataToWrite)
        {
            // CreateAlways truncates an existing file. The FileStream takes ownership of the
            // handle and closes it on dispose.
            using (var stream = new FileStream(Open(fileName, GenericWrite, CreateAlways, FileAttributeNormal), FileAccess.Write))
                stream.Write(dataToWrite, 0, dataToWrite.Length);
        }

        /// <summary>A handle for querying only (no read or write access), folders included; the caller disposes it.</summary>
        public SafeFileHandle OpenQuery(string fileName)
        {
            // Access 0 asks for neither read nor write rights. Backup semantics lets folders be
            // opened too.
            return Open(fileName, 0, OpenExisting, FileFlagBackupSemantics);
        }

        public void CreateEmpty(string fileName)
        {
            Create(fileName, new byte[0]);
        }

        public byte[] Read(string fileName)
        {
            using (var stream = new FileStream(Open(fileName, GenericRead, OpenExisting, FileAttributeNormal), FileAccess.Read))
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public bool Exists(string fileName)
        {
            // This is the same open as OpenQuery, but it reports failure instead of throwing. Any
            // failure, access denied included, counts as not existing.
            using (var handle = CreateFile(fileName, 0, FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, FileFlagBackupSemantics, IntPtr.Zero))
                return !handle.IsInvalid;
        }

        private static SafeFileHandle Open(string fileName, uint access, uint creationDisposition, uint flags)
        {
            // Sharing read and write lets other processes keep the file open meanwhile.
            var handle = CreateFile(fileName, access, FileShareRead | FileShareWrite, IntPtr.Zero, creationDisposition, flags, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new IOException(fileName + ": " + new Win32Exception(Marshal.GetLastWin32Error()).Message);
            return handle;
        }
    }
}
