using System;
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// One object in a store's listing: a blob, or (IsPrefix) a folder name ending in "/".
    /// </summary>
    internal class StoreObject
    {
        public string Key;
        public long Length;
        public DateTime? LastModified;
        public bool IsPrefix;
    }

    /// <summary>
    /// The calls each cloud back end makes on its SDK; files and folders are built on them.
    /// A missing object makes OpenRead throw the SDK's own exception.
    /// </summary>
    public abstract class CloudStore
    {
        internal abstract bool BucketExists(string bucket);

        /// <summary>Size and time of one object, or null when there is none.</summary>
        internal abstract StoreObject Head(string bucket, string key);

        internal abstract Stream OpenRead(string bucket, string key);

        internal abstract void Write(string bucket, string key, Stream content);

        internal abstract void Copy(string sourceBucket, string sourceKey, string destBucket, string destKey);

        internal abstract void Delete(string bucket, string key);

        /// <summary>
        /// The objects whose key starts with prefix; when not recursive, only those directly
        /// under it, with the folders below as IsPrefix entries.
        /// </summary>
        internal abstract List<StoreObject> List(string bucket, string prefix, bool recursive);

        internal abstract List<string> Buckets();

        internal abstract string Region(string bucket);

        /// <summary>Hands a concurrency and transfer size to the SDK, where it has such settings.</summary>
        internal virtual void Tune(int concurrency, int transferSizeMb)
        {
        }
    }
}
