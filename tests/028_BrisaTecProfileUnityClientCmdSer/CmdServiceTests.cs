using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.CmdService;
using BrisaTec.ProfileUnity.Client.CmdService.DataAccess;
using BrisaTec.ProfileUnity.Client.CmdService.Extras.AppAttach;
using BrisaTec.ProfileUnity.Client.CmdService.Framework;
using BrisaTec.ProfileUnity.Client.CmdService.IoC;
using BrisaTec.ProfileUnity.Client.CmdService.Properties;
using BrisaTec.ProfileUnity.Client.CmdService.Service;
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Xml;
using Microsoft.Win32;
using Ninject;
using Xunit;

namespace Tests.P028
{
    /// <summary>
    /// The service as Program builds it (its kernel), fed the session events its OnSessionChange
    /// gets from the service control manager; the jobs' commands write to a file.
    /// </summary>
    [Collection("P028 settings")]
    public class CmdServiceTests : IDisposable
    {
        private const int Session = 3;
        private readonly string _folder = Programs.TempFolder();
        private readonly string _data;
        private readonly string _output;
        private ICmdService _service;

        public CmdServiceTests()
        {
            _data = Path.Combine(_folder, "data");
            _output = Path.Combine(_folder, "out.txt");
            Directory.CreateDirectory(_data);
            Settings.Default.DataFolder = _data;
            Settings.Default.DataWatcherDelayInMs = 200;
            Settings.Default.LogLevel = "Error";
            Settings.Default.LogPath = _folder;
            Settings.Default.LogName = "cmdservice.log";
        }

        /// <summary>A trigger job of this machine's user (the one user of every session here).</summary>
        private CommandLineJob Job(EventType eventType, string text, int? interval = null) => new CommandLineJob
        {
            UserName = Environment.UserName,
            DomainName = Environment.MachineName,
            EventType = eventType,
            IntervalInSeconds = interval,
            CommandLineExe = new List<string> { "/bin/sh" },
            CommandLineArgs = new List<string> { "-c \"echo " + text + " >> '" + _output + "'\"" }
        };

        private void WriteJobs(string name, params CommandLineJob[] jobs) =>
            XmlSerialization.Save(jobs.ToList(), Path.Combine(_data, name + ".CmdService.xml"));

        private void Start()
        {
            _service = IoCStartup.Startup().Get<ICmdService>();
            _service.OnStart(new string[0]);
        }

        private void Event(SessionSwitchReason reason) => _service.OnSessionChange(new SessionChangeEventArgs(reason, Session));

        private string[] Output() => File.Exists(_output) ? File.ReadAllLines(_output) : new string[0];

        private bool WaitFor(Func<bool> condition, int ms = 15000)
        {
            for (var waited = 0; waited < ms; waited += 100)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        public void Dispose() => _service?.OnStop();

        [Fact]
        public void ALogonRunsTheUsersLogonJobInTheSession()
        {
            WriteJobs("jobs", Job(EventType.SessionLogon, "logon"), Job(EventType.SessionLock, "lock"));
            Start();

            Event(SessionSwitchReason.SessionLogon);

            Assert.True(WaitFor(() => Output().Contains("logon")));
            Assert.DoesNotContain("lock", Output());
        }

        [Fact]
        public void AnIntervalJobRunsOnItsIntervalWhileItsUserIsLoggedOn()
        {
            WriteJobs("jobs", Job(EventType.Interval, "tick", 1));
            Start();

            Event(SessionSwitchReason.SessionLogon);
            Assert.True(WaitFor(() => Output().Count(x => x == "tick") >= 2));
            Event(SessionSwitchReason.SessionLogoff);
            Thread.Sleep(1500);
            var ticks = Output().Length;
            Thread.Sleep(2500);

            Assert.Equal(ticks, Output().Length);
        }

        [Fact]
        public void AJobFileThatChangesIsReadAgain()
        {
            WriteJobs("jobs", Job(EventType.SessionLogon, "logon"));
            Start();

            WriteJobs("more", Job(EventType.SessionUnlock, "unlock"));
            Thread.Sleep(2000);
            Event(SessionSwitchReason.SessionUnlock);

            Assert.True(WaitFor(() => Output().Contains("unlock")));
        }

        [Fact]
        public void AProcessJobKeepsItsProcessNameAndAVirtualDiskJobItsPaths()
        {
            var process = Job(EventType.ProcessCreated, "started");
            process.ProcessName = "Notepad.exe";
            WriteJobs("jobs", process, new CommandLineJob { UserName = "ann", EventType = EventType.SessionLogoff, JobType = JobType.VirtualDisk,
                MountPath = "m", ParentPath = "p", ChildPath = "c", CloudPath = "S3://b/c" });
            var jobs = IoCStartup.Startup().Get<IJobManager>();
            jobs.Load();

            Assert.Equal("Notepad.exe", jobs.GetJobs(EventType.ProcessCreated, JobType.Trigger).Single().ProcessName);
            var disk = jobs.GetJobs(EventType.SessionLogoff, JobType.VirtualDisk, "ann").Single();
            Assert.Equal(new[] { "m", "p", "c", "S3://b/c" }, new[] { disk.MountPath, disk.ParentPath, disk.ChildPath, disk.CloudPath });
        }

        [Fact]
        public void SavedJobsGoBackToTheirFilesAndLoadOnce()
        {
            WriteJobs("jobs", Job(EventType.SessionLogon, "logon"));
            WriteJobs("more", Job(EventType.SessionUnlock, "unlock"));
            var data = IoCStartup.Startup().Get<IDataAccessService>();

            data.SaveCommandLineJobs(data.GetCommandLineJobs());

            Assert.Equal(2, data.GetCommandLineJobs().Count);
        }

        [Fact]
        public void ProcessJobsWhoseNamesDifferInCaseStartAndASecondInstanceIsTracked()
        {
            var process = Job(EventType.ProcessCreated, "started");
            process.ProcessName = "Notepad.exe";
            var other = Job(EventType.ProcessCreated, "again");
            other.ProcessName = "NOTEPAD.EXE";
            WriteJobs("jobs", process, other);
            var kernel = IoCStartup.Startup();
            kernel.Get<IJobManager>().Load();
            var processJobs = kernel.Get<IProcessJobService>();
            var tracker = kernel.Get<IProcessTracker>();

            processJobs.Start();
            var first = tracker.OnProcessChanged(new ProcessChange { Id = 10, SessionId = Session, Name = "Notepad.exe", Type = ProcessChangeType.Created });
            var second = tracker.OnProcessChanged(new ProcessChange { Id = 11, SessionId = Session, Name = "Notepad.exe", Type = ProcessChangeType.Created });
            processJobs.Stop();

            Assert.False(first);
            Assert.True(second);
        }

        [Fact]
        public void AMalformedJobFileIsReportedAndLeavesNoJobs()
        {
            WriteJobs("jobs", Job(EventType.SessionLogon, "logon"));
            File.WriteAllText(Path.Combine(_data, "broken.CmdService.xml"), "<ArrayOfCommandLineJob><CommandLineJob>");
            Start();

            Event(SessionSwitchReason.SessionLogon);
            Thread.Sleep(2000);

            Assert.Empty(Output());
            Assert.Contains("JobManager.Reload failed to read the job files", File.ReadAllText(Path.Combine(_folder, "cmdservice.log")));
        }

        /// <summary>Answers, as WMI would, that every process runs as this machine's user.</summary>
        private class UserOwnedProcesses : WmiManager, IWmiManager
        {
            public readonly ManualResetEventSlim Asked = new ManualResetEventSlim();

            public new bool IsProcessRunningAsSystem(int processId, out string runningAs)
            {
                runningAs = Environment.MachineName + "\\" + Environment.UserName;
                Asked.Set();
                return false;
            }
        }

        [Fact]
        public void AnAppAttachAgentUnderTheMockNameThatIsNotSystemIsNotConnectedTo()
        {
            var agent = Path.Combine(_folder, "MockRDAgentBootLoader");
            File.Copy("/bin/sleep", agent);
            var processes = new UserOwnedProcesses();
            var kernel = IoCStartup.Startup();
            Settings.Default.RunAppAttachIntegration = true;
            using (var process = Process.Start(new ProcessStartInfo(agent, "30") { UseShellExecute = false }))
            using (var pipe = new NamedPipeServerStream("AppAttachThirdPartyServer_Pipe", PipeDirection.InOut))
            {
                try
                {
                    var connection = pipe.WaitForConnectionAsync();
                    new AppAttachIntegration(kernel.Get<ILogManager>(), kernel.Get<ISettingsManager>(), null, null, processes).Start();

                    Assert.True(processes.Asked.Wait(15000));
                    Assert.False(connection.Wait(3000));
                }
                finally
                {
                    Settings.Default.RunAppAttachIntegration = false;
                    process.Kill();
                }
            }
        }
    }
}
