using System.IO;
using Tests.P013;
using Xunit;

namespace Tests.P011
{
    /// <summary>
    /// The cleanup tool over a folder of disks, each "mounted" by the vhd stand-in (its mounted.txt
    /// in the mount folder and the disk's .mounted record).
    /// </summary>
    public class FlexAppCleanupTests
    {
        private static readonly string Exe = Programs.Path("011_BrisaTecProfileUnityClientFlexAp", "BrisaTec.ProfileUnity.Client.FlexAppCleanup.exe");
        private readonly FlexAppMachine machine = new FlexAppMachine();

        private void Mounted(string disk)
        {
            machine.Write(disk, "disk");
            machine.Write(disk + ".mounted", "mnt/" + Path.GetFileName(disk));
            machine.Write("mnt/" + Path.GetFileName(disk) + "/mounted.txt", disk);
        }

        [Fact]
        public void CleanupUnmountsAndDeletesEveryDiskUnderThePath()
        {
            Mounted("vhds/a.vhdx");
            Mounted("vhds/sub/b.vhd");

            Assert.Equal(0, machine.Run(Exe, "/Path vhds /Delete /LogLevel Debug", "cleanup").ExitCode);

            var vhdLog = machine.Read("vhd.log");
            Assert.Contains("/unmount /path vhds/a.vhdx /log", vhdLog);
            Assert.Contains("/unmount /path vhds/sub/b.vhd /log", vhdLog);
            Assert.False(File.Exists(machine.File("mnt/a.vhdx/mounted.txt")));
            Assert.False(File.Exists(machine.File("mnt/b.vhd/mounted.txt")));
            Assert.False(File.Exists(machine.File("vhds/a.vhdx")));
            Assert.False(File.Exists(machine.File("vhds/sub/b.vhd")));
        }

        [Fact]
        public void ADiskThatCannotBeDeletedIsLoggedAndTheRestGoOn()
        {
            Mounted("vhds/a.vhdx");
            machine.Write("vhds/b.vhdx", "not mounted");
            machine.Write("vhds/c.vhdx", "locked");
            // The immutable flag keeps the delete from succeeding, and the tool reports that as
            // UnauthorizedAccessException.
            FlexAppMachine.Shell("chattr", "+i", machine.File("vhds/c.vhdx"));
            try
            {
                Assert.Equal(0, machine.Run(Exe, "/Path vhds /Delete /LogLevel Debug", "cleanup").ExitCode);
            }
            finally
            {
                // Cleared in finally so the file can still be removed later when the run fails.
                FlexAppMachine.Shell("chattr", "-i", machine.File("vhds/c.vhdx"));
            }

            var log = machine.Read("cleanup.log");
            // An unmount that fails (b was never mounted) is logged, and b is still deleted.
            Assert.Contains("error attempting to unmount.", log);
            Assert.Contains("error attempting to delete. 'UnauthorizedAccessException'", log);
            Assert.False(File.Exists(machine.File("vhds/a.vhdx")));
            Assert.False(File.Exists(machine.File("vhds/b.vhdx")));
            Assert.True(File.Exists(machine.File("vhds/c.vhdx")));
        }
    }
}
