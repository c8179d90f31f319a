using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests.P027
{
    /// <summary>
    /// The program waits for a process of a name of its own (a copy of sleep) to exit before it cleans up.
    /// </summary>
    public class ShortcutCleanupTests
    {
        private readonly string folder = Programs.TempFolder();
        /// <summary>
        /// A unique name, so no other process on the machine matches the wait.
        /// </summary>
        private readonly string name = "pu027" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private Process StartWaitedProcess(string seconds)
        {
            // The wait matches this copy of sleep by its file name. The copy must be complete
            // before it is started.
            using (var cp = Process.Start("cp", $"/bin/sleep \"{Path.Combine(folder, name)}\"")) cp.WaitForExit();
            return Process.Start(Path.Combine(folder, name), seconds);
        }

        private (int ExitCode, string Output) Run(string arguments)
        {
            // Short wait settings keep the test fast. Debug level is what logs the wait-loop lines
            // asserted below.
            return Programs.Run(Programs.Path("027_BrisaTecProfileUnityClientShortc", "BrisaTec.ProfileUnity.Client.ShortcutCleanup.exe"),
                $"/WaitForProcess {name} /WaitIntervalInMs 100 /WaitAdditionalInMs 100 /LogLevel Debug " + arguments, folder,
                new Dictionary<string, string> { ["TEMP"] = folder });
        }

        [Fact]
        public void CleansUpOnlyOnceTheListedProcessHasExited()
        {
            using (var waited = StartWaitedProcess("6"))
            {
                var (exitCode, output) = Run("/WaitMaxInMs 60000");

                // The program returned only after sleep 6 ended, so it waited at least that long.
                Assert.True(waited.HasExited);
                Assert.Contains("WaitForProcessToExitThen processFound=True", output);
                var cleanup = output.IndexOf("Action: cleaning up", StringComparison.Ordinal);
                // The cleanup is logged after the wait loop is left, never before.
                Assert.True(cleanup > output.IndexOf("leaving wait loop", StringComparison.Ordinal), output);
                // Under Mono the cleanup stops where the valid-targets file manager asks for the user's SID.
                Assert.Equal(1, exitCode);
                Assert.Contains("at System.Security.Principal.WindowsIdentity.get_User", output.Substring(cleanup));
            }
        }

        [Fact]
        public void DebugSkipsTheWaitsAndTheActions()
        {
            using (var waited = StartWaitedProcess("30"))
            {
                var (exitCode, output) = Run("/Debug /WaitMaxInMs 60000");
                // The 30 s sleep is still running, so /Debug returned without waiting for it.
                waited.Kill();

                Assert.Equal(0, exitCode);
                Assert.Contains("Action: debug mode, nothing to do", output);
                Assert.DoesNotContain("WaitForProcessToExitThen", output);
            }
        }
    

        /// <summary>
        /// Main reaches the refresh folder only after the cleanup, which stops at the SID under Mono, so the
        /// program's own method is called here as Main calls it.
        /// </summary>
        [Fact]
        public void TheForceRefreshFolderIsCreatedThenDeletedWithItsContents()
        {
            var exe = Assembly.LoadFrom(Programs.Path("027_BrisaTecProfileUnityClientShortc", "BrisaTec.ProfileUnity.Client.ShortcutCleanup.exe"));
            // The method is private and static, so it is reached through reflection.
            var create = exe.GetType("BrisaTec.ProfileUnity.Client.ShortcutCleanup.Program").GetMethod("CreateForceRefreshFolder", BindingFlags.NonPublic | BindingFlags.Static);
            var variable = "P027_" + name;
            Environment.SetEnvironmentVariable(variable, folder);
            var refresh = Path.Combine(folder, "ProuForceRefresh");
            File.WriteAllText(Path.Combine(folder, "kept.txt"), "");

            // The call runs on a task so the test can watch the folder while the call still holds
            // it. The %variable% in the path must be expanded.
            var run = Task.Run(() => create.Invoke(null, new object[] { null, $"%{variable}%/ProuForceRefresh", 0, 3000 }));
            while (!Directory.Exists(refresh) && !run.IsCompleted) Thread.Sleep(20);
            Assert.True(Directory.Exists(refresh));
            // A file added while the folder exists must be deleted along with it.
            File.WriteAllText(Path.Combine(refresh, "added.txt"), "");
            run.Wait();

            Assert.False(Directory.Exists(refresh));
            // Files beside the refresh folder must survive.
            Assert.True(File.Exists(Path.Combine(folder, "kept.txt")));
        }
    }
}
