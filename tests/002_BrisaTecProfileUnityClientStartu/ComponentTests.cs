using System;
using System.IO;
using System.IO.Compression;
using BrisaTec.ProfileUnity.Client.Startup.Apps;
using BrisaTec.ProfileUnity.Client.Startup.IoC;
using BrisaTec.ProfileUnity.Client.Startup.Properties;
using Ninject;
using Xunit;

namespace Tests.P002
{
    /// <summary>
    /// The components Deploy reaches after the Temp folder's ACL (which Mono can't set), through the program's own kernel.
    /// </summary>
    public class ComponentTests
    {
        private readonly string folder = Programs.TempFolder();

        [Fact]
        public void TheElevationFilesFollowTheAppFlagAndItsServiceTheServiceFlag()
        {
            var source = Directory.CreateDirectory(Path.Combine(folder, "src")).FullName;
            using (var zip = ZipFile.Open(Path.Combine(source, "elevation.zip"), ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("brisatec_elevation_service.xml").Open()))
                    writer.Write("<service><log path=\"x\" /><data path=\"y\" /></service>");
                zip.CreateEntry("brisatec_elevation_service.exe");
            }
            Environment.SetEnvironmentVariable("windir", folder);
            Settings.Default.SourcePath = source;
            Settings.Default.DestinationPath = Path.Combine(folder, "dst");
            Settings.Default.LogPath = folder;
            Settings.Default.ElevationVersion = "7.0";
            Settings.Default.InstallElevation = BrisaTec.ProfileUnity.Client.Startup.InstallFlag.Start;
            Settings.Default.InstallElevation_BrisatecElevationService = BrisaTec.ProfileUnity.Client.Startup.InstallFlag.Deploy;

            // Below Install the service is neither created nor started (sc.exe is not asked).
            Assert.True(IoCStartup.Startup().Get<IElevationManager>().Deploy());

            var elevation = Path.Combine(folder, "dst", "Elevation");
            Assert.Equal("7.0", File.ReadAllText(Path.Combine(elevation, "version_7.0")));
            Assert.Contains($"<log path=\"{Path.Combine(folder, "Temp\\ProfileUnity")}\" />", File.ReadAllText(Path.Combine(elevation, "brisatec_elevation_service.xml")));
        }
    }
}
