using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Net;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Microsoft.Win32;
using Ninject;
using Xunit;

namespace Tests.P007
{
    public class AppPathSettings : IAppPathSettings
    {
        public string ProfileUnityRelativePath => @"Program Files\ProfileUnity";
    }

    public enum Mode { Logon, Logoff }

    public class Switches
    {
        public string Ini { get; set; }
        public int Delay { get; set; }
        public bool Silent { get; set; }
        public bool Cache { get; set; }
        public Mode Mode { get; set; }
    }

    /// <summary>A REST client of the kind that builds on JsonAwareWebClient, posting a login form.</summary>
    public class FormClient : JsonAwareWebClient
    {
        public T PostForm<T>(string url, NameValueCollection parameters) => Post<T>(url, parameters);
        public T PostJson<T>(string url, object obj) => Post<T>(url, obj);
    }

    /// <summary>The Framework as a program wires it: a kernel from its NinjectSetup, plus the log and path settings each part binds.</summary>
    public class FrameworkTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "p007-" + Guid.NewGuid().ToString("N"));
        private readonly string _key = @"HKEY_CURRENT_USER\Software\P007Tests\" + Guid.NewGuid().ToString("N");
        private readonly IKernel _kernel;

        public FrameworkTests()
        {
            _kernel = new StandardKernel(new NinjectSetup());
            _kernel.Bind<ILogManager>().To<LogManager>().InSingletonScope()
                .WithConstructorArgument("logLevelString", "debug")
                .WithConstructorArgument("logPath", Path.Combine(_folder, "client.log"));
            _kernel.Bind<IAppPathSettings>().To<AppPathSettings>();
        }

        public void Dispose()
        {
            _kernel.Get<IRegistryManager>().DeleteSubKeyTree(_key);
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void KernelWritesALogLineAndReadsTheRegistry()
        {
            var registry = _kernel.Get<IRegistryManager>();
            registry.SetValue(_key, "IniPath", @"\\server\share\config.ini", RegistryValueKind.String);
            var log = _kernel.Get<ILogManager>();
            log.WriteInfo("ini path is " + registry.GetValue(_key, "IniPath"));
            log.Flush();
            Assert.Contains(@"INFO  - ini path is \\server\share\config.ini", File.ReadAllText(log.LogFileNameAndPath));
        }

        [Fact]
        public void DebugKernelLogsCallsOfLogMethods()
        {
            var kernel = new StandardKernel(new BrisaTec.ProfileUnity.Client.Framework.Interception.DynamicProxyV2Module(), new NinjectSetup());
            var logFile = Path.Combine(_folder, "debug.log");
            kernel.Bind<ILogManager>().To<LogManager>().InSingletonScope()
                .WithConstructorArgument("logLevelString", "Debug")
                .WithConstructorArgument("logPath", logFile);
            kernel.Bind<IAppPathSettings>().To<AppPathSettings>();
            Assert.False(kernel.Get<IClientExeCommand>().Run(true, false, false));
            var text = File.ReadAllText(logFile);
            Assert.Contains("Start ClientExeCommand.Run", text);
            Assert.Matches(@"Arg machineLevel\s+: False", text);
            Assert.Contains("Stop ClientExeCommand.Run", text);
        }

        [Fact]
        public void LogLevelFiltersLinesAndABadLevelKeepsTheOldOne()
        {
            var log = new LogManager("warning", Path.Combine(_folder, "levels.log"));
            var id = Guid.NewGuid().ToString("N");
            log.WriteInfo("info " + id);
            log.WriteWarning("warning " + id);
            log.SetLogLevel("verbose");
            log.WriteInfo("info again " + id);
            var text = File.ReadAllText(log.LogFileNameAndPath);
            Assert.Contains("WARN  - warning " + id, text);
            Assert.DoesNotContain("info " + id, text);
            Assert.DoesNotContain("info again " + id, text);
            Assert.Contains("Log level could not be set to: verbose", text);
            Assert.Equal("warning", log.LogLevelAsString);
        }

        [Fact]
        public void AnErrorWithAnExceptionKeepsBracesOfAMessageWithoutArgs()
        {
            var log = new LogManager("error", Path.Combine(_folder, "braces.log"));
            var vhd = "{" + Guid.NewGuid() + "}.vhdx";
            log.WriteError(new IOException("busy"), "mount of " + vhd + " failed");
            log.Flush();
            Assert.Contains("mount of " + vhd + " failed", File.ReadAllText(log.LogFileNameAndPath));
        }

        [Fact]
        public void MapSetsNamedValuesBareFlagsAndEnums()
        {
            var switches = new Switches();
            _kernel.Get<ICommandLineArgsManager>().Map(new[] { "/ini", @"c:\a.ini", "/Silent", "/MODE", "Logoff", "/unknown", "x", "/Delay", "5", "/Cache" }, switches);
            Assert.Equal(@"c:\a.ini", switches.Ini);
            Assert.True(switches.Silent);
            Assert.Equal(Mode.Logoff, switches.Mode);
            Assert.Equal(5, switches.Delay);
            Assert.True(switches.Cache);
            Assert.Throws<FormatException>(() => _kernel.Get<ICommandLineArgsManager>().Map(new[] { "/Delay", "soon" }, new Switches()));
        }

        [Fact]
        public void RegistryManagerReadsWritesAndDeletes()
        {
            var registry = _kernel.Get<IRegistryManager>();
            registry.SetValue(_key + @"\Sub", "Bytes", new byte[] { 0x0A, 0xFF }, RegistryValueKind.Binary);
            registry.SetValue(_key + @"\Sub", "Lines", new[] { "a", "b" }, RegistryValueKind.MultiString);
            registry.SetValue(_key + @"\Sub", "Number", 7, RegistryValueKind.DWord);
            Assert.Equal("0AFF", registry.GetValue(_key + @"\Sub", "Bytes").Replace("-", "").ToUpperInvariant());
            Assert.Equal("a\r\nb", registry.GetValue(_key + @"\Sub", "Lines"));
            registry.GetValue(_key + @"\Sub", "Number", out var number, out var kind);
            Assert.Equal(7, number);
            Assert.Equal(RegistryValueKind.DWord, kind);
            Assert.Contains("sub", registry.GetSubKeys(_key), StringComparer.OrdinalIgnoreCase);

            registry.DeleteValue(_key + @"\Sub", "Number");
            registry.DeleteValue(_key + @"\Sub", "missing");
            Assert.False(registry.HasValue(_key + @"\Sub", "Number"));
            registry.DeleteSubKeyTree(_key);
            Assert.False(registry.HasKey(_key));
            Assert.Null(registry.GetValue(_key + @"\Sub", "Bytes"));
            Assert.Throws<ArgumentException>(() => registry.GetValue(@"HKCU\Software", "x"));
        }

        [Fact]
        public void ClientCommandLinesFollowTheConfiguration()
        {
            var command = (ClientExeCommand)_kernel.Get<IClientExeCommand>();
            var config = new RegistryConfiguration { HkcuEnabled = true, HkcuIniPath = "c:/configs/", HkcuSilent = true };

            command.BuildCommand(config, false, false, false, false, true, false, false, false, null, "Printers", out var exe, out var args);
            Assert.EndsWith(Path.Combine("Client.NET", "BrisaTec.ProfileUnity.Client.exe"), exe);
            Assert.Equal(@"/Mode Logoff /Ini ""c:\configs"" /Module Printers /Cache /Silent", args);

            command.BuildCommand(config, true, false, true, false, false, false, false, false, @"d:\x.ini", null, out exe, out args);
            Assert.StartsWith("/elevate ", args);
            Assert.EndsWith(Path.Combine("Client.NET", "BrisaTec.ProfileUnity.Client.exe") + @""" /Ini ""d:\x.ini"" /Silent", args);
            Assert.Contains("FlexApp", exe);

            config.HklmEnabled = false;
            command.BuildCommand(config, true, false, false, false, false, false, false, false, null, null, out exe, out args);
            Assert.Null(exe);
            Assert.False(((IClientExeCommand)command).Run(true, false, false));
        }

        [Fact]
        public void EnvironmentVariablesAreReplacedCaseInsensitively()
        {
            Environment.SetEnvironmentVariable("P007_SHARE", @"\\srv\$share");
            var translator = _kernel.Get<IEnvironmentVariableTranslator>();
            Assert.Equal(@"\\srv\$share\%P007_MISSING%", translator.Replace(@"%p007_share%\%P007_MISSING%"));
            Assert.Null(translator.Replace(null));
        }

        [Fact]
        public void RunReadsAwayOutputItDoesNotLog()
        {
            // More output than a pipe holds; unread, it would stop the command until the timeout kills it.
            var command = new Command("/bin/sh", "-c \"head -c 300000 /dev/zero\"") { TimeoutMs = 10000 };
            Assert.Equal(0, _kernel.Get<ICommandLineManager>().Run(command));
        }

        [Fact]
        public void RunAndOutputReturnsTheCommandsOutput()
        {
            // Windows' cmd /c, as a shell script on the PATH.
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "cmd"), "#!/bin/sh\nshift\necho \"ran $*\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(_folder, "cmd") + "\"").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", _folder + ":" + path);
            try
            {
                Assert.Equal("ran whoami /all", _kernel.Get<ICommandLineManager>().RunAndOutput("whoami /all")?.Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void RegistryExportKeepsASiblingKeyThatStartsLikeAnExcludedTree()
        {
            var subKey = _key.Substring(@"HKEY_CURRENT_USER\".Length);
            foreach (var name in new[] { "App", "AppData" })
                using (var key = Registry.CurrentUser.CreateSubKey(subKey + @"\" + name))
                {
                    key.SetValue("Name", name);
                    key.Flush(); // Mono writes its registry file later unless flushed
                }
            Directory.CreateDirectory(_folder);
            var file = Path.Combine(_folder, "backup.lbr");
            var files = _kernel.Get<IRegistryFileManager>();

            Assert.True(files.Export(new[] { _key }, new string[0], new string[0], new[] { _key + @"\App" }, new string[0], new string[0], file, Format.Lbr, out _));
            // Mono's registry gives subkey names lower-cased.
            var keys = files.List(file).Select(x => x.Key.ToLowerInvariant()).ToList();
            Assert.Contains(subKey.ToLowerInvariant() + @"\appdata", keys);
            Assert.DoesNotContain(subKey.ToLowerInvariant() + @"\app", keys);
        }

        [Fact]
        public void ExtractingADamaged7zArchiveThrows()
        {
            // The client's 7-Zip at "7z\x64\7z.exe" beside it (its working folder); here that name runs Debian's 7z.
            Directory.CreateDirectory(_folder);
            var sevenZip = Path.Combine(_folder, "7z.exe");
            File.WriteAllText(sevenZip, "#!/bin/sh\nexec 7z \"$@\"\n");
            Programs.LayOut(Environment.CurrentDirectory, IntPtr.Size == 8 ? @"7z\x64\7z.exe" : @"7z\x86\7z.exe", sevenZip);
            // A 7z signature with the rest of the archive cut off.
            var archive = Path.Combine(_folder, "damaged.7z");
            File.WriteAllBytes(archive, new byte[] { 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C, 0, 4, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 });

            var error = Assert.ThrowsAny<Exception>(() => _kernel.Get<ILouCompressionManager>().Extract(archive, Path.Combine(_folder, "out"), 4096, ProcessPriorityClass.Normal));
            Assert.StartsWith("7-Zip extraction failed", error.Message);
        }

        [Fact]
        public void AFormPostIsSentAsAForm()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // The server answers with the content type the request came with, as a JSON string.
                var served = Task.Run(() =>
                {
                    for (var i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        var reply = Encoding.UTF8.GetBytes("\"" + context.Request.ContentType + "\"");
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                });
                var client = new FormClient { BaseAddress = $"http://127.0.0.1:{port}/" };
                Assert.Equal("application/x-www-form-urlencoded", client.PostForm<string>("login", new NameValueCollection { ["user"] = "jo" }));
                Assert.Equal("application/json", client.PostJson<string>("items", new { Name = "jo" }));
                served.Wait();
            }
        }
    }
}
