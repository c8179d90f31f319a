using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using BrisaTec.Sys.Io.Cloud.Cloud;
using Google;
using Google.Api.Gax;
using Google.Cloud.Storage.V1;
using Newtonsoft.Json.Linq;
using Object = Google.Apis.Storage.v1.Data.Object;

namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// Cloud Storage calls through Google.Cloud.Storage.V1. The client is made on first use, so a
    /// file system can be built from an empty credential; bucket lists are of the credential's project.
    /// </summary>
    internal class GoogleStore : CloudStore
    {
        private readonly GoogleCredential _credential;
        private readonly Lazy<StorageClient> _client;

        public GoogleStore(GoogleCredential credential)
        {
            _credential = credential;
            // Lazy, so nothing is parsed or contacted until the first store call. Lazy's default
            // mode builds the client only once across threads.
            _client = new Lazy<StorageClient>(CreateClient);
        }

        private StorageClient Client => _client.Value;

        private StorageClient CreateClient()
        {
            // EmulatorOrProduction uses the emulator when STORAGE_EMULATOR_HOST is set, and Google
            // otherwise.
            StorageClientBuilder builder = new StorageClientBuilder { EmulatorDetection = EmulatorDetection.EmulatorOrProduction };
            // The emulator takes no credentials, so a set emulator variable wins over any JSON
            // key.
            if (string.IsNullOrEmpty(_credential?.CredentialsJson) || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STORAGE_EMULATOR_HOST")))
            {
                builder.UnauthenticatedAccess = true;
            }
            else
            {
                builder.JsonCredentials = _credential.CredentialsJson;
            }
            return builder.Build();
        }

        private static bool NotFound(GoogleApiException ex)
        {
            // Only 404 becomes a false or null result. Any other API error propagates.
            return ex.HttpStatusCode == HttpStatusCode.NotFound;
        }

        internal override bool BucketExists(string bucket)
        {
            try
            {
                // Errors other than 404, such as a refused permission, are thrown, not read as a
                // missing bucket.
                Client.GetBucket(bucket);
                return true;
            }
            catch (GoogleApiException ex) when (NotFound(ex))
            {
                return false;
            }
        }

        internal override StoreObject Head(string bucket, string key)
        {
            try
            {
                return ToStoreObject(Client.GetObject(bucket, key));
            }
            catch (GoogleApiException ex) when (NotFound(ex))
            {
                return null;
            }
        }

        /// <summary>
        /// The object is fetched into a temporary file, which goes when the stream is closed.
        /// </summary>
        internal override Stream OpenRead(string bucket, string key)
        {
            // DeleteOnClose removes the temporary file whether the caller or the catch below
            // disposes it.
            FileStream temp = new FileStream(System.IO.Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose);
            try
            {
                // A missing object throws GoogleApiException here. The temporary file is then
                // disposed and the exception passed on.
                Client.DownloadObject(bucket, key, temp);
            }
            catch
            {
                temp.Dispose();
                throw;
            }
            // The file is rewound so the caller reads from the first byte.
            temp.Position = 0;
            return temp;
        }

        internal override void Write(string bucket, string key, Stream content)
        {
            // An upload to an existing key replaces that object.
            Client.UploadObject(bucket, key, null, content);
        }

        internal override void Copy(string sourceBucket, string sourceKey, string destBucket, string destKey)
        {
            Client.CopyObject(sourceBucket, sourceKey, destBucket, destKey);
        }

        /// <summary>
        /// Deleting a missing object is no error, as for a local file.
        /// </summary>
        internal override void Delete(string bucket, string key)
        {
            try
            {
                Client.DeleteObject(bucket, key);
            }
            catch (GoogleApiException ex) when (NotFound(ex))
            {
            }
        }

        internal override List<StoreObject> List(string bucket, string prefix, bool recursive)
        {
            List<StoreObject> result = new List<StoreObject>();
            // With "/" as delimiter, deeper objects fold into Prefixes entries. Without one, every
            // object under the prefix is listed.
            ListObjectsOptions options = new ListObjectsOptions { Delimiter = recursive ? null : "/" };
            // AsRawResponses walks every page, so large folders are listed in full. A page's Items
            // or Prefixes may be null.
            foreach (var page in Client.ListObjects(bucket, prefix, options).AsRawResponses())
            {
                result.AddRange((page.Items ?? new List<Object>()).Select(ToStoreObject));
                result.AddRange((page.Prefixes ?? new List<string>()).Select(x => new StoreObject { Key = x, IsPrefix = true }));
            }
            return result;
        }

        internal override List<string> Buckets()
        {
            // The project comes from the key file's project_id. Without credential JSON, "{}"
            // yields a null id.
            string projectId = (string)JObject.Parse(_credential?.CredentialsJson ?? "{}")["project_id"];
            return Client.ListBuckets(projectId).Select(x => x.Name).ToList();
        }

        internal override string Region(string bucket)
        {
            return Client.GetBucket(bucket).Location;
        }

        private static StoreObject ToStoreObject(Object item)
        {
            // A missing size reads as 0. The update time is converted to UTC, or stays null when
            // absent.
            return new StoreObject { Key = item.Name, Length = (long)(item.Size ?? 0), LastModified = item.UpdatedDateTimeOffset?.UtcDateTime };
        }
    }
}
