using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace Tests.P017
{
    public class LouZipTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Programs.TempFolder();
        private string Exe => Programs.Path("017_BrisaTecProfileUnityClientLouZip", "BrisaTec.ProfileUnity.Client.LouZip.exe");

        // The program stages .lbr files in the folder named by the variable "temp" (as spelled).
        private (int ExitCode, string Output) Run(string arguments)
        {
            Directory.CreateDirectory(Path.Combine(folder, "temp"));
            return Programs.Run(Exe, arguments, folder, new Dictionary<string, string> { ["temp"] = Path.Combine(folder, "temp") });
        }

        /// <summary>
        /// Each entry becomes "relative path=content", with "" for folders, so empty folders are
        /// compared too; the sort makes enumeration order irrelevant.
        /// </summary>
        private static string[] Files(string root) => Directory.GetFileSystemEntries(root, "*", SearchOption.AllDirectories)
            .Select(f => f.Substring(root.Length) + "=" + (File.Exists(f) ? File.ReadAllText(f) : "")).OrderBy(f => f).ToArray();

        [Fact]
        public void ZipsAFolderToLouAnd7zAndUnzipsEachBackToTheSameFiles()
        {
            // All files in one subfolder (kept as a level of its own) and an empty folder.
            var input = Path.Combine(folder, "in");
            Directory.CreateDirectory(Path.Combine(input, "sub"));
            Directory.CreateDirectory(Path.Combine(input, "empty"));
            File.WriteAllText(Path.Combine(input, "sub", "a.txt"), "hello");
            File.WriteAllText(Path.Combine(input, "sub", "b.txt"), "world");

            foreach (var archive in new[] { "x.lou", "x.7z" })
            {
                var output = Path.Combine(folder, "out-" + archive);
                Directory.CreateDirectory(output);
                // The archive name is relative and resolves against the folder.
                Assert.Equal(0, Run($"/zip {archive} \"{input}\"").ExitCode);
                Assert.Equal(0, Run($"/unzip {archive} \"{output}\"").ExitCode);
                Assert.Equal(Files(input), Files(output));
            }

            var listed = Run("/list x.lou");
            Assert.Equal(0, listed.ExitCode);
            // The five-byte a.txt lists as 0KB.
            Assert.Contains("a.txt 0KB", listed.Output);
        }

        [Fact]
        public void ExportsARegistryKeyToLbrListsItAndConvertsItToReg()
        {
            // A fresh GUID key keeps runs apart in the shared current-user registry.
            var key = @"Software\LouZipTests\" + Guid.NewGuid().ToString("N");
            using (var sub = Registry.CurrentUser.CreateSubKey(key + @"\Sub"))
            {
                sub.SetValue("Name", "value one");
                // The int is stored as a DWORD and lists as RegDword.
                sub.SetValue("Count", 7);
                sub.SetValue("Bin", new byte[] { 1, 2, 3 });
                sub.Flush(); // Mono writes its registry file later unless flushed
            }

            // A plain .lbr, then the same export wrapped as .lou and .7z.
            foreach (var archive in new[] { "r.lbr", "r.lbr.lou", "r.lbr.7z" })
            {
                Assert.Equal(0, Run($"/export {archive} \"HKEY_CURRENT_USER\\{key}\"").ExitCode);
                var listed = Run("/list " + archive);
                Assert.Equal(0, listed.ExitCode);
                Assert.Contains("Count\tRegDword\t7", listed.Output);

                Assert.Equal(0, Run($"/convert {archive} {archive}.reg").ExitCode);
                // The .reg file is UTF-16 (Encoding.Unicode).
                var reg = File.ReadAllText(Path.Combine(folder, archive + ".reg"), Encoding.Unicode);
                // Mono's registry gives subkey names lower-cased.
                Assert.Contains($"[HKEY_CURRENT_USER\\{key}\\sub]\r\n\"Count\"=dword:00000007\r\n\"Name\"=\"value one\"\r\n\"Bin\"=hex:01,02,03", reg);
            }
            // The .lbr files staged in temp are removed after each run.
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "temp")));

            // A key that is not there exports nothing and fails.
            Assert.Equal(1, Run("/export none.lbr \"HKEY_CURRENT_USER\\Software\\LouZipTests\\missing\"").ExitCode);
            Assert.False(File.Exists(Path.Combine(folder, "none.lbr")));
        }

        [Fact]
        public void HelpIsShownAndBadInputIsReported()
        {
            var help = Run("/h");
            Assert.Equal(0, help.ExitCode);
            Assert.Contains("/zip zips directory to .lou or .7z file", help.Output);

            var missing = Run("/unzip missing.lou .");
            Assert.Equal(1, missing.ExitCode);
            Assert.Contains("input file does not exist", missing.Output);

            // /zip with only one argument exits 1.
            Assert.Equal(1, Run("/zip only-two").ExitCode);
        }
    }
}
