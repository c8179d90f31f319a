using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using Xunit;

namespace Tests.P033
{
    /// <summary>
    /// CompactVHD.exe run from a folder standing for the machine: C:/vhds holds the profile disks and
    /// C:/work is the work dir (drive-letter paths are folders under Mono; its file matching is
    /// case-sensitive, so the disks are named *.VHDX as the program's patterns are). vhd.exe is the
    /// stand-in the build puts beside the program.
    /// </summary>
    public class CompactVhdTests
    {
        private readonly string folder = Programs.TempFolder();
        private string Exe => Programs.Path("033_BrisaTec", "BrisaTec.ProfileUnity.Client.CompactVHD.exe");
        private string Vhds => Path.Combine(folder, "C:/vhds");

        private (int ExitCode, string Output) Run(string arguments) =>
            Programs.Run(Exe, arguments + " /WorkDir C:/work", folder, new Dictionary<string, string> { ["TEMP"] = folder });

        private string Disk(string name, int megabytes)
        {
            var path = Path.Combine(Vhds, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path)) file.SetLength(megabytes * 1024L * 1024L);
            return path;
        }

        [Fact]
        public void WithoutAcceptEulaItStopsAndPointsAtTheEula()
        {
            var run = Run(@"/VHDDir C:/vhds");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("/AcceptEULA option.", run.Output);
            Assert.Contains(Path.Combine(folder, "eula.rtf"), run.Output);
            Assert.StartsWith(@"{\rtf1", File.ReadAllText(Path.Combine(folder, "eula.rtf")));
        }

        [Fact]
        public void EraseBkDeletesTheBackupsBelowTheFolderOnly()
        {
            Disk("A.VHDX.BK", 0);
            Disk("x/B.VHD.BK", 0);
            var disk = Disk("C.VHDX", 0);
            Assert.Equal(0, Run(@"/AcceptEULA /EraseBK /VHDDir C:/vhds").ExitCode);
            Assert.Equal(new[] { disk }, Directory.GetFiles(Vhds, "*", SearchOption.AllDirectories));

            // It needs a folder to work on.
            Assert.Equal(1, Run("/AcceptEULA /EraseBK").ExitCode);
        }

        [Fact]
        public void SetSmtpPassStoresThePasswordEncryptedInTheConfig()
        {
            // The program looks for its .config from the working folder up.
            var config = Path.Combine(folder, "BrisaTec.ProfileUnity.Client.CompactVHD.exe.config");
            Process.Start("cp", $"\"{Exe}.config\" \"{config}\"").WaitForExit();
            Assert.Equal(0, Run("/AcceptEULA /SetSMTPPass s3cret").ExitCode);

            var value = System.Xml.Linq.XElement.Load(config).Descendants("setting").Single(s => (string)s.Attribute("name") == "SMTPPass").Element("value").Value;
            Assert.StartsWith("ENCRYPTED:", value);
            Assert.Equal("s3cret", ProfileUnityAesUtil.DecryptStringFromStringAes(value.Substring("ENCRYPTED:".Length)));
        }

        [Fact]
        public void TheSelectedDisksGoThroughTheVhdToolAndTheSummaryCountsThem()
        {
            Disk("ALICE.VHDX", 2);
            Disk("bob/BOB.VHDX", 2);
            Disk("TINY.VHDX", 0);
            Disk("ZED.VHDX", 2);
            var run = Run(@"/AcceptEULA /VHDDir C:/vhds /StartsWith A-B,T /MinDiskMB 1 /MaxThreads 1");
            Assert.Equal(0, run.ExitCode);

            var summary = run.Output.Substring(run.Output.IndexOf("Summary:"));
            Assert.Contains("TOTAL", summary);
            Assert.DoesNotContain("ZED", summary);
            Assert.Contains("Skipping (0 MB < MinDiskMB of 1)", summary);
            // Each selected disk is copied to the work dir and mounted by vhd.exe; under Mono the run
            // of a disk ends at the mounted drive letter, which DriveInfo cannot open, and vhd.exe
            // unmounts it again.
            var vhdLogs = Directory.GetFiles(Path.Combine(folder, "C:/work"), "vhd.log", SearchOption.AllDirectories).Select(File.ReadAllText).ToList();
            Assert.Equal(2, vhdLogs.Count);
            Assert.All(vhdLogs, log => Assert.Contains("/mount Z: ", log));
            Assert.All(vhdLogs, log => Assert.Contains("/unmount ", log));
            Assert.Contains(vhdLogs, log => log.Contains("ALICE.VHDX"));
            Assert.Contains(vhdLogs, log => log.Contains("BOB.VHDX"));
        }

        [Fact]
        public void TheSummaryIsMailedThroughTheSmtpServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var mails = Path.Combine(folder, "mails");
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{Programs.Path("stubs/SmtpServer", "SmtpServer.exe")}\" {port} \"{mails}\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                Assert.Equal("listening", server.StandardOutput.ReadLine());
                Directory.CreateDirectory(Vhds);
                var password = "ENCRYPTED:" + ProfileUnityAesUtil.EncryptStringToStringAes("pw");
                var run = Run($@"/AcceptEULA /VHDDir C:/vhds /SMTPServer 127.0.0.1 /SMTPPort {port} /MailTo ops@example.com /SMTPUser ops /SMTPPass {password}");
                Assert.Equal(0, run.ExitCode);

                var mail = File.ReadAllText(Directory.GetFiles(mails).Single());
                Assert.Contains("RCPT TO:<ops@example.com>", mail);
                Assert.Contains("Subject: CompactVHD", mail);
            }
            finally
            {
                server.Kill();
            }
        }
    }
}
