using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using callback.CBFSFilter;
using GrpcDotNetNamedPipes;
using Microsoft.WindowsAzure.Storage;
using Sentinel.Proto;
using VirtFsService.Common.Caching;
using VirtFsService.Common.Model;
using Xunit;
using ZenroRio.DiskShadow;

namespace Tests.P008
{
    public class ZenroRioTests
    {
        private const string MotoUrl = "http://127.0.0.1:5000";

        /// <summary>The development storage account: Azurite on loopback.</summary>
        private const string AzuriteAccount = "UseDevelopmentStorage=true";

        /// <summary>
        /// The seed is the size, so equal sizes always give equal bytes. Only the remote file is
        /// written; the local path is returned but its folder is not created.
        /// </summary>
        private static (string Remote, string Local, byte[] Data) Disk(string folder, int size)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            var remote = Path.Combine(folder, "remote", "disk.vhdx");
            Directory.CreateDirectory(Path.GetDirectoryName(remote));
            File.WriteAllBytes(remote, data);
            return (remote, Path.Combine(folder, "local", "disk.vhdx"), data);
        }

        [Fact]
        public void CifsSpecIsShadowedAndAnswersSizeCacheKeyDeleteAndQuit()
        {
            using (var zenroRio = new ZenroRioProcess())
            {
                var (remote, local, _) = Disk(zenroRio.Folder, 300000);
                var spec = new DiskShadowSpec {Kind = "cifs", RemotePath = remote, LocalPath = local};

                Assert.Equal($"Remote path read was: {remote}.", zenroRio.Ask(ZenroRioProcess.Spec(spec)));
                Assert.True(File.Exists(local));
                Assert.Equal("300000", zenroRio.Ask("size:" + local));
                // BitConverter.ToString gives upper-case pairs joined by dashes; removing them
                // leaves the 64 hex digits of SHA-256 over the UTF-8 remote path.
                var hash = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(remote));
                Assert.Equal(BitConverter.ToString(hash).Replace("-", ""), zenroRio.Ask("cachekey:" + local));
                Assert.Equal("True", zenroRio.Ask("delete:" + local));
                Assert.False(File.Exists(local));
                // A second delete of the same path answers False, since the file is already gone.
                Assert.Equal("False", zenroRio.Ask("delete:" + local));
                Assert.Equal(0, zenroRio.Quit());
            }
        }

        [Fact]
        public void ReadOfShadowFileReturnsRemoteBytesThroughTheFilter()
        {
            var (remote, local, data) = Disk(Programs.TempFolder(), 300000);
            var cacheManager = new FileCacheManager();
            using (var manager = new DiskShadowManager(false))
            {
                var shadow = DiskShadowFactory.CreateDiskShadow(cacheManager,
                    new DiskShadowSpec {Kind = "cifs", RemotePath = remote, LocalPath = local, MemoryCacheSizeMiB = 4});
                // The cache check runs before Add; its result is not asserted here.
                cacheManager.CheckShadowCache(shadow);
                Assert.True(manager.Add(shadow));

                // The file on disk stays empty; size, listing and content all come through the
                // filter from the remote.
                Assert.Equal(0, new FileInfo(local).Length);
                Assert.Equal(data.Length, Cbfilter.GetFileSize(local));
                Assert.Equal(data.Length, Cbfilter.EnumerateDirectory(Path.GetDirectoryName(local))["disk.vhdx"]);
                var buffer = new byte[data.Length];
                Assert.Equal(data.Length, Cbfilter.ReadFile(local, 0, buffer, data.Length));
                Assert.Equal(data, buffer);
                // A second read of the same range comes from the memory cache.
                Assert.Equal(data.Length, Cbfilter.ReadFile(local, 0, buffer, data.Length));
                // The first read missed, so exactly one hit; 300000 bytes fit well inside the 4
                // MiB memory cache.
                Assert.Equal(1UL, shadow.MemCache.CacheHits);
                Assert.Equal(data, buffer);
                // A read starting at the end returns no bytes.
                Assert.Equal(0, Cbfilter.ReadFile(local, data.Length, buffer, 10));
            }
        }

        [Fact]
        public void ReadOfShadowFileWhoseRemoteIsGoneFailsInsteadOfReturningZeros()
        {
            var (remote, local, data) = Disk(Programs.TempFolder(), 1000);
            using (var manager = new DiskShadowManager(false))
            {
                var shadow = DiskShadowFactory.CreateDiskShadow(new FileCacheManager(),
                    new DiskShadowSpec {Kind = "cifs", RemotePath = remote, LocalPath = local});
                Assert.True(manager.Add(shadow));
                // The remote goes away only after Add, so the read must throw rather than hand
                // back a zero-filled buffer.
                File.Delete(remote);

                Assert.Throws<IOException>(() => Cbfilter.ReadFile(local, 0, new byte[data.Length], data.Length));
            }
        }

        [Fact]
        public void CompositeSpecWithABackingOfUnknownKindIsBuiltFromTheOthers()
        {
            var (remote, local, data) = Disk(Programs.TempFolder(), 1000);
            var shadow = DiskShadowFactory.CreateDiskShadow(new FileCacheManager(), new DiskShadowSpec
            {
                Kind = "composite", LocalPath = local, MemoryCacheSizeMiB = 4,
                BackingList = new System.Collections.Generic.List<DiskShadowSpec>
                {
                    new DiskShadowSpec {Kind = "nfs", RemotePath = remote, LocalPath = local},
                    new DiskShadowSpec {Kind = "cifs", RemotePath = remote, LocalPath = local}
                }
            });

            // Both backings name the same remote, so the path and bytes show the shadow was built
            // from a backing that worked.
            Assert.Equal(remote, shadow.RemotePath);
            Assert.Equal(data, shadow.Read(0, 1000).Data);
        }

        [Fact]
        public void S3SpecAgainstMotoIsShadowedWithTheObjectSize()
        {
            // A fresh bucket per run; Guid "N" format is lower-case hex, which bucket names
            // require.
            var bucket = "zenrorio-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Path-style addressing puts the bucket in the URL path, so a loopback endpoint needs
            // no host name per bucket.
            var config = new AmazonS3Config {ServiceURL = MotoUrl, ForcePathStyle = true};
            using (var client = new AmazonS3Client(new BasicAWSCredentials("testing", "testing"), config))
            {
                client.PutBucket(bucket);
                client.PutObject(new PutObjectRequest {BucketName = bucket, Key = "disks/d.vhdx", InputStream = new MemoryStream(new byte[123456])});
            }

            using (var zenroRio = new ZenroRioProcess())
            {
                var local = Path.Combine(zenroRio.Folder, "local", "d.vhdx");
                var spec = new DiskShadowSpec
                {
                    Kind = "S3", BucketName = bucket, RemotePath = "disks/d.vhdx", LocalPath = local, Region = "us-east-1",
                    AwsServiceUrl = MotoUrl, AwsAccessKey = "testing", AwsSecretKey = "testing"
                };

                Assert.Equal("Remote path read was: disks/d.vhdx.", zenroRio.Ask(ZenroRioProcess.Spec(spec)));
                Assert.Equal("123456", zenroRio.Ask("size:" + local));
                Assert.Equal(0, zenroRio.Quit());
            }
        }

        [Fact]
        public void AzureBlobSpecAgainstAzuriteIsShadowedWithTheBlobSize()
        {
            // A fresh container per run; container names must be lower case, which Guid "N" format
            // gives.
            var container = CloudStorageAccount.Parse(AzuriteAccount).CreateCloudBlobClient()
                .GetContainerReference("zenrorio-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            container.CreateAsync().Wait();
            container.GetBlockBlobReference("disks/d.vhdx").UploadFromByteArrayAsync(new byte[54321], 0, 54321).Wait();

            using (var zenroRio = new ZenroRioProcess())
            {
                var local = Path.Combine(zenroRio.Folder, "local", "d.vhdx");
                var spec = new DiskShadowSpec
                {
                    Kind = "AzureBlob", AzureCredential = AzuriteAccount, AzureBlobContainerName = container.Name,
                    RemotePath = "disks/d.vhdx", LocalPath = local
                };

                Assert.Equal("Remote path read was: disks/d.vhdx.", zenroRio.Ask(ZenroRioProcess.Spec(spec)));
                Assert.Equal("54321", zenroRio.Ask("size:" + local));
                Assert.Equal(0, zenroRio.Quit());
            }
        }

        [Fact]
        public void ShadowCacheInfoAndRateLimitAnswerOverThePipe()
        {
            using (var zenroRio = new ZenroRioProcess())
            {
                var (remote, local, _) = Disk(zenroRio.Folder, 1000);
                zenroRio.Ask(ZenroRioProcess.Spec(new DiskShadowSpec {Kind = "cifs", RemotePath = remote, LocalPath = local, MemoryCacheSizeMiB = 4}));
                // The pipe name is "ZenroRio_" followed by the helper's process id.
                var client = new Sentinel.Proto.Sentinel.SentinelClient(new NamedPipeChannel(".", "ZenroRio_" + zenroRio.Id));

                // The deadline turns a missing pipe server into a failure instead of a hang;
                // Single asserts exactly one shadow.
                var info = client.GetShadowCacheInfo(new ShadowCacheInfoMessage(), deadline: DateTime.UtcNow.AddSeconds(30)).ShadowCacheInfo.Single();
                Assert.Equal(local, info.LocalPath);
                Assert.Equal(4UL, info.CacheSizeMib);
                Assert.Equal(512UL, client.SetRateLimit(new RateLimitMessage {RateLimitKbps = 512}, deadline: DateTime.UtcNow.AddSeconds(30)).RateLimitKbps);
                Assert.Equal(0, zenroRio.Quit());
            }
        }

        [Fact]
        public void CacheBlocksJobRunsToTheEndOverThePipe()
        {
            using (var zenroRio = new ZenroRioProcess())
            {
                var (remote, local, _) = Disk(zenroRio.Folder, 300000);
                zenroRio.Ask(ZenroRioProcess.Spec(new DiskShadowSpec {Kind = "cifs", RemotePath = remote, LocalPath = local}));
                var client = new Sentinel.Proto.Sentinel.SentinelClient(new NamedPipeChannel(".", "ZenroRio_" + zenroRio.Id));

                // CacheAll with the largest limit the field can hold.
                var jobId = client.CacheBlocks(new CacheBlocksRequest {LocalPath = local, CacheAll = true, BandwidthLimitKbps = ulong.MaxValue}).JobId;
                PreCacheJobInfoReply job = null;
                // Polls up to 100 times, 100 ms apart (about 10 s), while there is no reply yet,
                // an error or a running job; the progress assertion decides the outcome.
                for (var i = 0; i < 100 && (job == null || job.Error || job.Running); i++, System.Threading.Thread.Sleep(100))
                {
                    job = client.GetPreCacheJobInfo(new PreCacheJobInfoMessage {JobId = jobId});
                }

                Assert.Equal(100f, job.ProgressPercent);
                Assert.Equal(remote, client.GetPreCacheJobs(new PreCacheJobMessage()).JobList.Single().RemotePath);
                // An unknown local path comes back as an error reply, not as an exception.
                Assert.True(client.CacheBlocks(new CacheBlocksRequest {LocalPath = "/nowhere"}).Error);
                Assert.Equal(0, zenroRio.Quit());
            }
        }

        [Fact]
        public void MalformedSpecLineIsReportedAndReadingGoesOn()
        {
            using (var zenroRio = new ZenroRioProcess())
            {
                // Truncated JSON is answered with an error line and the helper keeps reading, so
                // quit still exits 0.
                Assert.StartsWith("error:", zenroRio.Ask("{\"Kind\":"));
                Assert.Equal(0, zenroRio.Quit());
            }
        }

        [Fact]
        public void SpecWithoutRemotePathEndsTheHelper()
        {
            using (var zenroRio = new ZenroRioProcess())
            {
                // The spec line is sent instead of quit; without a remote path the helper exits on
                // its own, with code 160.
                Assert.Equal(160, zenroRio.Quit(ZenroRioProcess.Spec(new DiskShadowSpec {Kind = "cifs", LocalPath = "x"})));
            }
        }
    
        [Fact]
        public void ChangedLastModifiedTicksClearTheShadowsCachedBlocks()
        {
            var (remote, local, data) = Disk(Programs.TempFolder(), 1000);
            var changed = Enumerable.Repeat((byte) 7, 1000).ToArray();
            var cacheManager = new FileCacheManager();
            // All three shadows share one cache manager and local path, so cached blocks outlive
            // each instance.
            CifsDiskShadow Shadow(long ticks) => (CifsDiskShadow) DiskShadowFactory.CreateDiskShadow(cacheManager,
                new DiskShadowSpec {Kind = "cifs", RemotePath = remote, LocalPath = local, LastModifiedTicks = ticks});

            using (var first = Shadow(1))
            {
                Assert.False(cacheManager.CheckShadowCache(first));
                Assert.Equal(data, first.Read(0, 1000).Data);
            }

            File.WriteAllBytes(remote, changed);
            using (var same = Shadow(1))
            {
                // Same ticks: the cache is kept and still serves the old bytes although the remote
                // now holds sevens.
                Assert.True(cacheManager.CheckShadowCache(same));
                Assert.Equal(data, same.Read(0, 1000).Data);
                var tail = same.Read(990, 100);
                // A read past the end is cut short: 990 + 100 asks beyond 1000, so only 10 bytes
                // come back.
                Assert.Equal(10, tail.ReadCount);
                Assert.True(same.Read(1000, 10).Eof);
            }

            using (var newer = Shadow(2))
            {
                // Newer ticks invalidate the cache, so the changed remote is read.
                Assert.False(cacheManager.CheckShadowCache(newer));
                Assert.Equal(changed, newer.Read(0, 1000).Data);
            }
        }

        [Fact]
        public void FaOneBundleIsReadThroughTheBlockDictionaryOfItsExe()
        {
            var folder = Programs.TempFolder();
            var data = new byte[3 * 65536];
            // Each run of 1000 bytes holds one value (0 to 196, no wrap), so a block placed at the
            // wrong offset shows.
            for (var i = 0; i < data.Length; i++) data[i] = (byte) (i / 1000);
            using (var bundle = new BinaryWriter(File.Create(Path.Combine(folder, "app.fa1"))))
            using (var exe = new BinaryWriter(File.Create(Path.Combine(folder, "app.exe"))))
            {
                // Padding, so the block dictionary starts at offset 10240.
                exe.Write(new byte[10240]);
                for (var block = 0; block < 3; block++)
                {
                    var packed = new byte[K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(65536)];
                    var size = K4os.Compression.LZ4.LZ4Codec.Encode(data, block * 65536, 65536, packed, 0, packed.Length);
                    foreach (var header in new[] {bundle, exe})
                    {
                        // Each entry is an 8-byte offset, a 4-byte packed size and a 4-byte
                        // unpacked size. Both entries record where the packed data starts: for the
                        // first block the bundle entry takes 0 + 16 and the exe entry reads 16
                        // after that entry is written.
                        header.Write(bundle.BaseStream.Position + (header == bundle ? 16 : 0));
                        header.Write((uint) size);
                        header.Write(65536u);
                    }

                    bundle.Write(packed, 0, size);
                }

                // The exe ends with the dictionary's offset and a four-byte marker.
                exe.Write(10240L);
                exe.Write(0x31414621u);
            }

            var shadow = DiskShadowFactory.CreateDiskShadow(new FileCacheManager(), new DiskShadowSpec
                {Kind = "cifs", RemotePath = Path.Combine(folder, "app.fa1"), LocalPath = Path.Combine(folder, "local", "app.fa1")});

            Assert.True(shadow.FaOneMode);
            // The size is the unpacked total, 3 × 65536 = 196608, not the bundle's file length.
            Assert.Equal(data.Length, shadow.RemoteSize);
            // Offsets 1000 to 150999 cross the block bounds at 65536 and 131072, so all three
            // blocks are read.
            Assert.Equal(data.Skip(1000).Take(150000), shadow.Read(1000, 150000).Data);
        }

        [Fact]
        public void MemoryCacheDropsTheLeastReadBlockFirst()
        {
            // The test expects room for two 512 KiB blocks, so a third forces an eviction.
            var cache = new LFUCache(1);
            var half = new Block {Data = new byte[512 * 1024]};
            cache.AddBlock("a", half);
            cache.AddBlock("b", half);
            Assert.NotNull(cache.GetBlock("a"));
            // "a" has one read and "b" none, so "b" is dropped.
            cache.AddBlock("c", half);

            Assert.Null(cache.GetBlock("b"));
            Assert.NotNull(cache.GetBlock("c"));
            // Hits come from "a" and "c"; the one miss is "b".
            Assert.Equal(2UL, cache.CacheHits);
            Assert.Equal(1UL, cache.CacheMisses);
        }
    }
}
