using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.CmdService.IoC;
using BrisaTec.ProfileUnity.Client.CmdService.Properties;
using BrisaTec.ProfileUnity.Client.CmdService.Service;
using CommandLineJob = BrisaTec.ProfileUnity.Client.CmdService.Model.CommandLineJob;
using EventType = BrisaTec.ProfileUnity.Client.Common.CmdService.EventType;
using Ninject;
using Xunit;

namespace Tests.P028
{
    /// <summary>
    /// The collection keeps the tests that set the static Settings.Default from running in
    /// parallel.
    /// </summary>
    [Collection("P028 settings")]
    public class CmdExecutorTests
    {
        private readonly string _output = Path.Combine(Programs.TempFolder(), "out.txt");

        public CmdExecutorTests() => Settings.Default.LogPath = Path.GetDirectoryName(_output);

        private CommandLineJob Job(string args) => new CommandLineJob("ann", "corp", EventType.SessionLogon,
            commandLineExe: new List<string> { "/bin/sh" },
            commandLineArgs: new List<string> { "-c \"echo " + args + " >> '" + _output + "'; sleep 1\"" });

        [Fact]
        public void AJobAlreadyRunningIsNotRunTwiceAndAJobWithTheSameUidWaitsForIt()
        {
            var executor = IoCStartup.Startup().Get<ICmdExecutor>();
            var service = new ExecutionData { SessionId = 0 };

            // Rule 1: the same user, exe and args while it runs: skipped.
            executor.ExecuteAsynchronous(Job("same"), service);
            Thread.Sleep(300);
            executor.ExecuteSynchronous(Job("same"), service);
            // Rule 2: the same /uid: with other args: queued behind it, then run.
            executor.ExecuteAsynchronous(Job("first /uid:7"), service);
            Thread.Sleep(300);
            executor.ExecuteSynchronous(Job("second /uid:7"), service);

            // "same" appears once. "second" after "first" shows the same-uid job waited and then
            // ran.
            Assert.Equal(new[] { "same", "first /uid:7", "second /uid:7" }, File.ReadAllLines(_output));
        }
    }
}
