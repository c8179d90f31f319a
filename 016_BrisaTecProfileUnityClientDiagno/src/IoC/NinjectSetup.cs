/*
 * Registers the diagnostic tool's services in a Ninject module. When the kernel loads it, Load
 * first removes any existing bindings for the three cloud settings interfaces and the log manager,
 * then binds them again together with the remaining services and a set of ITask implementations.
 * The log manager is a singleton built with a Debug level and a log path that is computed once,
 * when Load runs. That path is built from the domain, user name, date and time and sits under
 * %TEMP%.
 */
using Ninject.Modules;
using System;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Diagnostic.DesktopHealth;
using BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth;
using BrisaTec.ProfileUnity.Client.Diagnostic.FlexApp;
using BrisaTec.ProfileUnity.Client.Diagnostic.Misc;
using BrisaTec.ProfileUnity.Client.Diagnostic.ProUHealth;
using BrisaTec.ProfileUnity.Client.Diagnostic.Winsat;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.License.Service.Messaging;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.IoC
{
    public class NinjectSetup : NinjectModule
    {
        /// <summary>
        /// Strips everything but ASCII letters and digits from the domain and user names, then
        /// appends the date and time. For example, domain "CORP-1" and user "user.name" at 14:05:09
        /// give diagnostic_CORP1_username_&lt;yyyyMMdd&gt;_140509.log inside the folder that %TEMP%
        /// expands to.
        /// </summary>
        private string LogFileNameAndPathCalculated
        {
            get
            {
                DateTime currentDateTime = DateTime.Now;
                var filename = string.Format("diagnostic_{0}_{1}_{2}_{3}.log",
                    System.Text.RegularExpressions.Regex.Replace(Environment.UserDomainName, "[^A-Za-z0-9]+", ""),
                    System.Text.RegularExpressions.Regex.Replace(Environment.UserName, "[^A-Za-z0-9]+", ""),
                    currentDateTime.ToString("yyyyMMdd"),
                    currentDateTime.ToString("HHmmss"));
                return System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), filename);
            }
        }

        public override void Load()
        {
            // Bind adds rather than replaces, so unbinding first keeps a kernel that already holds
            // these bindings from seeing two candidates and failing to resolve a single instance.
            Unbind<IS3Settings>();
            Unbind<IGoogleSettings>();
            Unbind<IAzureSettings>();
            // One singleton SettingsManager serves all three settings interfaces, so they share a
            // single instance.
            Bind<IS3Settings, IGoogleSettings, IAzureSettings>().To<SettingsManager>().InSingletonScope();
            Unbind<ILogManager>();
            Bind<ILogManager>().To<LogManager>().InSingletonScope().WithConstructorArgument("logLevelString", "Debug").WithConstructorArgument("logPath", LogFileNameAndPathCalculated);
            Bind<IConfigFileManager>().To<ConfigFileManager>();
            Bind<License.Service.ISettingsManager>().To<License.Service.SettingsManager>();
            Bind<IDiagnostic>().To<DiagnosticReport>();
            Bind<IWinsatRunner>().To<WinDirSatRunner>();

            // Ninject matches this argument by its type, a tuple of an empty string and null.
            Bind<IMessageManagerClient>().To<MessageManagerClient>().InSingletonScope().WithConstructorArgument(new Tuple<string, string>("", null));
            
            // With several ITask bindings, only a request for all of them resolves; a request for
            // a single ITask finds multiple matches.
            Bind<ITask>().To<PrintCmdOutputTask>();
            Bind<ITask>().To<RollUpProULogsTask>();
            Bind<ITask>().To<ReadEventViewerTask>();
            Bind<ITask>().To<PrintMachineDetailsTask>();
            Bind<ITask>().To<PrintACLPermissionsTask>();
            Bind<ITask>().To<CreateRandomFileTask>();
            Bind<ITask>().To<ConnectionStringTask>();
            Bind<ITask>().To<ProfileUnityUserLogsTask>();
            Bind<ITask>().To<LoggedInUsers>();
            Bind<ITask>().To<PingLogonServerTask>();
            Bind<ITask>().To<TracertLogonServerTask>();
            Bind<ITask>().To<DomainControllerTask>();
            Bind<ITask>().To<CheckRegeditKeyValuesTask>();
            Bind<ITask>().To<CheckProURegKeyValuesTask>();
            Bind<ITask>().To<LicenseFileTask>();
            Bind<ITask>().To<PrintAllDllsForProcessTask>();
            Bind<ITask>().To<ProfileUnityFilesTask>();
            Bind<ITask>().To<ProfileDiskTask>();
            Bind<ITask>().To<INITask>();
            Bind<ITask>().To<MemoryDumpTask>();
            Bind<ITask>().To<FlexAppMatchingPairs>();
        }
    }
}
