/*
 * Deploys and removes the elevation service by passing fixed names, an auto-start boot flag and
 * configuration values into the shared ServiceDeploymentManager routines. Deploy and ReverseDeploy
 * only forward these values. The one override, UpdateServiceXml, rewrites the log and data paths
 * in the service's XML file.
 */
using System;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.Base;
using System.Xml.Linq;


namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal class ElevationManager : ServiceDeploymentManager, IElevationManager
    {
        /// <summary>
        /// Passed as the first argument to both base routines to identify this deployment to them.
        /// </summary>
        const String Name = "ElevationManager";

        internal const String SubFolderName = @"Elevation";
        internal const String ZipFileName = "elevation.zip";

        internal const String ServiceName = "lwlelevation";
        internal const String ServiceDisplayName = "Renvetor Labs Elevation Service";
        internal const String ServiceDescription = "Manages elevation of processes that are authorized based on policy.";
        internal const String ServiceExeFileName = "brisatec_elevation_service.exe";
        internal const String ServiceXmlFileName = "brisatec_elevation_service.xml";
        /// <summary>
        /// A relative folder, handed to the base Deploy along with the other service settings.
        /// </summary>
        internal const string ServiceLogSubFolder = @"Temp\ProfileUnity";
        
        public ElevationManager(IComputerInfo computerInfo, IFileManager fileManager, IWin32FileManager win32FileManager, IDirectoryManager directoryManager, IConfigurationManager configurationManager, ILogManager logManager, IServiceManager serviceManager, ICompressionManager compressionManager, IFileUnlocker fileUnlocker)
            : base(computerInfo, fileManager, win32FileManager, directoryManager, configurationManager, logManager, serviceManager, compressionManager, fileUnlocker)
        {
        }

        public Boolean Deploy()
        {
            // The configuration properties are read each time Deploy is called, so every
            // deployment uses the settings current at that moment.
            return Deploy(Name, ConfigurationManager.ElevationVersion, 
                ConfigurationManager.ElevationVersionFileName, SubFolderName, ZipFileName, ServiceBootFlag.AutoStart, 
                ServiceName, ServiceDisplayName, ServiceDescription, ServiceExeFileName, 
                ServiceXmlFileName, ServiceLogSubFolder, ConfigurationManager.InstallElevation, ConfigurationManager.InstallElevation_BrisatecElevationService);
        }

        public void ReverseDeploy()
        {
            ReverseDeploy(Name, SubFolderName, ServiceName, ServiceExeFileName);
        }

        [Log(EntryOnly = true)]
        internal override void UpdateServiceXml(String xmlFileNameAndPath, String newLogPath, String newDataPath)
        {
            var doc = XDocument.Load(xmlFileNameAndPath);
            // Only the first log element and the first data element, and their path attributes,
            // are changed. First throws InvalidOperationException if either element or attribute
            // is missing, and in that case the file is never saved.
            var log = doc.Descendants("log").First().Attributes("path").First();
            var data = doc.Descendants("data").First().Attributes("path").First();            
            // Trailing backslashes are stripped before writing, so C:\Logs\ is written as C:\Logs.
            log.Value = newLogPath.TrimEnd('\\');
            data.Value = newDataPath.TrimEnd('\\');
            doc.Save(xmlFileNameAndPath);                                            
        }
    }
}
