using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.P029
{
    /// <summary>
    /// The program copied to a folder of its own, its .exe.config listing one file of each type
    /// there (the log4net one for "Machine", the others for "User"). Main returns 0 on success.
    /// </summary>
    public class ConfigureTests
    {
        /// <summary>
        /// The program reads the .exe.config beside it, so each run gets its own copy of the build
        /// output and the build's config is never edited.
        /// </summary>
        private const string ExeName = "BrisaTec.ProfileUnity.Client.Configure.exe";
        private readonly string folder = Programs.TempFolder();
        private string F(string name) => Path.Combine(folder, name);

        /// <summary>
        /// extraEntry is placed between the client and common entries, so an added file is handled
        /// in the middle of the list.
        /// </summary>
        private (int ExitCode, string Output) Run(string arguments, string extraEntry = "")
        {
            var built = Path.GetDirectoryName(Programs.Path("029_BrisaTecProfileUnityClientConfig", ExeName));
            var app = Directory.CreateDirectory(F("app")).FullName;
            // Copies every file from the build folder, because the program needs its libraries
            // beside it as well as its config.
            foreach (var file in Directory.GetFiles(built)) File.Copy(file, Path.Combine(app, Path.GetFileName(file)), true);
            var config = Path.Combine(app, ExeName + ".config");
            // Singleline lets .* span the line breaks of the shipped block; the match is greedy,
            // so the whole ConfigFiles element is replaced.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "<ConfigFiles>.*</ConfigFiles>", $@"<ConfigFiles>
                <add File=""{F("client.exe.config")}"" Type=""ClientExeConfig"" UserType=""User"" SetLogLevel=""true"" SetLogPath=""true"" />
                {extraEntry}
                <add File=""{F("common.config")}"" Type=""CommonConfig"" UserType=""User"" SetLogLevel=""true"" SetLogPath=""true"" />
                <add File=""{F("userapp.xml")}"" Type=""BrisaTecXml"" UserType=""User"" SetLogLevel=""true"" SetLogPath=""true"" LogLevel=""Info"" />
                <add File=""{F("service.exe.config")}"" Type=""Log4NetExeConfig"" UserType=""Machine"" SetLogLevel=""true"" SetLogPath=""true"" />
              </ConfigFiles>", RegexOptions.Singleline));
            // TEMP points at the test folder, so anything the program writes under %temp% stays
            // inside it.
            return Programs.Run(Path.Combine(app, ExeName), arguments, folder, new Dictionary<string, string> { ["TEMP"] = folder });
        }

        /// <summary>
        /// Every file starts at Fatal with an empty path (or its own format's equivalent), so each
        /// value a run writes can be seen.
        /// </summary>
        public ConfigureTests()
        {
            File.WriteAllText(F("client.exe.config"), "<configuration><userSettings><X.Properties.Settings><setting name=\"LogLevel\"><value>Fatal</value></setting><setting name=\"LogPath\"><value /></setting></X.Properties.Settings></userSettings></configuration>");
            File.WriteAllText(F("common.config"), "<ConfigFile><LogLevel>Fatal</LogLevel><LogPath></LogPath></ConfigFile>");
            File.WriteAllText(F("userapp.xml"), "<configuration><log level=\"error\" writeMethod=\"TraceEvent\" path=\"%temp%\\ProfileUnity\"/></configuration>");
            File.WriteAllText(F("service.exe.config"), "<configuration><log4net><appender name=\"File\" type=\"log4net.Appender.FileAppender\"><file value=\"%temp%\\ProfileUnity\\svc.log\" /></appender><root><level value=\"INFO\" /></root></log4net></configuration>");
        }

        [Fact]
        public void SetsTheLevelInEveryFileAndThePathInTheUsersFiles()
        {
            // The level is given in lower case; each writer stores it in its own casing: Debug in
            // the XML settings and DEBUG for log4net.
            Assert.Equal(0, Run(@"/LogLevelToSet debug /LogPathToSet ""D:\Logs""").ExitCode);

            Assert.Contains(@"<setting name=""LogLevel""><value>Debug</value></setting><setting name=""LogPath""><value>D:\Logs</value>", Flat("client.exe.config"));
            Assert.Contains(@"<LogLevel>Debug</LogLevel><LogPath>D:\Logs</LogPath>", Flat("common.config"));
            // Its own LogLevel (Info) wins over the command line's and reads "error" in that format.
            Assert.Contains(@"<log level=""error"" writeMethod=""TraceEvent"" path=""D:\Logs"" />", Flat("userapp.xml"));
            // With no /SetLogPathForUserType only the User files get the path, so the Machine file
            // keeps its log4net file value.
            Assert.Contains(@"<file value=""%temp%\ProfileUnity\svc.log"" /></appender><root><level value=""DEBUG"" />", Flat("service.exe.config"));
        }

        [Fact]
        public void BothSetsThePathForEveryUserType()
        {
            // Both also reaches the Machine file. Its folder is replaced and its file name svc.log
            // is kept.
            Assert.Equal(0, Run(@"/LogPathToSet ""E:\L"" /SetLogPathForUserType Both").ExitCode);
            // With no /LogLevelToSet the service's INFO still ends as FATAL, and common.config
            // keeps the Fatal it already had.
            Assert.Contains(@"<file value=""E:\L\svc.log"" /></appender><root><level value=""FATAL"" />", Flat("service.exe.config"));
            Assert.Contains(@"<LogLevel>Fatal</LogLevel><LogPath>E:\L</LogPath>", Flat("common.config"));
        }

        [Fact]
        public void AFileThatCannotBeReadMakesItReturnOneAndTheOthersAreStillSet()
        {
            // With no LogPath element this file cannot take the path. The run then returns 1 and
            // leaves the file byte for byte as it was.
            File.WriteAllText(F("common.config"), "<ConfigFile><LogLevel>Fatal</LogLevel></ConfigFile>");
            // A listed file that is not there is skipped without failing the run.
            var missing = $@"<add File=""{F("missing.config")}"" Type=""CommonConfig"" UserType=""User"" SetLogLevel=""true"" SetLogPath=""true"" />";

            Assert.Equal(1, Run(@"/LogLevelToSet Debug /LogPathToSet ""F:\L""", missing).ExitCode);
            Assert.Contains(@"<value>F:\L</value>", Flat("client.exe.config"));
            Assert.Contains(@"path=""F:\L""", Flat("userapp.xml"));
            Assert.Equal("<ConfigFile><LogLevel>Fatal</LogLevel></ConfigFile>", File.ReadAllText(F("common.config")));
            // A skipped file is not created.
            Assert.False(File.Exists(F("missing.config")));
        }

        /// <summary>The file without the line breaks and indentation the writers add.</summary>
        private string Flat(string name) => Regex.Replace(File.ReadAllText(F(name)), @">\s+<", "><");
    }
}
