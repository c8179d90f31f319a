using System;
using System.Diagnostics;
using Newtonsoft.Json;
using VirtFsService.Common.Model;

namespace Tests.P008
{
    /// <summary>ZenroRio.exe under Mono in a folder of its own, with stdin and stdout held open.</summary>
    internal sealed class ZenroRioProcess : IDisposable
    {
        public readonly string Folder = Programs.TempFolder();
        private readonly Process _process;

        public ZenroRioProcess()
        {
            var info = new ProcessStartInfo("mono", "\"" + Programs.Path("008_ZenroRio", "ZenroRio.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                RedirectStandardError = true, WorkingDirectory = Folder
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            _process = Process.Start(info);
            // Standard error is drained in the background so the helper cannot stall on a full
            // pipe; standard output is read only by Ask.
            _process.BeginErrorReadLine();
        }

        public int Id => _process.Id;

        /// <summary>Sends one line and returns the first line of the answer.</summary>
        public string Ask(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
            var answer = _process.StandardOutput.ReadLineAsync();
            // A helper that never answers fails the test after 60 seconds instead of hanging it.
            if (!answer.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("No answer to: " + line);
            return answer.Result;
        }

        public int Quit(string line = "quit")
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
            _process.WaitForExit(60000);
            // ExitCode throws if the helper is still running after the 60-second wait.
            return _process.ExitCode;
        }

        public static string Spec(DiskShadowSpec spec) => JsonConvert.SerializeObject(spec);

        public void Dispose()
        {
            // Ends a helper that a failed test left running.
            if (!_process.HasExited) _process.Kill();
        }
    }
}
