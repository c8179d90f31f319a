using System;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.FlexApp.Systray;
using BrisaTec.ProfileUnity.Client.FlexApp.Systray.DataAccess;
using Newtonsoft.Json;
using Tests.P013;
using Xunit;

namespace Tests.P030
{
    /// <summary>
    /// The tray's container, built as its App starts it, serving the installed packages (the users'
    /// tokens under SystemDrive\F\W) to the repository.
    /// </summary>
    public class FlexAppObjectRepositoryTests
    {
        private readonly FlexAppMachine machine = new FlexAppMachine();
        /// <summary>
        /// New per run, so a UUID lookup only matches the packages this test installed.
        /// </summary>
        private static readonly Guid Word = Guid.NewGuid();
        private static readonly Guid Excel = Guid.NewGuid();

        /// <summary>
        /// Writes one user's token under c:/F/W/&lt;hash&gt;; the repository reads each package's
        /// fields from the JSON in it.
        /// </summary>
        private void Installed(string hash, Guid uuid, string name, bool cacheMode)
        {
            machine.Write($"c:/F/W/{hash}/S-1-5-21-1001.token", JsonConvert.SerializeObject(new
            {
                ParentDiskFileRemote = $"pkgs/{name}.vhdx",
                IcoFileLocal = $"c:/F/W/{hash}/{name}.package.ico",
                UseCacheMode = cacheMode,
                ProgressPercent = 40.0,
                PackageXml = new { Uuid = uuid, DisplayName = name }
            }));
        }

        [Fact]
        public void TheRepositoryListsTheInstalledPackagesAndFindsOneByUuid()
        {
            Installed("aa11", Word, "Word", true);
            Installed("bb22", Excel, "Excel", false);
            // In this process SystemDrive is a full path; without MONO_IOMAP "c:\" + "F" is "c:\/F".
            FlexAppMachine.Shell("ln", "-s", "c:", machine.File(@"c:\"));
            // SystemDrive is process-wide, so the old value is kept and restored in finally for
            // other tests in the process.
            var systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
            Environment.SetEnvironmentVariable("SystemDrive", machine.File("c:"));
            try
            {
                // Builds the container the repository resolves from, so it must run before the
                // repository is created.
                App.Startup();
                var repository = new FlexAppObjectRepository();

                // Sorted here so the asserts do not depend on the order in which the repository
                // lists the packages.
                var objects = repository.GetFlexAppObjects().OrderBy(x => x.Name).ToList();

                Assert.Equal(new[] { "Excel", "Word" }, objects.Select(x => x.Name));
                Assert.Equal(new[] { false, true }, objects.Select(x => x.LocalCacheEnabled));
                Assert.Equal("c:/F/W/aa11/Word.package.ico", objects[1].Icon);
                Assert.Equal(40.0, objects[1].Percentage);
                Assert.Equal("Word", repository.GetPackageByUuid(Word).Single().PackageXml.DisplayName);
                // An unknown UUID gives an empty result, not an exception.
                Assert.Empty(repository.GetPackageByUuid(Guid.NewGuid()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SystemDrive", systemDrive);
            }
        }
    }
}
