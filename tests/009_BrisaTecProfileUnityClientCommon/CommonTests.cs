using System;
using System.Collections.Generic;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using PackageType = BrisaTec.ProfileUnity.Client.Common.Model.PackageType;
using VirtualDiskType = BrisaTec.ProfileUnity.Client.Common.Model.VirtualDiskType;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using Microsoft.Win32;
using Ninject;
using Ninject.Modules;
using Xunit;

namespace Tests.P009
{
    /// <summary>
    /// The settings a program binds for 009 (as 023's NinjectSetup does), with empty values.
    /// </summary>
    public class TestSettings : IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        public string ProfileUnityRelativePath => "";
        public string S3ServiceUrl => null;
        public string S3ReadWriteTimeoutMs => null;
        public string S3TimeoutMs => null;
        public string AzureEndpointSuffix => null;
        public string AzureEndpointProtocol => null;
        public int AzureMaximumConcurrency => 16;
        public int AzureInitialTransferSizeMb => 1;
        public int AzureMaximumTransferSizeMb => 1;
    }

    public class TestModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IAppPathSettings>().To<TestSettings>();
            // The three settings interfaces share one singleton instance; IAppPathSettings gets a
            // new one each time.
            Bind<IS3Settings, IGoogleSettings, IAzureSettings>().To<TestSettings>().InSingletonScope();
            Bind<ILogManager>().To<LogManager>().InSingletonScope()
                .WithConstructorArgument("logLevelString", "Fatal")
                .WithConstructorArgument("logPath", Path.Combine(Path.GetTempPath(), "p009.log"));
        }
    }

    public class CommonTests : IDisposable
    {
        /// <summary>
        /// Tests write values under this key in HKCU and HKLM; writing under HKLM needs
        /// administrator rights.
        /// </summary>
        private const string Key = @"Software\Renvetor Labs\ProfileUnity";
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder and Dispose runs
        /// after each.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p009-" + Guid.NewGuid().ToString("N"));

        public CommonTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
            // Missing keys are skipped by ?. and missing values by the false argument; the key
            // itself is left in place.
            Registry.CurrentUser.OpenSubKey(Key, true)?.DeleteValue("SecondaryPaths", false);
            foreach (var name in new[] { "AmazonS3Credentials", "AzureStorageCredentials", "GoogleStorageCredentials" })
            {
                Registry.CurrentUser.OpenSubKey(Key, true)?.DeleteValue(name, false);
            }
            Registry.LocalMachine.OpenSubKey(Key, true)?.DeleteValue("MqConnectionString", false);
        }

        private static IKernel Kernel()
        {
            return new StandardKernel(new NinjectSettings { LoadExtensions = false },
                new BrisaTec.ProfileUnity.Client.Framework.IoC.NinjectSetup(),
                new BrisaTec.ProfileUnity.Client.Common.IoC.NinjectSetup(),
                new TestModule());
        }

        private string Write(string name, string text)
        {
            var file = Path.Combine(_dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Its properties mirror elements of the config file.
        /// </summary>
        public class Target
        {
            public string LogLevel { get; set; }
            public string LogPath { get; set; }
            public string S3TimeoutMs { get; set; }
        }

        [Fact]
        public void ConfigFileManager_Update_FillsSettingsButKeepsAGivenLogPath()
        {
            // The blank S3TimeoutMs checks that whitespace does not overwrite an existing value.
            var file = Write("common.config", "<ConfigFile><LogLevel>Debug</LogLevel><LogPath>/var/log/x</LogPath><S3TimeoutMs> </S3TimeoutMs></ConfigFile>");
            var target = new Target { LogLevel = "Error", LogPath = "/given", S3TimeoutMs = "5" };

            new ConfigFileManager(null).Update(target, file);

            Assert.Equal("Debug", target.LogLevel);
            Assert.Equal("/given", target.LogPath);
            Assert.Equal("5", target.S3TimeoutMs);
        }

        [Fact]
        public void ConfigFileManager_MissingFileChangesNothing_MalformedFileThrows()
        {
            var target = new Target { LogLevel = "Error" };
            // A missing file neither throws nor changes the target.
            new ConfigFileManager(null).Update(target, Path.Combine(_dir, "none.config"));
            Assert.Equal("Error", target.LogLevel);

            var bad = Write("bad.config", "<ConfigFile><LogLevel>");
            // XmlSerializer reports malformed XML as InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new ConfigFileManager(null).Update(target, bad));
        }

        [Fact]
        public void ClientSettingsManager_Get_ReadsClientSettingsXml_RegistryMqWins()
        {
            Write("ClientSettings.xml", "<ProfileDiskConfig version=\"3.0\"><MqConnectionString>file-mq</MqConnectionString>"
                + "<LicenseMode>Named</LicenseMode><MultiSession>True</MultiSession><ProfileDiskConfigGroups><ProfileDiskConfigGroup>"
                + "<VirtualDiskPath>\\\\srv\\disks</VirtualDiskPath><Assignments><Assignment name=\"u1\" sid=\"S-1-5-21-1\" kind=\"user\" /></Assignments>"
                + "</ProfileDiskConfigGroup></ProfileDiskConfigGroups></ProfileDiskConfig>");
            var manager = Kernel().Get<IClientSettingsManager>();

            var fromFile = manager.Get(false, _dir);
            Assert.Equal("file-mq", fromFile.MqConnectionString);
            Assert.Equal("Named", fromFile.LicenseMode);
            Assert.True(fromFile.MultiSession);
            Assert.Equal("S-1-5-21-1", fromFile.Groups[0].Assignments[0].Sid);

            Registry.LocalMachine.CreateSubKey(Key).SetValue("MqConnectionString", "reg-mq");
            // The HKLM value overrides the one in the file.
            Assert.Equal("reg-mq", manager.Get(false, _dir).MqConnectionString);
        }

        [Fact]
        public void ClientSettingsManager_Get_IsNullWithoutAnMqConnectionString()
        {
            Write("ClientSettings.xml", "<ProfileDiskConfig version=\"3.0\"><LicenseMode>Named</LicenseMode></ProfileDiskConfig>");
            // Without an MqConnectionString the whole result is null.
            Assert.Null(Kernel().Get<IClientSettingsManager>().Get(false, _dir));
        }

        [Fact]
        public void NodesXmlSerializer_UpgradesV1AndV2ToV3_RejectsUnknownVersion()
        {
            var serializer = Kernel().Get<INodesXmlSerializer>();

            // Version 1 has no groups; its top-level disk settings become the single group.
            var v1 = serializer.Deserialize(Write("v1.xml", "<ProfileDiskConfig version=\"1.0\"><MqConnectionString>mq1</MqConnectionString>"
                + "<VirtualDiskPath>\\\\srv\\v1</VirtualDiskPath><VirtualDiskSizeInGb>10</VirtualDiskSizeInGb></ProfileDiskConfig>"));
            Assert.Equal("mq1", v1.MqConnectionString);
            Assert.Equal("10", Assert.Single(v1.Groups).VirtualDiskSizeInGb);
            Assert.Equal("Unknown", v1.LicenseMode);
            // Version 1 gets defaults for fields it lacks; MultiSession stays a string here.
            Assert.Equal("False", v1.MultiSession);

            var v1NoDisk = serializer.Deserialize(Write("v1b.xml", "<ProfileDiskConfig version=\"1.0\"><MqConnectionString>mq</MqConnectionString></ProfileDiskConfig>"));
            // Version 1 without a disk path gives no groups at all.
            Assert.Empty(v1NoDisk.Groups);

            var v2 = serializer.Deserialize(Write("v2.xml", "<ProfileDiskConfig version=\"2.0\"><MqConnectionString>mq2</MqConnectionString>"
                + "<ProfileDiskConfigGroups><ProfileDiskConfigGroup><VirtualDiskPath>p2</VirtualDiskPath></ProfileDiskConfigGroup>"
                + "<ProfileDiskConfigGroup><VirtualDiskPath>p3</VirtualDiskPath></ProfileDiskConfigGroup></ProfileDiskConfigGroups></ProfileDiskConfig>"));
            Assert.Equal(new[] { "p2", "p3" }, v2.Groups.ConvertAll(x => x.VirtualDiskPath));
            // Upgraded files report the current version, 3.0.
            Assert.Equal("3.0", v2.Version);

            var v9 = Write("v9.xml", "<ProfileDiskConfig version=\"9.0\" />");
            Assert.Throws<ArgumentException>(() => serializer.Deserialize(v9));
        }

        [Fact]
        public void PackageXml_WritesV2AndReadsItBack()
        {
            var file = Path.Combine(_dir, "a" + PackageXmlSerializer.PackageXmlExtension());
            var package = new PackageXml
            {
                DisplayName = "App",
                PackageType = PackageType.FlexDisk,
                VirtualDiskType = VirtualDiskType.Fixed,
                MemoryCacheSizeMiB = 64,
                AltDataFileName = "alt.dat",
                Links = new List<Link> { new Link { Target = @"C:\App\a.exe", Location = "Start Menu" } },
                FileAssociations = new List<FileAssociation> { new FileAssociation { Extensions = new List<string> { ".abc" }, LinkIndex = 0 } }
            };

            PackageXmlSerializer.Serialize(package, file);
            var read = PackageXmlSerializer.Deserialize(file);

            // New files are always written as version 2.
            Assert.Contains("Version=\"2\"", File.ReadAllText(file));
            Assert.Equal("App", read.DisplayName);
            Assert.Equal(PackageType.FlexDisk, read.PackageType);
            Assert.Equal(VirtualDiskType.Fixed, read.VirtualDiskType);
            Assert.Equal(64, read.MemoryCacheSizeMiB);
            Assert.Equal("alt.dat", read.AltDataFileName);
            Assert.Equal(@"C:\App\a.exe", Assert.Single(read.Links).Target);
            Assert.Equal(".abc", Assert.Single(Assert.Single(read.FileAssociations).Extensions));
        }

        [Fact]
        public void PackageXml_UpgradesV1_RejectsUnknownVersion()
        {
            var v1File = Write("v1.package.xml", "<Package Version=\"1\"><Name>Old</Name><BasicPackageCreationMode>true</BasicPackageCreationMode>"
                + "<VhdPath>\\\\srv\\a.vhd</VhdPath><VhdFormat>1</VhdFormat></Package>");

            var read = PackageXmlSerializer.Deserialize(v1File);
            Assert.Equal("Old", read.DisplayName);
            Assert.Equal(PackageType.Vhd, read.PackageType);
            // A version 1 package with BasicPackageCreationMode true becomes a Vhd package, and
            // VhdFormat 1 becomes Expandable.
            Assert.Equal(VirtualDiskType.Expandable, read.VirtualDiskType);
            Assert.Equal(@"\\srv\a.vhd", read.FilePath);

            var v3File = Write("v3.package.xml", "<Package Version=\"3\" />");
            Assert.Throws<ArgumentException>(() => PackageXmlSerializer.Deserialize(v3File));
        }

        [Fact]
        public void SecondaryPath_MapsPrimaryRulesAndFallsBackToAReachableCopy()
        {
            var primary = Path.Combine(_dir, "primary");
            var second = Path.Combine(_dir, "second");
            Directory.CreateDirectory(second);
            File.WriteAllText(Path.Combine(second, "ClientSettings.xml"), "x");
            // Rules are split by '|'; each maps a primary, before '>', to secondaries split by
            // ','. "gone" is never created, so only "second" is reachable.
            Registry.CurrentUser.CreateSubKey(Key).SetValue("SecondaryPaths", primary + ">" + Path.Combine(_dir, "gone") + "," + second + "|/other>/elsewhere");
            var secondaryPath = Kernel().Get<ISecondaryPath>();
            // The cache is cleared so the value just written is read.
            secondaryPath.ClearCache();

            var file = Path.Combine(primary, "ClientSettings.xml");
            // Secondaries come back in rule order, joined with '/'. With two secondaries, asking
            // with 2 gives null; a path no rule maps gives an empty list.
            Assert.Equal(new[] { Path.Combine(_dir, "gone") + "/ClientSettings.xml", second + "/ClientSettings.xml" }, secondaryPath.Get(file));
            Assert.Null(secondaryPath.Get(file, 2));
            Assert.Empty(secondaryPath.Get("/unmapped/x.txt"));
            // The unreachable "gone" is skipped for the first copy that exists.
            Assert.Equal(second + "/ClientSettings.xml", secondaryPath.GetAccessibleFile(file));
        }

        [Fact]
        public void SecondaryPath_Retry_TriesEachPathOnIoErrors_RethrowsTheLast_PassesOthersThrough()
        {
            Registry.CurrentUser.CreateSubKey(Key).SetValue("SecondaryPaths", "/p>/s1,/s2");
            var secondaryPath = Kernel().Get<ISecondaryPath>();
            secondaryPath.ClearCache();
            var tried = new List<string>();

            // The primary is tried first, then each secondary in order, until an attempt ends
            // without an IOException.
            secondaryPath.Retry("/p/f", p => { tried.Add(p); if (p != "/s2/f") throw new IOException(p); });
            Assert.Equal(new[] { "/p/f", "/s1/f", "/s2/f" }, tried);

            var last = Assert.Throws<IOException>(() => secondaryPath.Retry("/p/f", p => throw new IOException(p)));
            // When all attempts fail, the IOException from the last path is rethrown.
            Assert.Equal("/s2/f", last.Message);

            tried.Clear();
            Assert.Throws<UnauthorizedAccessException>(() => secondaryPath.Retry("/p/f", p => { tried.Add(p); throw new UnauthorizedAccessException(); }));
            // Any other exception propagates after the first attempt.
            Assert.Single(tried);
        }

        [Fact]
        public void FlexAppDiaShortcutManager_FindsTheLnksWhoseTargetIsUnderAPath()
        {
            foreach (var (name, target) in new[] { ("a.lnk", @"C:\FlexApp\App\a.exe"), ("b.lnk", @"C:\Other\b.exe") })
            {
                // Shortcuts are written through the Windows Script Host COM object; the targets
                // need not exist.
                var shortcut = (IWshRuntimeLibrary.IWshShortcut)new IWshRuntimeLibrary.WshShell().CreateShortcut(Path.Combine(_dir, name));
                shortcut.TargetPath = target;
                shortcut.Save();
            }

            var found = Kernel().Get<BrisaTec.ProfileUnity.Client.Common.Module.IFlexAppDiaShortcutManager>()
                .FindLnksWithTargetLike(new List<string> { _dir }, @"C:\FlexApp");

            Assert.Equal(Path.Combine(_dir, "a.lnk"), Assert.Single(found));
        }

        [Fact]
        public void CloudCredentialFileManager_ReadsTheEncryptedRegistryValuesTheManagersWrite_CorruptValueGivesNullCredential()
        {
            var key = Registry.CurrentUser.CreateSubKey(Key);
            var s3 = new S3CredentialFileManager(null, null, null).ToJsonEncrypted(new S3CredentialFile { AccessKey = "access-key-1", SecretKey = "SK" });
            // The stored value must not show the key in plain text.
            Assert.DoesNotContain("access-key-1", s3);
            key.SetValue("AmazonS3Credentials", s3);
            key.SetValue("AzureStorageCredentials", new AzureCredentialFileManager(null, null, null).ToJsonEncrypted(new AzureCredentialFile { AccountName = "acct", AccountKey = "key" }));
            key.SetValue("GoogleStorageCredentials", new GoogleCredentialFileManager(null, null).ToJsonEncrypted(new GoogleCredentialFile { CredentialsJson = "{\"type\":\"service_account\"}" }));

            var credentials = Kernel().Get<ICloudCredentialFileManager>().Get(true);
            Assert.Equal("access-key-1", credentials.S3Credential.AccessKey);
            Assert.Equal("SK", credentials.S3Credential.SecretKey);
            Assert.Equal("acct", credentials.AzureCredential.AccountName);
            Assert.Equal("{\"type\":\"service_account\"}", credentials.GoogleCredential.CredentialsJson);

            key.SetValue("AmazonS3Credentials", "not encrypted json");
            // A value that cannot be decrypted gives the null credential instead of an exception.
            Assert.IsType<NullS3Credential>(Kernel().Get<IS3CredentialFileManager>().GetCredential());
        }
    }
}
