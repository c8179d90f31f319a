using Xunit;

namespace Tests.P034
{
    public class BitwiseAndTests
    {
        private static readonly string Exe = Programs.Path("034_BrisaTecProfileUnityBitwiseAnd", "BrisaTec.ProfileUnity.BitwiseAnd.exe");

        [Theory]
        [InlineData("12884901888 4294967296", 1)]
        [InlineData("12 11", 0)]
        public void ExitCodeTellsWhetherEveryBitOfBIsSetInA(string args, int expected)
        {
            Assert.Equal(expected, Programs.Run(Exe, args).ExitCode);
        }

        [Fact]
        public void TestRunsItsChecksAndHelpSwitchesPrintUsage()
        {
            var test = Programs.Run(Exe, "test");
            Assert.Equal(0, test.ExitCode);
            Assert.DoesNotContain("TEST FAILED", test.Output);
            Assert.Contains("bitwise-and 48 16", Programs.Run(Exe, "/?").Output);
            // HELP is taken in either case and with further arguments after it.
            Assert.Contains("bitwise-and 48 16", Programs.Run(Exe, "HELP 1").Output);
        }
    }
}
