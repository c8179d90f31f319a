using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

namespace Tests.P035
{
    public class TokenCacheTests
    {
        private readonly string folder = Programs.TempFolder();
        private string Exe => Programs.Path("035_BrisaTecProfileUnityClientTokenC", "BrisaTec.ProfileUnity.Client.TokenCache.exe");
        private (int ExitCode, string Output) Run(string arguments) =>
            Programs.Run(Exe, arguments, folder, new Dictionary<string, string> { ["TEMP"] = folder });

        [Fact]
        public void HelpNamesTheRegPathSwitch()
        {
            var help = Run("/?");
            Assert.Equal(0, help.ExitCode);
            Assert.Contains("/RegPath specify the key to set", help.Output);
        }

        [Fact]
        public void ARegPathOutsideTheProductsUserBranchIsRefusedAndNothingIsWritten()
        {
            // Any path outside the product's branch of HKEY_CURRENT_USER is refused, and the exit
            // code is still 0.
            var run = Run(@"/RegPath ""HKEY_CURRENT_USER\Software\TokenCacheTests\Elsewhere""");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains(@"ERROR - input regPath did not start with 'HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity', will not process", run.Output);
            // The refused key is never created.
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\TokenCacheTests\Elsewhere"));
        }
    }
}
