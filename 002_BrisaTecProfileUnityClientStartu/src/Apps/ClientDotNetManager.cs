/*
 * Deploys the command service package through the ServiceDeploymentManager base and then manages a
 * second Windows service, the client service, which runs under an account read from a credentials
 * file. Deploy hands the base its folder, zip, version and service constants, then runs
 * PostDeployWork itself unless the _didPostDeployWork flag shows it already ran. PostDeployWork
 * finds the credentials file through the registry or the calculated source path and waits a
 * bounded time for the client exe to exit. It then installs, reconfigures, starts or uninstalls
 * the client service according to the configured install flag and whether credentials were read.
 * PreReverseDeployWork stops and removes the client service when it is installed.
 */
using System;
using System.IO;
using System.Threading;
using Ninject;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.Base;
using BrisaTec.ProfileUnity.Client.Startup.Utility;

// ReSharper disable ExplicitCallerInfoArgument

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal class ClientDotNetManager : ServiceDeploymentManager, IClientDotNetManager
    {
        private const string Name = "ClientDotNetManager";

        internal const string SubFolderName = "Client.NET";
        internal const string DataSubFolderName = "CmdServiceData";
        internal const string ZipFileName = "client.net.zip";

        /// <summary>
        /// These constants describe the command service that the base deploys; the client service
        /// below has its own name and exe and is handled in PostDeployWork and
        /// PreReverseDeployWork.
        /// </summary>
        internal const string ServiceName = "ProuNetCmdService";
        internal const string ServiceDisplayName = "Renvetor Labs Command Service";
        internal const string ServiceDescription = "Manages ProfileUnity triggers.";
        internal const string ServiceExeFileName = "BrisaTec.ProfileUnity.Client.CmdService.exe";
        internal const string ServiceXmlFileName = "";
        internal const string ServiceLogSubFolder = "";

        /// <summary>
        /// The client service exe is taken from the same destination folder the base deploys the
        /// command service into.
        /// </summary>
        private const string ClientServiceName = "ProuNetClientService";
        private const string ClientServiceExe = "BrisaTec.ProfileUnity.Client.Service.exe";
        
        private readonly IClientExeCommand _clientExeCommand;
        private readonly IRegistryManager _registryManager;
        private readonly IServiceCredentialFileManager _serviceCredentialFileManager;

        /// <summary>
        /// Set at the end of PostDeployWork once a credentials decision is made, whether that was
        /// install, update or uninstall. It is never reset, and the early return for a low install
        /// flag leaves it false.
        /// </summary>
        private bool _didPostDeployWork;

        public ClientDotNetManager(
            IComputerInfo computerInfo,
            IFileManager fileManager,
            IWin32FileManager win32FileManager,
            IDirectoryManager directoryManager,
            IConfigurationManager configurationManager,
            ILogManager logManager,
            IServiceManager serviceManager,
            ICompressionManager compressionManager,
            IServiceCredentialFileManager serviceCredentialFileManager,
            IFileUnlocker fileUnlocker,
            IRegistryManager registryManager,
            IClientExeCommand clientExeCommand
        )
            : base(
                computerInfo,
                fileManager,
                win32FileManager,
                directoryManager,
                configurationManager,
                logManager,
                serviceManager,
                compressionManager,
                fileUnlocker
            )
        {
            _serviceCredentialFileManager = serviceCredentialFileManager;
            _registryManager = registryManager;
            _clientExeCommand = clientExeCommand;
        }


        public bool Deploy()
        {
            // Two install flags are passed: one for the package and one for the command service.
            var result = Deploy(Name, 
                ConfigurationManager.ClientDotNetVersion,
                ConfigurationManager.ClientDotNetVersionFileName,
                SubFolderName,
                ZipFileName,
                ServiceBootFlag.AutoStart,
                ServiceName,
                ServiceDisplayName,
                ServiceDescription,
                ServiceExeFileName,
                ServiceXmlFileName,
                ServiceLogSubFolder,
                ConfigurationManager.InstallClientDotNet,
                ConfigurationManager.InstallClientDotNet_ProuNetCmdService);

            LogManager.WriteDebug(@"deploy completed, _didPostDeployWork == " + _didPostDeployWork);
            LogManager.WriteDebug(@"deploy completed, result             == " + result);

            // If the base deploy did not run PostDeployWork, it runs here, so the client service
            // step is attempted anyway. Its outcome does not change the returned result.
            if (!_didPostDeployWork)
            {
                PostDeployWork();
            }

            return result;
        }

        public void ReverseDeploy()
        {
            ReverseDeploy(Name, SubFolderName, ServiceName, ServiceExeFileName);
        }


        [Log]
        protected override void ExtraDeployWork()
        {
            // Path.Combine throws if _destinationPath has not been set yet, so this relies on the
            // base having filled it before calling.
            var dataPath = Path.Combine(_destinationPath, DataSubFolderName);
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }
        }


        [Log]
        protected override void PostDeployWork()
        {
            // to stick with v1 behavior, only proceed if the flag has been set: installClientDotNetService=install or installClientDotNetService=start
            if (!(ConfigurationManager.InstallClientDotNet_ProuNetClientService).AtLeast(InstallFlag.Install))
            {
                LogManager.WriteDebug($"will not install {ClientServiceName}, InstallClientDotNetService = {ConfigurationManager.InstallClientDotNet_ProuNetClientService}");
                return;
            }

            // The path is computed even when the file is absent; ReadV2 decides below whether
            // usable credentials exist.
            var credFileNameAndPath = GetClientServiceExeCredsFile();

            // v1 behavior: the cred file must contain username and password
            string domainName;
            string userName;
            string password;
            // ReadV2 fills domain, user and password. When it returns false, the else branch
            // removes the client service instead.
            if (_serviceCredentialFileManager.ReadV2(credFileNameAndPath, out domainName, out userName, out password))
            {
                // The wait result is ignored: after the maximum wait the code goes on even if the
                // client exe is still running.
                WaitForClientExeToFinish();

                if (_performDeploy)
                {
                    // v1 behavior: remove the service, then give 'log in as a service' rights, then install the service
                    ServiceManager.Uninstall(ClientServiceName, ConfigurationManager.ServiceTimeoutInMs);
                    GiveUserLogOnAsAServiceRights(domainName, userName);
                    var exeNameAndPath = Path.Combine(_destinationPath, ClientServiceExe);
                    ServiceManager.Install(ClientServiceName, "Renvetor Labs Client Service", "Manages running ProfileUnity on computer startup.", ServiceBootFlag.AutoStart, exeNameAndPath, domainName + "\\" + userName, password);
                }
                else
                {
                    //new behavior
                    string installedUsername;
                    string installedPassword;

                    // v1 behavior: if the service does not exist, install it
                    //    improvement: if the service does not exist, install it, give the user 'log in as a service' rights, and update the username and password
                    if (!ServiceManager.IsInstalled(ClientServiceName))
                    {
                        LogManager.WriteDebug("service is NOT installed (somehow!), installing...");
                        GiveUserLogOnAsAServiceRights(domainName, userName);
                        var exeNameAndPath = Path.Combine(_destinationPath, ClientServiceExe);
                        ServiceManager.Install(ClientServiceName, "Renvetor Labs Client Service", "Manages running ProfileUnity on computer startup.", ServiceBootFlag.AutoStart, exeNameAndPath, domainName + "\\" + userName, password);
                    }
                    else
                    {
                        LogManager.WriteDebug("verified that service is installed");
                    }

                    // v1 behavior: if the service exists and the username and password have changed, 
                    //              update the username and password
                    //    if username or password has changed, update username and password
                    ServiceManager.GetUsernameAndPassword(ClientServiceName, out installedUsername, out installedPassword);
                    if ((domainName + "\\" + userName) != installedUsername ||
                        password != installedPassword)
                    {
                        LogManager.WriteDebug("username and/or password have changed, calling SetUsernameAndPassword");
                        ServiceManager.Stop(ClientServiceName, ConfigurationManager.ServiceTimeoutInMs);
                        GiveUserLogOnAsAServiceRights(domainName, userName);
                        ServiceManager.SetUsernameAndPassword(ClientServiceName, domainName + "\\" + userName, password);
                    }
                    else
                    {
                        LogManager.WriteDebug("username and/or password have not changed, skipping SetUsernameAndPassword");
                    }
                }

                // to stick with v1 behavior, only start the service if installClientDotNetService=start; install alone does not cause a service start
                if ((ConfigurationManager.InstallClientDotNet_ProuNetClientService).AtLeast(InstallFlag.Start))
                {
                    // Start follows both the rebuild and the update paths, which brings back a
                    // service stopped for a credential change. With only Install set, a service
                    // stopped there stays stopped.
                    ServiceManager.Start(ClientServiceName, ConfigurationManager.ServiceTimeoutInMs);
                }
                else
                {
                    LogManager.WriteDebug($"will not start {ClientServiceName}, InstallClientDotNetService = {ConfigurationManager.InstallClientDotNet_ProuNetClientService}");
                }
            }
            else //missing cred file
            {
                LogManager.WriteDebug("will not install ProuNetClientService, missing cred file = " + credFileNameAndPath);
                // Without readable credentials the client service is uninstalled, even if an
                // earlier run had installed it.
                ServiceManager.Uninstall(ClientServiceName, ConfigurationManager.ServiceTimeoutInMs);
            }

            // Reached on both the credentials and the missing-file paths, so Deploy will not call
            // this again on this instance.
            _didPostDeployWork = true;
        }

        /// <summary>
        /// Polls every 500 ms while the client exe runs. The loop test uses &lt;=, so the wait can
        /// overrun by one interval: with a maximum of 3000 ms it sleeps at 0, 500 … 3000, which is
        /// 7 sleeps or 3500 ms. A negative maximum means no wait. Returns true while the client
        /// exe is still running after the wait.
        /// </summary>
        public bool WaitForClientExeToFinish()
        {
            //v1 behavior: as long as the client exe is running, do not proceed to uninstall or install the service
            if (_clientExeCommand.IsRunning())
            {
                LogManager.WriteDebug("client exe is running, will wait for it to finish");

                // waitTime adds up the planned sleeps rather than measuring elapsed time.
                // IsRunning is queried again on every pass.
                var waitTime = 0;
                var maxWaitTimeForClientExeToFinishInMs = ConfigurationManager.MaxWaitTimeForClientExeToFinishInMs;
                var waitIntervalInMs = 500;

                LogManager.WriteDebug("maxWaitTimeForClientExeToFinishInMs=" + maxWaitTimeForClientExeToFinishInMs);
                LogManager.WriteDebug("waitIntervalInMs=" + waitIntervalInMs);

                while (_clientExeCommand.IsRunning() && waitTime <= maxWaitTimeForClientExeToFinishInMs)
                {
                    LogManager.WriteDebug("  client exe is still running...");
                    waitTime += waitIntervalInMs;
                    Thread.Sleep(waitIntervalInMs);
                }

                if (_clientExeCommand.IsRunning())
                {
                    LogManager.WriteDebug("  client exe is still running, but max wait exceeded, will proceed");
                }
                else
                {
                    LogManager.WriteDebug("  client exe is done running, will proceed");
                }
            }
            else
            {
                LogManager.WriteDebug("client exe is not running, proceeding");
            }

            // IsRunning is queried afresh, so the result shows the state at return rather than the
            // last loop check.
            return _clientExeCommand.IsRunning();
        }

        private void GiveUserLogOnAsAServiceRights(string domain, string username)
        {
            var domainAndUsername = domain + "\\" + username;
            // ReSharper disable once UseStringInterpolation
            LogManager.WriteDebug(string.Format("Giving user {0} right {1} ", domainAndUsername, "SeServiceLogonRight"));
            var errorCode = LsaUtility.SetRight(domainAndUsername, "SeServiceLogonRight");
            LogManager.WriteDebug("SetRight errorCode=" + errorCode);
        }

        private string GetClientServiceExeCredsFile()
        {
            // Reads ClientServiceExeCredsPath from the native SOFTWARE key first and from the
            // Wow6432Node key only if the first lookup yields null.
            var valueInRegistry =
                _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity",
                                          "ClientServiceExeCredsPath") ??
                _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Renvetor Labs\ProfileUnity",
                                          "ClientServiceExeCredsPath");
            if (valueInRegistry != null)
            {
                LogManager.WriteDebug(@"GetClientServiceExeCredsFile found reg ClientServiceExeCredsPath = " +
                                     valueInRegistry);
            }
            else
            {
                LogManager.WriteDebug(@"GetClientServiceExeCredsFile did not find reg ClientServiceExeCredsPath, using " +
                                     ConfigurationManager.SourcePathCalculated);
            }

            // A registry value is used through ToString whatever its type, and
            // ConfigurationManager.SourcePathCalculated is the fallback. For example, a value of
            // D:\Creds gives D:\Creds joined with the fixed .creds file name.
            var fileNameAndPath = Path.Combine(valueInRegistry == null
                                                   ? ConfigurationManager.SourcePathCalculated
                                                   : valueInRegistry.ToString(),
                                               "BrisaTec.ProfileUnity.Client.Service.exe.creds");
            return fileNameAndPath;
        }


        [Log]
        protected override void PreReverseDeployWork()
        {
            // Nothing happens when the client service is not installed. Otherwise stop and then
            // uninstall each run through Retry.Action with the same arguments.
            if (ServiceManager.IsInstalled(ClientServiceName))
            {
                LogManager.WriteDebug("stopping ProuNetClientService");
                Retry.Action(LogManager, 10, 1000, true, () => { ServiceManager.Stop(ClientServiceName, ConfigurationManager.ServiceTimeoutInMs); });

                LogManager.WriteDebug("uninstalling ProuNetClientService");
                Retry.Action(LogManager, 10, 1000, true, () => { ServiceManager.Uninstall(ClientServiceName, ConfigurationManager.ServiceTimeoutInMs); });
            }
        }
    }
}
