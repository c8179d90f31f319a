using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.P010
{
    public class TriggerLaunchTests
    {
        private const string ExeName = "BrisaTec.ProfileUnity.TriggerLaunch.exe";

        /// <summary>A copy of the program beside a config of its own, as an install would lay it out.</summary>
        private static string Install(string appSettings)
        {
            var folder = Programs.TempFolder();
            // The whole build folder is copied so the program runs with its own dependencies and
            // reads the config beside it.
            var built = Path.GetDirectoryName(Programs.Path("010_BrisaTecProfileUnityTriggerLaunc", ExeName));
            foreach (var file in Directory.GetFiles(built)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var config = Path.Combine(folder, ExeName + ".config");
            // appSettings goes in as the last child of the configuration element.
            File.WriteAllText(config, File.ReadAllText(config).Replace("</configuration>", appSettings + "</configuration>"));
            return Path.Combine(folder, ExeName);
        }

        [Fact]
        public void WaitsTheFirstAppSettingsValueOfItsOwnConfig()
        {
            // The second entry shows that only the first value counts, whatever its key.
            var exe = Install("<appSettings><add key=\"pause\" value=\"4000\" /><add key=\"x\" value=\"1\" /></appSettings>");
            var watch = Stopwatch.StartNew();
            Assert.Equal(0, Programs.Run(exe, "").ExitCode);
            // The 60-second ceiling only allows for start-up time.
            Assert.InRange(watch.ElapsedMilliseconds, 4000, 60000);
        }

        [Fact]
        public void WaitsTwoSecondsWhenTheValueIsEmptyAndFailsOnText()
        {
            var watch = Stopwatch.StartNew();
            Assert.Equal(0, Programs.Run(Install("<appSettings><add key=\"pause\" value=\"\" /></appSettings>"), "").ExitCode);
            // An empty value waits 2 seconds; the 3900 ms ceiling keeps this apart from the
            // 4-second case.
            Assert.InRange(watch.ElapsedMilliseconds, 2000, 3900);
            // A value that is not a number makes the program exit with a nonzero code.
            Assert.NotEqual(0, Programs.Run(Install("<appSettings><add key=\"pause\" value=\"soon\" /></appSettings>"), "").ExitCode);
        }
    }
}
