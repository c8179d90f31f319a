using System;
using System.IO;
using System.Linq;
using Amazon.S3;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using Google;
using Google.Api.Gax;
using Google.Cloud.Storage.V1;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Xunit;

namespace Tests.Cloud
{
    /// <summary>
    /// One bucket of the same name on each store, at the servers .ci/run starts on loopback:
    /// moto (S3, port 5000), Azurite (blob, port 10000) and stubs/gcs-server (port 4443).
    /// </summary>
    public class CloudStores
    {
        /// <summary>
        /// The program's credentials and the direct client below must both use the account the
        /// emulator serves.
        /// </summary>
        public const string AzuriteKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        /// <summary>
        /// Lower-case hex keeps the name valid as a bucket on S3 and GCS, and as an Azure
        /// container. It is unique per fixture, so runs do not share buckets.
        /// </summary>
        public readonly string Bucket = "cloudtests" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public readonly string Local = Path.Combine(Path.GetTempPath(), "cloudtests-" + Guid.NewGuid().ToString("N"));
        public readonly CloudFileSystemPunc FileSystem;
        public readonly ILogManager LogManager = new LogManager("debug", Path.Combine(Path.GetTempPath(), "cloudtests.log"));

        public CloudStores()
        {
            // A preset host is kept. The variable must be set before either Google client is
            // built, because the emulator is found through it.
            Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", Environment.GetEnvironmentVariable("STORAGE_EMULATOR_HOST") ?? "127.0.0.1:4443");
            CloudCredentials credentials = new CloudCredentials
            {
                S3Credential = new S3Credential { AccessKey = "testing", SecretKey = "testing" },
                S3Configuration = new S3Configuration { ServiceUrl = "http://127.0.0.1:5000" },
                AzureCredential = new AzureCredential { AccountName = "devstoreaccount1", AccountKey = AzuriteKey },
                AzureConfiguration = new AzureConfiguration { EndpointProtocol = "http", EndpointSuffix = "127.0.0.1:10000" },
                GoogleCredential = new GoogleCredential(),
                GoogleConfiguration = new GoogleConfiguration()
            };
            FileSystem = CloudFileSystemProvider.BuildPunc(credentials, new Log(LogManager));

            // ForcePathStyle puts the bucket in the URL path, because a loopback IP cannot take a
            // bucket subdomain.
            new AmazonS3Client("testing", "testing", new AmazonS3Config { ServiceURL = "http://127.0.0.1:5000", ForcePathStyle = true }).PutBucket(Bucket);
            new CloudBlobClient(new Uri("http://127.0.0.1:10000/devstoreaccount1"), new StorageCredentials("devstoreaccount1", AzuriteKey)).GetContainerReference(Bucket).Create();
            // EmulatorOnly points the client at STORAGE_EMULATOR_HOST and needs no real
            // credentials.
            new StorageClientBuilder { EmulatorDetection = EmulatorDetection.EmulatorOnly }.Build().CreateBucket("tests", Bucket);
            Directory.CreateDirectory(Local);
        }

        public string Root(string store)
        {
            return store == "Win" ? Local : store + "://" + Bucket;
        }
    }

    /// <summary>
    /// xUnit creates one CloudStores for the whole class, so each bucket is created once and shared
    /// by all theory cases.
    /// </summary>
    public class CloudFileSystemTests : IClassFixture<CloudStores>
    {
        private readonly CloudStores _stores;
        private readonly CloudFileSystemPunc _fileSystem;

        public CloudFileSystemTests(CloudStores stores)
        {
            _stores = stores;
            _fileSystem = stores.FileSystem;
        }

        private string LocalFile(string name, string contents = null)
        {
            // The GUID prefix keeps cases and stores from overwriting each other's local files in
            // the shared folder.
            string path = Path.Combine(_stores.Local, Guid.NewGuid().ToString("N") + name);
            if (contents != null)
            {
                File.WriteAllText(path, contents);
            }
            return path;
        }

        [Theory]
        [InlineData("S3")]
        [InlineData("AZ")]
        [InlineData("GS")]
        [InlineData("Win")]
        public void CopiesListsAndDownloadsFiles(string store)
        {
            string dir = _fileSystem.Path.Combine(_stores.Root(store), "copy" + store);
            _fileSystem.Directory.CreateDirectory(dir);
            _fileSystem.File.Upload(LocalFile("a.txt", "alpha"), _fileSystem.Path.Combine(dir, "a.txt"), false);
            _fileSystem.Directory.CreateDirectory(_fileSystem.Path.Combine(dir, "sub"));
            _fileSystem.File.Copy(_fileSystem.Path.Combine(dir, "a.txt"), _fileSystem.Path.Combine(dir, "sub", "b.txt"), false);

            // With overwrite false, copying onto an existing file throws IOException on every
            // store.
            Assert.Throws<IOException>(() => _fileSystem.File.Copy(_fileSystem.Path.Combine(dir, "a.txt"), _fileSystem.Path.Combine(dir, "sub", "b.txt"), false));
            // Without SearchOption only the top level is listed, so b.txt in sub is not returned.
            Assert.Equal(new[] { "a.txt" }, _fileSystem.Directory.GetFiles(dir).Select(_fileSystem.Path.GetFileName));
            Assert.Equal(new[] { "a.txt", "b.txt" }, _fileSystem.Directory.GetFiles(dir, "*.txt", SearchOption.AllDirectories).Select(_fileSystem.Path.GetFileName).OrderBy(x => x));
            Assert.Equal(new[] { "sub" }, _fileSystem.Directory.GetDirectories(dir).Select(_fileSystem.Path.GetFileName));
            // "alpha" is 5 bytes.
            Assert.Equal(5, _fileSystem.File.GetInfo(_fileSystem.Path.Combine(dir, "sub", "b.txt")).Length);

            string local = LocalFile("b.txt");
            _fileSystem.File.Download(_fileSystem.Path.Combine(dir, "sub", "b.txt"), local, false);
            Assert.Equal("alpha", File.ReadAllText(local));
        }

        [Theory]
        [InlineData("S3", typeof(AmazonS3Exception))]
        [InlineData("AZ", typeof(StorageException))]
        [InlineData("GS", typeof(GoogleApiException))]
        [InlineData("Win", typeof(DirectoryNotFoundException))]
        public void MissingFileThrowsTheStoresErrorUnlessASecondaryPathHasIt(string store, Type error)
        {
            string root = _stores.Root(store);
            // The "gone" folder is never created, so this path cannot exist.
            string missing = _fileSystem.Path.Combine(root, "gone" + store, "c.txt");
            _fileSystem.Directory.CreateDirectory(_fileSystem.Path.Combine(root, "kept" + store));
            _fileSystem.File.WriteAllText(_fileSystem.Path.Combine(root, "kept" + store, "c.txt"), "kept");
            SecondaryPath secondaryPath = new SecondaryPath(_fileSystem, _stores.LogManager, new RegistryManager());
            string local = LocalFile("c.txt");

            // No mappings yet. ClearCache comes after each AddExtraPaths, so lookups see the new
            // set.
            secondaryPath.AddExtraPaths("");
            secondaryPath.ClearCache();
            Assert.False(_fileSystem.File.Exists(missing));
            // Retry lets the store's own exception type through when no secondary path applies.
            Assert.IsType(error, Record.Exception(() => secondaryPath.Retry(missing, path => _fileSystem.File.Download(path, local, true))));
            // A failed download leaves no local file behind.
            Assert.False(File.Exists(local));

            // "from>to" maps the gone folder to the kept one. Retry then tries the same file name
            // under kept.
            secondaryPath.AddExtraPaths(_fileSystem.Path.Combine(root, "gone" + store) + ">" + _fileSystem.Path.Combine(root, "kept" + store));
            secondaryPath.ClearCache();
            secondaryPath.Retry(missing, path => _fileSystem.File.Download(path, local, true));
            Assert.Equal("kept", File.ReadAllText(local));
        }
    }
}
