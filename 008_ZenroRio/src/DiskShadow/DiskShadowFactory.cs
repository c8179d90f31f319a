/*
 * Builds an IDiskShadow from a DiskShadowSpec by switching on the lower-cased Kind and passing the
 * spec's fields to the matching constructor. A zero block size in the spec is replaced by the
 * configured default before any branch runs, and this changes the caller's spec object. For the
 * composite kind the method recurses into each backing spec, keeping the backings that construct
 * and logging and dropping the rest. An unknown kind returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using VirtFsService.Common.Caching;
using VirtFsService.Common.Model;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Grpc.Core;
using log4net;
using Newtonsoft.Json;

namespace ZenroRio.DiskShadow
{
    public class DiskShadowFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()
            .DeclaringType);

        /// <summary>
        /// Public, static and writable, so a change here alters the default for every later call,
        /// and also the block size given to every composite.
        /// </summary>
        public static int BLOCK_SIZE = Properties.Settings.Default.DiskShadowBlockSizeBytes;


        public static IDiskShadow CreateDiskShadow(IFileCacheManager cacheManager,
            DiskShadowSpec spec)
        {
            Logger.Debug(
                $"Constructing disk shadow Kind: {spec.Kind} with local path: {spec.LocalPath}. " +
                $"Remote path: {spec.RemotePath}. Region: {spec.Region}. Service URL: {spec.AwsServiceUrl}. " +
                $"Endpoint Suffix: {spec.AzureEndpointSuffix}. Block size: {spec.BlockSizeBytes}.");

            // The default is written into the spec itself, and the branches below read the updated
            // value.
            if (spec.BlockSizeBytes == 0)
            {
                Logger.Debug($"Setting block size to default: {BLOCK_SIZE}.");
                spec.BlockSizeBytes = BLOCK_SIZE;
            }

            Logger.Debug($"Cache expiration days: " +
                         $"{Properties.Settings.Default.DiskShadowCacheExpirationDays}. " +
                         $"Clean interval: " +
                         $"{Properties.Settings.Default.DiskShadowCacheCleanIntervalMinutes} minutes.");

            switch (spec.Kind.ToLower())
            {
                case "s3":
                    return new S3DiskShadow(
                        cacheManager,
                        new BasicAWSCredentials(
                            spec.AwsAccessKey,
                            spec.AwsSecretKey),
                        spec.LocalPath,
                        spec.BucketName,
                        spec.RemotePath,
                        spec.BlockSizeBytes,
                        spec.Region,
                        spec.LastModifiedTicks,
                        spec.AwsServiceUrl,
                        (ulong) spec.MemoryCacheSizeMiB);
                case "composite":
                    var backingList = new List<IDiskShadow>();
                    // Each backing spec goes through this same method, so a backing may itself be
                    // any supported kind, including another composite.
                    foreach (var backingSpec in spec.BackingList)
                    {
                        try
                        {
                            var backingShadow = DiskShadowFactory.CreateDiskShadow(cacheManager, backingSpec);
                            // An unknown kind comes back as null. Throwing here sends it through
                            // the same log-and-skip handling as a constructor failure.
                            if (backingShadow == null)
                                throw new ArgumentException($"Unknown disk shadow kind: {backingSpec.Kind}");
                            backingList.Add(backingShadow);
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(
                                $"Error occurred constructing shadow from spec: [{backingSpec.Kind}] [{backingSpec.RemotePath}]. " +
                                $"Please check to ensure that all disks exist and are reachable. " +
                                $"It will not be included in the composite shadow. Error: {e}");
                        }
                    }

                    var compositeDiskShadow = new CompositeDiskShadow(cacheManager,spec.LocalPath,
                        backingList,
                        BLOCK_SIZE,
                        (ulong)spec.MemoryCacheSizeMiB);

                    return compositeDiskShadow;
                case "azureblob":
                    return new AzureBlobDiskShadow(
                        cacheManager,
                        spec.AzureCredential,
                        spec.AzureBlobContainerName,
                        spec.LocalPath,
                        spec.RemotePath,
                        spec.LastModifiedTicks,
                        spec.BlockSizeBytes,
                        (ulong) spec.MemoryCacheSizeMiB);
                case "googlecloud":
                    // The credential arrives as Base64 and is decoded to UTF-8 JSON text first.
                    // Input that is not valid Base64 makes FromBase64String throw FormatException.
                    var credJsonDecoded =
                        System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(spec.GoogleCredentialJson));
                    return new GoogleCloudDiskShadow(
                        cacheManager,
                        credJsonDecoded,
                        spec.LocalPath,
                        spec.BucketName,
                        spec.RemotePath,
                        spec.LastModifiedTicks,
                        spec.BlockSizeBytes,
                        (ulong) spec.MemoryCacheSizeMiB);
                case "cifs":
                    // The CIFS constructor takes RemotePath before LocalPath, unlike the other
                    // kinds. metadataOnly keeps its default of false, so the block reader is
                    // installed.
                    return new CifsDiskShadow(
                        cacheManager,
                        spec.RemotePath,
                        spec.LocalPath,
                        spec.BlockSizeBytes,
                        spec.LastModifiedTicks,
                        (ulong) spec.MemoryCacheSizeMiB);
                default:
                    return null;
            }
        }
    }
}
