using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.P022
{
    /// <summary>
    /// Splash.exe started as the client's SplashExeCommand starts it (/LogLevel /LogPath), on the
    /// X display the tests run under (xvfb-run), fed the messages the client's SplashClient writes.
    /// </summary>
    public class SplashTests : IDisposable
    {
        private readonly string folder = Programs.TempFolder();
        private readonly StringBuilder output = new StringBuilder();
        private readonly Process splash;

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
        }

        private string Output { get { lock (output) return output.ToString(); } }

        private bool WaitFor(string text)
        {
            for (var i = 0; i < 300 && !Output.Contains(text); i++) Thread.Sleep(100);
            return Output.Contains(text);
        }

        /// <summary>As SplashClient.AsyncSend: one message a connection, on Splash-user (the user's SID on Windows).</summary>
        private static void Send(string message)
        {
            using (var pipe = new NamedPipeClientStream(".", "Splash-" + WindowsIdentity.GetCurrent().Name, PipeDirection.Out))
            {
                pipe.Connect(5000);
                var data = Encoding.UTF8.GetBytes(message);
                pipe.Write(data, 0, data.Length);
            }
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
            Send("user.ini|||Drive Mapping|||40");
            Send("user.ini|||Printers|||70");
            Assert.True(WaitFor("messageData : user.ini|||Printers|||70"), Output);
            Assert.Contains("messageData : user.ini|||Drive Mapping|||40", Output);
            Assert.DoesNotContain("Error casting", Output);
        }

        [Fact]
        public void APercentThatIsNoNumberFillsTheBarAndTheSplashListensOn()
        {
            Send("user.ini|||Registry|||abc");
            Assert.True(WaitFor("Error casting string to int: messageData[2]abc"), Output);
            Send("user.ini|||Path|||50");
            Assert.True(WaitFor("messageData : user.ini|||Path|||50"), Output);
        }

        public void Dispose()
        {
            if (!splash.HasExited) splash.Kill();
            splash.WaitForExit();
        }
    }
}
