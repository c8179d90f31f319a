/*
 * Deploys and removes the profile cleanup service through the shared service deployment base
 * class, supplying its names, archive, XML file and the InstallProfileCleanupService level. Two
 * hooks are overridden. After removal a legacy 'Profile Service' folder is deleted, and the
 * service XML is rewritten so its log element points at the new log path.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using ServiceBase = BrisaTec.ProfileUnity.Client.Startup.Base.ServiceDeploymentManager;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using System;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal class ProfileManager : ServiceBase, IProfileManager
    {
        // ========================================================================================================================================================
        // service flags
        // ========================================================================================================================================================
        private const string Name = "ProfileManager";
        internal const string SubFolderName = "Profile";
        internal const string ZipFileName = "profsvc.zip";

        internal const string ServiceName = "lwlprofile";
        internal const string ServiceDisplayName = "Renvetor Labs Profile Service";
        internal const string ServiceDescription = "Manages the removal of the local profile at logoff based on the ProfileUnity configuration.";
        internal const string ServiceExeFileName = "ProfileService.exe";
        /// <summary>
        /// Unlike FlexAppManager, one executable serves both bitnesses, and an XML file is
        /// supplied, which UpdateServiceXml edits.
        /// </summary>
        internal const string ServiceXmlFileName = "ProfileService.xml";
        internal const string ServiceLogSubFolder = @"Temp\ProfileUnity";


        public ProfileManager(IComputerInfo computerInfo, IFileManager fileManager, IWin32FileManager win32FileManager, 
            IDirectoryManager directoryManager, IConfigurationManager configurationManager, ILogManager logManager, IServiceManager serviceManager, 
            ICompressionManager compressionManager, IFileUnlocker fileUnlocker)
            : base(computerInfo, fileManager, win32FileManager, directoryManager, configurationManager, logManager, serviceManager, compressionManager, fileUnlocker)
        {
        }

        /// <summary>
        /// Registers the service as AutoStart and returns the base Deploy result unchanged.
        /// </summary>
        public bool Deploy()
        {
            return Deploy(Name, ConfigurationManager.ProfileVersion, ConfigurationManager.ProfileVersionFileName, SubFolderName, ZipFileName,
                ServiceBootFlag.AutoStart,
                ServiceName, ServiceDisplayName, ServiceDescription, ServiceExeFileName, ServiceXmlFileName, ServiceLogSubFolder,
                ConfigurationManager.InstallProfileCleanupService);
        }

        public void ReverseDeploy()
        {
            ReverseDeploy(Name, SubFolderName, ServiceName, ServiceExeFileName);
        }

        /// <summary>
        /// After uninstalling the service, delete the legacy "Profile Service" folder if it exists
        /// </summary>
        protected override void PostReverseDeployWork()
        {
            // The legacy folder sits under DestinationPathCalculated, beside the current 'Profile'
            // subfolder.
            var legacySubfolder = System.IO.Path.Combine(ConfigurationManager.DestinationPathCalculated, "Profile Service");
            if (System.IO.Directory.Exists(legacySubfolder))
            {
                LogManager.WriteDebug($"Deleting legacy folder {legacySubfolder}");
                // Deletion is recursive and goes through Retry.Action with its throwError argument
                // false.
                Retry.Action(LogManager, 10, 1000, false, () =>
                {
                    System.IO.Directory.Delete(legacySubfolder, true);
                });
            }
            else
            {
                LogManager.WriteDebug($"Legacy folder {legacySubfolder} does not exist");
            }
        }

        [Log(EntryOnly = true)]
        internal override void UpdateServiceXml(string xmlFileNameAndPath, string newLogPath, string newDataPath)
        {
            var xmlDoc = XDocument.Load(xmlFileNameAndPath);
            // Only the path attribute of the first log element changes, with trailing backslashes
            // trimmed; for example 'C:\Windows\Temp\X\' becomes 'C:\Windows\Temp\X'. First()
            // throws if the element or attribute is missing, and the file is saved back in place.
            xmlDoc.Descendants("log").First().Attributes("path").First().Value = newLogPath.TrimEnd('\\');
            xmlDoc.Save(xmlFileNameAndPath);
        }
    }
}
