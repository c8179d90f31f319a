using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.S3.Util;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// S3 calls through AWSSDK.S3. The client is made on first use, so a file system can be
    /// built from an empty credential.
    /// </summary>
    internal class S3Store : CloudStore
    {
        private readonly Lazy<AmazonS3Client> _client;

        public S3Store(S3Credential credential, S3Configuration configuration)
        {
            // The lambda keeps references to credential and configuration, so changes made to them
            // before the first call are seen by the client.
            _client = new Lazy<AmazonS3Client>(() => CreateClient(credential, configuration));
        }

        private AmazonS3Client Client => _client.Value;

        private static AmazonS3Client CreateClient(S3Credential credential, S3Configuration configuration)
        {
            AmazonS3Config config = new AmazonS3Config();
            // ServiceUrl must be an absolute URI, else new Uri throws when the client is first
            // made.
            if (!string.IsNullOrEmpty(configuration?.ServiceUrl))
            {
                config.ServiceURL = configuration.ServiceUrl;
                // Path style for IP hosts, since a bucket name cannot be put in front of an IP
                // address as a subdomain.
                config.ForcePathStyle = IPAddress.TryParse(new Uri(configuration.ServiceUrl).Host, out _);
            }
            // A null configuration or a value of zero or less leaves the SDK default.
            if (configuration?.TimeoutMs > 0)
            {
                config.Timeout = TimeSpan.FromMilliseconds(configuration.TimeoutMs);
            }
            if (configuration?.ReadWriteTimeoutMs > 0)
            {
                config.ReadWriteTimeout = TimeSpan.FromMilliseconds(configuration.ReadWriteTimeoutMs);
            }
            // SecretKey is not checked; an access key with an empty secret still gives basic
            // credentials.
            AWSCredentials awsCredentials = string.IsNullOrEmpty(credential?.AccessKey)
                ? (AWSCredentials)new AnonymousAWSCredentials()
                : new BasicAWSCredentials(credential.AccessKey, credential.SecretKey);
            return new AmazonS3Client(awsCredentials, config);
        }

        internal override bool BucketExists(string bucket)
        {
            return AmazonS3Util.DoesS3BucketExistV2(Client, bucket);
        }

        internal override StoreObject Head(string bucket, string key)
        {
            // Only a 404 maps to null; access denied and every other error propagate.
            try
            {
                GetObjectMetadataResponse response = Client.GetObjectMetadata(bucket, key);
                return new StoreObject { Key = key, Length = response.ContentLength, LastModified = response.LastModified.ToUniversalTime() };
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        internal override Stream OpenRead(string bucket, string key)
        {
            // The caller must dispose the stream; it holds the response open.
            return Client.GetObject(bucket, key).ResponseStream;
        }

        /// <summary>
        /// Large content goes up in parts (TransferUtility), so objects over 5 GB work too.
        /// </summary>
        internal override void Write(string bucket, string key, Stream content)
        {
            // AutoCloseStream false leaves content open, so the caller keeps owning and disposing
            // it.
            new TransferUtility(Client).Upload(new TransferUtilityUploadRequest
            {
                BucketName = bucket,
                Key = key,
                InputStream = content,
                AutoCloseStream = false
            });
        }

        internal override void Copy(string sourceBucket, string sourceKey, string destBucket, string destKey)
        {
            Client.CopyObject(sourceBucket, sourceKey, destBucket, destKey);
        }

        internal override void Delete(string bucket, string key)
        {
            Client.DeleteObject(bucket, key);
        }

        internal override List<StoreObject> List(string bucket, string prefix, bool recursive)
        {
            List<StoreObject> result = new List<StoreObject>();
            // Without recursion the "/" delimiter groups deeper keys into common prefixes, which
            // come back as IsPrefix entries.
            ListObjectsV2Request request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix, Delimiter = recursive ? null : "/" };
            ListObjectsV2Response response;
            do
            {
                response = Client.ListObjectsV2(request);
                result.AddRange(response.S3Objects.Select(x => new StoreObject { Key = x.Key, Length = x.Size, LastModified = x.LastModified.ToUniversalTime() }));
                result.AddRange(response.CommonPrefixes.Select(x => new StoreObject { Key = x, IsPrefix = true }));
                // Each page's token is fed back until IsTruncated is false, so every matching key
                // is returned.
                request.ContinuationToken = response.NextContinuationToken;
            }
            while (response.IsTruncated);
            return result;
        }

        internal override List<string> Buckets()
        {
            return Client.ListBuckets().Buckets.Select(x => x.BucketName).ToList();
        }

        /// <summary>
        /// S3 names the first region with an empty location.
        /// </summary>
        internal override string Region(string bucket)
        {
            string location = Client.GetBucketLocation(bucket).Location?.Value;
            return string.IsNullOrEmpty(location) ? "us-east-1" : location;
        }
    }
}
