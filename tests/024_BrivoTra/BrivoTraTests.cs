using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Tests.P024
{
    /// <summary>
    /// BrivoTra.exe run as an install lays it out: the shipped config points FlexDisk mode at the
    /// server stand-in on 127.0.0.1:18443 (user flexdisk, password flexdisk).
    /// </summary>
    public class BrivoTraTests
    {
        private const string ExeName = "BrivoTra.exe";
        private readonly string folder = Programs.TempFolder();
        private string Events => Path.Combine(folder, "events.log");

        private static string VhdStandIn => Programs.Path("stubs/vhd", "vhd.exe");
        private bool Attached(string disk) => File.Exists(Path.Combine(folder, disk + ".mounted"));

        /// <summary>
        /// The whole build output is copied so the exe runs beside its own .config. If the shipped
        /// config lacks the exact text &lt;value&gt;FlexDisk&lt;/value&gt;, the mode silently stays
        /// as shipped.
        /// </summary>
        private string Install(string diskMode = "FlexDisk", string vhdTool = null)
        {
            var built = Path.GetDirectoryName(Programs.Path("024_BrivoTra", ExeName));
            foreach (var file in Directory.GetFiles(built)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            var config = Path.Combine(folder, ExeName + ".config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("<value>FlexDisk</value>", $"<value>{diskMode}</value>"));
            // vhd.exe goes into the run's working folder.
            if (vhdTool != null) Programs.LayOut(folder, "vhd.exe", vhdTool);
            return Path.Combine(folder, ExeName);
        }

        private (int ExitCode, string Output) RunWithServer(string arguments, string password = "flexdisk")
        {
            // The server lives only for this one run. Any password other than "flexdisk" makes it
            // refuse the login.
            using (new FlexDiskServer.Server("http://127.0.0.1:18443/", "flexdisk", password, Events))
            {
                return Programs.Run(Install(), arguments, folder);
            }
        }

        [Fact]
        public void LogonIsSentToFlexDiskAfterItsLogin()
        {
            var run = RunWithServer("-s S-1-5-21-7-1001 -u bob");
            Assert.Equal(0, run.ExitCode);
            var sent = File.ReadAllLines(Events);
            // A run sends exactly one state-change message.
            Assert.Single(sent);
            Assert.Contains("\"Connected\":true,\"InsideGuestSourced\":true,\"UserSid\":\"S-1-5-21-7-1001\",\"UserName\":\"bob\",\"MachineName\":\"", sent[0]);
            // The machine name must be filled in, not left empty.
            Assert.DoesNotContain("\"MachineName\":\"\"", sent[0]);
        }

        [Fact]
        public void LogoffIsSentAsNotConnected()
        {
            // The long forms --sid and --user work as -s and -u. -l makes it a logoff.
            Assert.Equal(0, RunWithServer("--sid S-1-5-21-7-1001 --user bob -l").ExitCode);
            Assert.Contains("\"Connected\":false,", File.ReadAllText(Events));
        }

        [Fact]
        public void AMachineLevelEventNamesTheMachineAndLocalSystem()
        {
            // -m replaces the user with S-1-5-18 and drops the user name, even though -s and -u
            // are given.
            Assert.Equal(0, RunWithServer("-m -s S-1-5-21-7-1001 -u bob").ExitCode);
            var sent = File.ReadAllText(Events);
            Assert.Contains("\"UserSid\":\"S-1-5-18\"", sent);
            Assert.Contains("\"MachineLevel\":true", sent);
            Assert.DoesNotContain("\"bob\"", sent);
        }

        [Fact]
        public void NoHostTakingTheLoginFailsTheRun()
        {
            var refused = RunWithServer("-s S-1-5-21-7-1001 -u bob", password: "other");
            Assert.Equal(1, refused.ExitCode);
            Assert.Contains("Login to FlexDisk host: 127.0.0.1 failed.", refused.Output);
            // After a refused login nothing is sent, so the events file is never created.
            Assert.False(File.Exists(Events));

            // No server is started here, so nothing listens on 18443 and the send fails.
            var unreachable = Programs.Run(Install(), "-s S-1-5-21-7-1001 -u bob", folder);
            Assert.Equal(1, unreachable.ExitCode);
            Assert.Contains("Failed to send user state change message to FlexDisk.", unreachable.Output);
        }

        [Fact]
        public void AnUnknownOptionSendsNothing()
        {
            // An unknown option still exits 0.
            var run = RunWithServer("-s S-1-5-21-7-1001 --bogus");
            Assert.Equal(0, run.ExitCode);
            Assert.False(File.Exists(Events));
        }

        [Fact]
        public void VhdModeCreatesAttachesAndRecordsTheUsersDisk()
        {
            var exe = Install("Vhd", VhdStandIn);
            // %username% expands to the -u name. -q 9 becomes "/s 9G" and -f Fixed becomes the
            // trailing " /f".
            var run = Programs.Run(exe, "-s S-1-5-21-7-2002 -u alice -v disks/%username%.vhdx -q 9 -f Fixed -c false", folder);
            Assert.Equal(0, run.ExitCode);
            var created = File.ReadAllText(Path.Combine(folder, "disks", "alice.vhdx")); // the stand-in's disk: its command line
            Assert.StartsWith("/c /p disks/alice.vhdx /s 9G /d Profile-alice /sid S-1-5-21-7-2002 /log ", created);
            Assert.EndsWith(" /f", created);
            Assert.True(Attached("disks/alice.vhdx"));
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Renvetor Labs\ProfileDisk\S-1-5-21-7-2002"))
                Assert.Equal("disks/alice.vhdx", key.GetValue("ProfileVhdPath"));
        }

        [Fact]
        public void InMultiSessionTheLastChildIsDetachedMergedAndReplacedByANewAttachedOne()
        {
            var exe = Install("Vhd", VhdStandIn);
            // With --multisession each logon makes a child disk named fay-*.vhdx.
            const string arguments = "-s S-1-5-21-7-2006 -u fay -v disks/%username%.vhdx --multisession";
            Assert.Equal(0, Programs.Run(exe, arguments, folder).ExitCode);
            var first = Directory.GetFiles(Path.Combine(folder, "disks"), "fay-*.vhdx").Single();
            Assert.True(Attached("disks/" + Path.GetFileName(first)));

            var run = Programs.Run(exe, arguments, folder);
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Detach result (1 is success): True.", run.Output);
            Assert.Contains("Merge finished successfully.", run.Output);
            // Single shows the old child is gone after the merge, not kept beside the new one.
            var second = Directory.GetFiles(Path.Combine(folder, "disks"), "fay-*.vhdx").Single();
            Assert.NotEqual(first, second);
            Assert.True(Attached("disks/" + Path.GetFileName(second)));
        }

        [Fact]
        public void AFailingVhdToolFailsTheRun()
        {
            var failing = Path.Combine(folder, "failing.sh");
            // A tool that exits 5 must make the create fail and the run exit 1.
            File.WriteAllText(failing, "#!/bin/sh\nexit 5\n");
            var exe = Install("Vhd", failing);
            var run = Programs.Run(exe, "-s S-1-5-21-7-2003 -u carol -v disks/carol.vhdx", folder);
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Unable to create VHD file at path: disks/carol.vhdx", run.Output);
        }

        [Fact]
        public void OfSeveralVhdPathsTheOneHoldingTheUsersDiskIsUsed()
        {
            var exe = Install("Vhd", VhdStandIn);
            Directory.CreateDirectory(Path.Combine(folder, "b"));
            File.WriteAllText(Path.Combine(folder, "b", "dave.vhd"), "");
            // The paths are comma-separated. Only b holds the disk, so the run uses it and creates
            // nothing under a.
            var run = Programs.Run(exe, "-s S-1-5-21-7-2004 -u dave -v a/%username%.vhd,b/%username%.vhd", folder);
            Assert.Equal(0, run.ExitCode);
            Assert.True(Attached("b/dave.vhd"));
            Assert.False(File.Exists(Path.Combine(folder, "a", "dave.vhd")));
        }

        [Fact]
        public void AnExistingDiskIsAttachedAndOneSmallerThanTheSizeIsExpanded()
        {
            // A fixed 1 GiB VHD (sparse): one partition in its MBR, the footer at its end.
            Directory.CreateDirectory(Path.Combine(folder, "disks"));
            using (var disk = new FileStream(Path.Combine(folder, "disks", "erin.vhd"), FileMode.Create))
            {
                var mbr = new byte[512];
                mbr[450] = 7;
                // The partition starts at sector 2048, which is 1 MiB.
                System.BitConverter.GetBytes(2048).CopyTo(mbr, 454);
                // 2^21 sectors of 512 bytes is 1 GiB. Less the 2048 before the start, the
                // partition fills the disk.
                System.BitConverter.GetBytes((1 << 21) - 2048).CopyTo(mbr, 458);
                mbr[510] = 0x55;
                mbr[511] = 0xAA;
                disk.Write(mbr, 0, 512);
                var footer = new byte[512];
                System.Text.Encoding.ASCII.GetBytes("conectix").CopyTo(footer, 0);
                footer[52] = 0x40;
                footer[63] = 2;
                // Writing at 1 GiB leaves a hole before the footer, so the file stays sparse but
                // is 1 GiB plus 512 bytes long.
                disk.Position = 1 << 30;
                disk.Write(footer, 0, 512);
            }
            var exe = Install("Vhd", VhdStandIn);

            // -q 1 equals the current capacity, so nothing is grown.
            Assert.Equal(0, Programs.Run(exe, "-s S-1-5-21-7-2005 -u erin -v disks/%username%.vhd -q 1", folder).ExitCode);
            Assert.True(Attached("disks/erin.vhd"));

            var grow = Programs.Run(exe, "-s S-1-5-21-7-2005 -u erin -v disks/%username%.vhd -q 2", folder);
            Assert.Contains("Attempting to increase VHD size to: 2 GB. Current capacity: 1 GB.", grow.Output);
            // Growing runs diskpart.exe. It is absent here, so the start fails and the run exits
            // 1.
            Assert.Contains("ApplicationName='diskpart.exe'", grow.Output); // no diskpart here
            Assert.Equal(1, grow.ExitCode);
        }
    }
}
