using System.IO;
using System.Text;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// File calls on one cloud store, for paths of that store; the other end of a copy may be a
    /// local path (download or upload).
    /// </summary>
    public class CloudStoreFile : ICloudFile
    {
        internal CloudStore Store;
        protected readonly ILog Log;

        internal CloudStoreFile(CloudStore store, ILog log)
        {
            Store = store;
            Log = log;
        }

        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            // A local destination is a download, and a local source with a cloud destination is an
            // upload. Only cloud to cloud uses the store's own copy.
            if (!CPath.IsCloud(destFileName))
            {
                Download(sourceFileName, destFileName, overwrite);
                return;
            }
            if (!CPath.IsCloud(sourceFileName))
            {
                Upload(sourceFileName, destFileName, overwrite);
                return;
            }
            // Without overwrite, an existing destination throws IOException before anything is
            // copied.
            CheckOverwrite(destFileName, overwrite);
            CPath.Parse(sourceFileName, out _, out string sourceBucket, out string sourceKey);
            CPath.Parse(destFileName, out _, out string destBucket, out string destKey);
            Log?.Debug("copy '" + sourceFileName + "' to '" + destFileName + "'");
            Store.Copy(sourceBucket, sourceKey, destBucket, destKey);
        }

        /// <summary>
        /// Opens the object before the local file (and its folder, made where missing), so a missing
        /// object leaves no empty file behind.
        /// </summary>
        public void Download(string sourceFileName, string destFileName, bool overwrite)
        {
            Log?.Debug("download '" + sourceFileName + "' to '" + destFileName + "'");
            using (Stream reader = OpenReadFileStream(sourceFileName))
            {
                // GetFullPath gives a bare file name its folder. GetDirectoryName("f.txt") alone
                // is empty, and CreateDirectory would throw on it.
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destFileName)));
                // With overwrite off, CreateNew throws IOException if the file already exists.
                using (Stream writer = new FileStream(destFileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                    reader.CopyTo(writer);
            }
        }

        public void Upload(string sourceFileName, string destFileName, bool overwrite)
        {
            // Checked before the local file is opened, so a refused upload reads nothing.
            CheckOverwrite(destFileName, overwrite);
            Log?.Debug("upload '" + sourceFileName + "' to '" + destFileName + "'");
            using (Stream reader = System.IO.File.OpenRead(sourceFileName))
            {
                Write(destFileName, reader);
            }
        }

        public Stream CreateWriteFileStream(string path)
        {
            // Nothing reaches the store until the returned stream is disposed.
            return new StoreWriteStream(content => Write(path, content));
        }

        public Stream OpenReadFileStream(string path)
        {
            CPath.Parse(path, out _, out string bucket, out string key);
            var stream = Store.OpenRead(bucket, key);
            if (stream.CanSeek) return stream;
            // A file stream can seek (the archive readers check a file's signature, then rewind),
            // a store's response stream can't: it is read into memory.
            var memory = new MemoryStream();
            // The response stream is disposed once it is copied. The caller owns the memory
            // stream.
            using (stream) stream.CopyTo(memory);
            memory.Position = 0;
            return memory;
        }

        public bool Exists(string path)
        {
            CPath.Parse(path, out _, out string bucket, out string key);
            // An empty key names a bucket, not an object, so it never exists as a file.
            return key != "" && Store.Head(bucket, key) != null;
        }

        public void Delete(string path)
        {
            CPath.Parse(path, out _, out string bucket, out string key);
            Store.Delete(bucket, key);
        }

        /// <summary>
        /// Stores keep no attributes: an object reads as Normal, and setting them changes nothing.
        /// </summary>
        public FileAttributes GetAttributes(string fileName)
        {
            GetInfo(fileName);
            return FileAttributes.Normal;
        }

        public void SetAttributes(string fileName, FileAttributes fileAttributes)
        {
            GetInfo(fileName);
        }

        public FsFileInfo GetInfo(string fileName)
        {
            CPath.Parse(fileName, out _, out string bucket, out string key);
            // An empty key is treated as a missing file rather than asking the store for it.
            StoreObject head = key == "" ? null : Store.Head(bucket, key);
            if (head == null)
            {
                throw new FileNotFoundException("Could not find file '" + fileName + "'.", fileName);
            }
            return new FsFileInfo { FullName = fileName, Length = head.Length, LastWriteTimeUtc = head.LastModified };
        }

        public byte[] ReadAllBytes(string path)
        {
            using (Stream reader = OpenReadFileStream(path))
            using (MemoryStream memory = new MemoryStream())
            {
                reader.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public string ReadAllText(string path)
        {
            return ReadAllText(path, Encoding.UTF8);
        }

        public string ReadAllText(string path, Encoding encoding)
        {
            // True: a byte order mark in the data overrides the given encoding.
            using (StreamReader reader = new StreamReader(OpenReadFileStream(path), encoding, true))
            {
                return reader.ReadToEnd();
            }
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            Write(path, new MemoryStream(bytes));
        }

        /// <summary>
        /// Like System.IO.File.WriteAllText: UTF-8 without a byte order mark, unless an encoding is given.
        /// </summary>
        public void WriteAllText(string path, string contents)
        {
            WriteAllText(path, contents, new UTF8Encoding(false));
        }

        public void WriteAllText(string path, string contents, Encoding encoding)
        {
            MemoryStream memory = new MemoryStream();
            // leaveOpen keeps the memory stream open when the writer is disposed, and that dispose
            // flushes the text into it.
            using (StreamWriter writer = new StreamWriter(memory, encoding, 4096, true))
            {
                writer.Write(contents);
            }
            // The stream is rewound so the store reads from the first byte.
            memory.Position = 0;
            Write(path, memory);
        }

        public void BenchUpload(string path, int runs, string sizes) => Bench.Upload(this, Log, path, runs, sizes);

        public void BenchDownload(string path, int runs, string sizes) => Bench.Download(this, Log, path, runs, sizes);

        /// <summary>
        /// Store.Tune is handed to Bench. For GoogleStore it is the empty default.
        /// </summary>
        public void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes) => Bench.Tune(this, Log, path, runs, fileSize, concurrencies, transferSizes, false, Store.Tune);

        public void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes) => Bench.Tune(this, Log, path, runs, fileSize, concurrencies, transferSizes, true, Store.Tune);

        /// <summary>
        /// Only the object itself is written; no folder markers are made for its parents.
        /// </summary>
        private void Write(string path, Stream content)
        {
            CPath.Parse(path, out _, out string bucket, out string key);
            Store.Write(bucket, key, content);
        }

        /// <summary>
        /// Without overwrite an existing destination is refused. An empty key never counts as
        /// existing.
        /// </summary>
        private void CheckOverwrite(string destFileName, bool overwrite)
        {
            if (!overwrite && Exists(destFileName))
            {
                throw new IOException("The file '" + destFileName + "' already exists.");
            }
        }
    }
}
