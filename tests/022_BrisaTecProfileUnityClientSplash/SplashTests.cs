using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using BrisaTec.ProfileUnity.Client;
using BrisaTec.ProfileUnity.Client.IoC;
using Ninject;
using Xunit;

namespace Tests.P022
{
    /// <summary>
    /// Splash.exe started as the client's SplashExeCommand starts it (/LogLevel /LogPath), on the
    /// X display the tests run under (xvfb-run), fed the messages by the client's SplashClient
    /// (from the client's kernel, on a logon with /Splash).
    /// </summary>
    public class SplashTests : IDisposable
    {
        private readonly string folder = Programs.TempFolder();
        private readonly StringBuilder output = new StringBuilder();
        private readonly Process splash;
        private readonly ISplashClient client;

        public SplashTests()
        {
            var startInfo = new ProcessStartInfo("mono",
                "\"" + Programs.Path("022_BrisaTecProfileUnityClientSplash", "BrisaTec.ProfileUnity.Client.Splash.exe") + "\" /LogLevel Debug /LogPath log")
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = folder
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            splash = Process.Start(startInfo);
            splash.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            splash.BeginOutputReadLine();
            Assert.True(WaitFor("starting to listen"), Output);
            // Made before /Splash is on, so the client starts no splash of its own (the one here is
            // at no installed path).
            BrisaTec.ProfileUnity.Client.Properties.Settings.Default.Mode = "Logon";
            client = IoCStartup.Startup().Get<ISplashClient>();
            BrisaTec.ProfileUnity.Client.Properties.Settings.Default.Splash = true;
        }

        private string Output { get { lock (output) return output.ToString(); } }

        private bool WaitFor(string text)
        {
            for (var i = 0; i < 300 && !Output.Contains(text); i++) Thread.Sleep(100);
            return Output.Contains(text);
        }

        [Fact]
        public void TheWindowOpensWithTheDefaultLogoAndListens()
        {
            Assert.Contains("custom splash image does not exist, using default", Output);
            Assert.False(splash.HasExited);
        }

        [Fact]
        public void MessagesFromTheClientAreShownOneAfterAnother()
        {
            client.Send("Drive Mapping", 40, "user.ini");
            client.Send("Printers", 70, "user.ini");
            Assert.True(WaitFor("messageData : user.ini|||Printers|||70"), Output);
            Assert.Contains("messageData : user.ini|||Drive Mapping|||40", Output);
            Assert.DoesNotContain("Error casting", Output);
        }

        [Fact]
        public void APercentThatIsNoNumberFillsTheBarAndTheSplashListensOn()
        {
            // A message holding the delimiter puts its own text where the percent goes.
            client.Send("Registry|||abc", 5, "user.ini");
            Assert.True(WaitFor("Error casting string to int: messageData[2]abc"), Output);
            client.Send("Path", 50, "user.ini");
            Assert.True(WaitFor("messageData : user.ini|||Path|||50"), Output);
        }

        public void Dispose()
        {
            BrisaTec.ProfileUnity.Client.Properties.Settings.Default.Splash = false;
            if (!splash.HasExited) splash.Kill();
            splash.WaitForExit();
        }
    }
}
