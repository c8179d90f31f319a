using System.IO;
using build_common;
using Xunit;

namespace Tests.P001
{
    public class BuildCommonTests
    {
        [Fact]
        public void ParsesColonSeparateAndFlagForms()
        {
            // These arguments cover three forms. A colon value has its quotes stripped. A value
            // can follow in the next argument. A switch followed by another switch reads as
            // "true". OrdinalIgnoreCase lets "OUT" find /out.
            var parser = new ArgumentParser(new[] { "-", "/" }, new[] { "/out:\"x y\"", "-in", "src", "-a", "-b" }, System.StringComparison.OrdinalIgnoreCase);
            Assert.Equal("x y", parser.Parse("OUT"));
            Assert.Equal("src", parser.Parse("in"));
            Assert.Equal("true", parser.Parse("a"));
            Assert.Null(parser.Parse("missing"));
        }

        [Fact]
        public void RunsACommandAndCapturesItsOutput()
        {
            var output = new Command("echo", "built") { LogOutput = true }.Run();
            Assert.Equal(0, output.ExitCode);
            Assert.Contains("built", output.Output);
        }

        [Fact]
        public void ASynchronousRunWithoutOutputLoggingEndsForAChildThatReadsInputAndWritesMuch()
        {
            // cat waits for its input to close, then head writes a million bytes, more than a pipe
            // buffer holds. The run can end only if Command closes the child's input and drains
            // its output while not logging it.
            var command = new Command("sh", "-c \"cat; head -c 1000000 /dev/zero\"", false, null, false, false);
            var run = System.Threading.Tasks.Task.Run(() => command.Run());
            // The bound turns a hang into a failed test instead of a stuck run.
            Assert.True(run.Wait(30000));
            Assert.Equal(0, run.Result.ExitCode);
        }

        [Fact]
        public void ZipsAndUnzipsAFolderAndRejectsEscapingEntries()
        {
            var work = Programs.TempFolder();
            Directory.CreateDirectory(Path.Combine(work, "in"));
            File.WriteAllText(Path.Combine(work, "in", "a.txt"), "A");
            Misc.Zip(Path.Combine(work, "in") + "/", Path.Combine(work, "out", "a.zip"));
            Misc.Unzip(Path.Combine(work, "out", "a.zip"), Path.Combine(work, "x"));
            Assert.Equal("A", File.ReadAllText(Path.Combine(work, "x", "a.txt")));

            // An entry that climbs out of the target folder must make Unzip throw rather than
            // write outside y.
            using (var zip = new System.IO.Compression.ZipArchive(File.Create(Path.Combine(work, "bad.zip")), System.IO.Compression.ZipArchiveMode.Create))
                zip.CreateEntry("../evil.txt");
            Assert.Throws<InvalidDataException>(() => Misc.Unzip(Path.Combine(work, "bad.zip"), Path.Combine(work, "y")));
        }
    }
}
