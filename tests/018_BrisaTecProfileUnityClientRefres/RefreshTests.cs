using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests.P018
{
    public class RefreshTests
    {
        private readonly string folder = Programs.TempFolder();
        private string Exe => Programs.Path("018_BrisaTecProfileUnityClientRefres", "BrisaTec.ProfileUnity.Client.Refresh.exe");

        [Fact]
        public void StartedWithNoArgumentsItReappliesTheRestoredWallpaperAndExitsZero()
        {
            var wallpaper = Path.Combine(folder, "restored.jpg");
            // This writes the current user's registry, where the program reads the wallpaper to
            // reapply.
            using (var desktop = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop"))
            {
                desktop.SetValue("Wallpaper", wallpaper);
                desktop.Flush(); // Mono writes its registry file later unless flushed
            }

            var run = Programs.Run(Exe, "", folder, new Dictionary<string, string> { ["TEMP"] = folder });

            Assert.Equal(0, run.ExitCode);
            Assert.Contains($"applying wallpaper '{wallpaper}'", run.Output);
            Assert.Contains("Stop RefreshUiElements.Run", run.Output);
        }

        [Fact]
        public void AStartFailureWritesTheErrorLogAndExitsOne()
        {
            // Without TEMP the log file has no folder, so the kernel is never built.
            var run = Programs.Run(Exe, "", folder, new Dictionary<string, string> { ["TEMP"] = null });
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("ArgumentNullException", File.ReadAllText(Path.Combine(folder, "prou.net.refresh.error.log")));
        }
    }
}
