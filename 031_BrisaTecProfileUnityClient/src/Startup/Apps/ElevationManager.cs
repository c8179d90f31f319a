/*
 * Deploys the elevation service through the ServiceDeploymentManager base, passing its folder,
 * zip, service and log-folder constants with a single install flag, and reverses it with the same
 * names. It overrides UpdateServiceXml to rewrite the log and data paths held in the service's XML
 * configuration file.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Ninject;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.Base;

// ReSharper disable ExplicitCallerInfoArgument

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal class ElevationManager : ServiceDeploymentManager, IElevationManager
    {
        private const string Name = "ElevationManager";

        internal const string SubFolderName = "Elevation";
        internal const string ZipFileName = "elevation.zip";

        internal const string ServiceName = "lwlelevation";
        internal const string ServiceDisplayName = "Renvetor Labs Elevation Service";
        internal const string ServiceDescription = "Manages elevation of processes that are authorized based on policy.";
        internal const string ServiceExeFileName = "brisatec_elevation_service.exe";
        internal const string ServiceXmlFileName = "brisatec_elevation_service.xml";
        internal const string ServiceLogSubFolder = @"Temp\ProfileUnity";


        public ElevationManager(
            IComputerInfo computerInfo,
            IFileManager fileManager,
            IWin32FileManager win32FileManager,
            IDirectoryManager directoryManager,
            IConfigurationManager configurationManager,
            ILogManager logManager,
            IServiceManager serviceManager,
            ICompressionManager compressionManager,
            IFileUnlocker fileUnlocker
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
        }


        public bool Deploy()
        {
            // Only the package install flag is passed here, unlike the command service deploy,
            // which also passes a flag for its service.
            return Deploy(Name, 
                ConfigurationManager.ElevationVersion,
                ConfigurationManager.ElevationVersionFileName,
                SubFolderName,
                ZipFileName,
                ServiceBootFlag.AutoStart,
                ServiceName,
                ServiceDisplayName,
                ServiceDescription,
                ServiceExeFileName,
                ServiceXmlFileName,
                ServiceLogSubFolder,
                ConfigurationManager.InstallElevationService);
        }

        public void ReverseDeploy()
        {
            ReverseDeploy(Name, SubFolderName, ServiceName, ServiceExeFileName);
        }




        /// <summary>
        /// Loads the XML, takes the path attribute of the first log element and of the first data
        /// element, sets them to the new paths with every trailing backslash trimmed, and saves
        /// over the same file. First throws InvalidOperationException when either element or its
        /// path attribute is missing, and in that case the file is not written. For example,
        /// C:\Logs\ is stored as C:\Logs, and a drive root such as C:\ becomes C:.
        /// </summary>
        [Log(EntryOnly = true)]
        internal override void UpdateServiceXml(string xmlFileNameAndPath, string newLogPath, string newDataPath)
        {
            var document = XDocument.Load(xmlFileNameAndPath);

            XAttribute logPathAttribute =
                document.Descendants("log").First().Attributes("path").First();
            XAttribute dataPathAttribute =
                document.Descendants("data").First().Attributes("path").First();

            logPathAttribute.Value = newLogPath.TrimEnd('\\');
            dataPathAttribute.Value = newDataPath.TrimEnd('\\');

            document.Save(xmlFileNameAndPath);
        }
    }
}
