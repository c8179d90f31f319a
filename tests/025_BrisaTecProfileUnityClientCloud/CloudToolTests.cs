using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Amazon.S3;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using Google.Api.Gax;
using Google.Cloud.Storage.V1;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Xunit;

namespace Tests.P025
{
    /// <summary>
    /// One bucket on each store the tool reads (moto, Azurite and the Google stand-in on loopback, as .ci/run starts
    /// them), holding cfg/a.ini, cfg/b.txt, cfg/sub/c.ini and kept/a.ini.
    /// </summary>
    public class Stores
    {
        public const string AzuriteKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        /// <summary>
        /// 16 lowercase hex-led characters give a name every store accepts, new for each fixture so
        /// runs never collide.
        /// </summary>
        public readonly string Bucket = "p025" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public Stores()
        {
            // Must be set before the Google client below is built with EmulatorOnly.
            Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", "127.0.0.1:4443");
            // Path style keeps the bucket in the URL path, since a loopback address has no bucket
            // host names.
            new AmazonS3Client("testing", "testing", new AmazonS3Config { ServiceURL = "http://127.0.0.1:5000", ForcePathStyle = true }).PutBucket(Bucket);
            new CloudBlobClient(new Uri("http://127.0.0.1:10000/devstoreaccount1"), new StorageCredentials("devstoreaccount1", AzuriteKey)).GetContainerReference(Bucket).Create();
            new StorageClientBuilder { EmulatorDetection = EmulatorDetection.EmulatorOnly }.Build().CreateBucket("tests", Bucket);
            var fileSystem = CloudFileSystemProvider.BuildPunc(new CloudCredentials
            {
                S3Credential = new S3Credential { AccessKey = "testing", SecretKey = "testing" },
                S3Configuration = new S3Configuration { ServiceUrl = "http://127.0.0.1:5000" },
                AzureCredential = new AzureCredential { AccountName = "devstoreaccount1", AccountKey = AzuriteKey },
                AzureConfiguration = new AzureConfiguration { EndpointProtocol = "http", EndpointSuffix = "127.0.0.1:10000" },
                GoogleCredential = new GoogleCredential(),
                GoogleConfiguration = new GoogleConfiguration()
            }, null);
            // Every store gets the same tree, so each Theory case asserts the same content.
            foreach (var store in new[] { "S3", "AZ", "GS" })
            {
                var root = store + "://" + Bucket;
                fileSystem.Directory.CreateDirectory(root + "/cfg/sub");
                fileSystem.Directory.CreateDirectory(root + "/kept");
                fileSystem.File.WriteAllText(root + "/cfg/a.ini", "alpha");
                fileSystem.File.WriteAllText(root + "/cfg/b.txt", "beta");
                fileSystem.File.WriteAllText(root + "/cfg/sub/c.ini", "gamma");
                fileSystem.File.WriteAllText(root + "/kept/a.ini", "kept");
            }
        }
    }

    /// <summary>
    /// The tool run in a folder of its own (a path starting with '/' would read as a switch, so the destinations are
    /// relative to it) with its own HOME, whose Mono registry (HKCU\Software\Renvetor Labs\ProfileUnity) holds the S3 and
    /// Azure credentials as the credential file managers read them (encrypted JSON) and, where given, SecondaryPaths.
    /// </summary>
    public class CloudToolTests : IClassFixture<Stores>
    {
        private readonly Stores _stores;
        private readonly string folder = Programs.TempFolder();

        public CloudToolTests(Stores stores)
        {
            _stores = stores;
        }

        private (int ExitCode, string Output) Run(string arguments, string secondaryPaths = null)
        {
            // Rewritten on every run, so a SecondaryPaths value from one call never carries into
            // the next.
            var s3 = new S3CredentialFileManager(null, null, null).ToJsonEncrypted(new S3CredentialFile
                { AccessKey = "testing", SecretKey = "testing", ServiceUrl = "http://127.0.0.1:5000" });
            var azure = new AzureCredentialFileManager(null, null, null).ToJsonEncrypted(new AzureCredentialFile
                { AccountName = "devstoreaccount1", AccountKey = Stores.AzuriteKey, EndpointSuffix = "127.0.0.1:10000", EndpointProtocol = "http" });
            var key = Directory.CreateDirectory(Path.Combine(folder, "home", ".mono", "registry", "CurrentUser", "software", "renvetor labs", "profileunity"));
            File.WriteAllText(Path.Combine(key.FullName, "values.xml"), "<values>" + Value("AmazonS3Credentials", s3) + Value("AzureStorageCredentials", azure)
                + (secondaryPaths == null ? "" : Value("SecondaryPaths", secondaryPaths)) + "</values>");
            return Programs.Run(Programs.Path("025_BrisaTecProfileUnityClientCloud", "BrisaTec.ProfileUnity.Client.Cloud.exe"),
                arguments, folder, new Dictionary<string, string>
                {
                    ["HOME"] = Path.Combine(folder, "home"),
                    ["TEMP"] = folder,
                    ["STORAGE_EMULATOR_HOST"] = "127.0.0.1:4443"
                });
        }

        /// <summary>
        /// The encrypted JSON may hold characters XML reserves, so the value is escaped.
        /// </summary>
        private static string Value(string name, string data) => $"<value name=\"{name}\" type=\"string\">{SecurityElement.Escape(data)}</value>";

        private string Local(string name) => Path.Combine(folder, name);

        [Theory]
        [InlineData("S3")]
        [InlineData("AZ")]
        [InlineData("GS")]
        public void FileCopyToLocalDownloadsTheFile(string store)
        {
            var (exitCode, output) = Run($"/Cmd FileCopyToLocal /Source {store}://{_stores.Bucket}/cfg/a.ini /Destination a.ini");

            // The output is the failure message, so a failing run shows the tool's own report.
            Assert.True(exitCode == 0, output);
            Assert.Equal("alpha", File.ReadAllText(Local("a.ini")));
        }

        [Theory]
        [InlineData("S3")]
        [InlineData("AZ")]
        [InlineData("GS")]
        public void DirCopyToLocalDownloadsTheMatchingFilesOfTheTree(string store)
        {
            // *.ini with AllDirectories keeps sub/c.ini under its subfolder and leaves out b.txt.
            var (exitCode, output) = Run($"/Cmd DirCopyToLocal /Source {store}://{_stores.Bucket}/cfg /Destination out /SearchPattern *.ini /SearchOption AllDirectories");

            Assert.True(exitCode == 0, output);
            Assert.Equal("alpha", File.ReadAllText(Local("out/a.ini")));
            Assert.Equal("gamma", File.ReadAllText(Local("out/sub/c.ini")));
            Assert.False(File.Exists(Local("out/b.txt")));
        }
    

        [Fact]
        public void OverwriteOffKeepsAnExistingFileAndFails()
        {
            File.WriteAllText(Local("a.ini"), "old");

            // With /Overwrite False the existing file must stay as it is, and the run fails with
            // an IOException.
            var (exitCode, output) = Run($"/Cmd FileCopyToLocal /Source S3://{_stores.Bucket}/cfg/a.ini /Destination a.ini /Overwrite False");

            Assert.Equal(1, exitCode);
            Assert.Contains("Error      : IOException", output);
            Assert.Equal("old", File.ReadAllText(Local("a.ini")));
        }

        [Fact]
        public void AMissingSourceIsTakenFromTheSecondaryPathElseReported()
        {
            var arguments = $"/Cmd FileCopyToLocal /Source S3://{_stores.Bucket}/gone/a.ini /Destination a.ini";

            var (exitCode, output) = Run(arguments);
            Assert.Equal(1, exitCode);
            Assert.Contains("Error      : AmazonS3Exception", output);
            Assert.False(File.Exists(Local("a.ini")));

            // SecondaryPaths maps "from>to": the gone prefix becomes kept, so kept/a.ini is read
            // instead.
            Assert.Equal(0, Run(arguments, $"S3://{_stores.Bucket}/gone>S3://{_stores.Bucket}/kept").ExitCode);
            Assert.Equal("kept", File.ReadAllText(Local("a.ini")));
        }

        [Fact]
        public void ASwitchValueThatIsNoBooleanIsReportedBeforeTheLogExists()
        {
            // "maybe" does not parse as a boolean, so the run fails before any copy is made.
            var (exitCode, output) = Run($"/Cmd FileCopyToLocal /Source S3://{_stores.Bucket}/cfg/a.ini /Destination a.ini /Overwrite maybe");

            Assert.Equal(1, exitCode);
            Assert.Contains("Error      : FormatException", output);
            Assert.False(File.Exists(Local("a.ini")));
        }
    }
}
