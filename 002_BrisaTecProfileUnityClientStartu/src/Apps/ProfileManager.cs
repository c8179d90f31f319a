/*
 * Deploys and removes a service package through ServiceDeploymentManager using fixed names, one
 * executable and an XML config file. After removal it deletes a separate folder named "Profile
 * Service" under the calculated destination path. It overrides UpdateServiceXml to rewrite only
 * the log path in that file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Startup.Base;

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	/// <summary>
	/// Adds no state of its own; every dependency goes to the base class.
	/// </summary>
	class ProfileManager : ServiceDeploymentManager, IProfileManager
	{
		const string Name = @"ProfileManager";
		internal const string SubFolderName = @"Profile";
		internal const string ZipFileName = @"profsvc.zip";
		internal const string ServiceName = @"lwlprofile";
		internal const string ServiceDisplayName = @"Renvetor Labs Profile Service";
		internal const string ServiceDescription = @"Manages the removal of the local profile at logoff based on the ProfileUnity configuration.";
		internal const string ServiceExeFileName = @"ProfileService.exe";
		internal const string ServiceXmlFileName = @"ProfileService.xml";
		internal const string ServiceLogSubFolder = @"Temp\ProfileUnity";

		public ProfileManager(IComputerInfo computerInfo, IFileManager fileManager, IWin32FileManager win32FileManager, IDirectoryManager directoryManager, IConfigurationManager configurationManager, ILogManager logManager, IServiceManager serviceManager, ICompressionManager compressionManager, IFileUnlocker fileUnlocker) : base(computerInfo, fileManager, win32FileManager, directoryManager, configurationManager, logManager, serviceManager, compressionManager, fileUnlocker)
		{
		}

		/// <summary>
		/// Returns the base Deploy result unchanged, using AutoStart and two install flags, one for
		/// the package and one for its service.
		/// </summary>
		public bool Deploy()
		{
			return Deploy(Name, ConfigurationManager.ProfileVersion, ConfigurationManager.ProfileVersionFileName, SubFolderName, ZipFileName, ServiceBootFlag.AutoStart, ServiceName, ServiceDisplayName, ServiceDescription, ServiceExeFileName, ServiceXmlFileName, ServiceLogSubFolder, ConfigurationManager.InstallProfile, ConfigurationManager.InstallProfile_BrisatecProfileService);
		}
		public void ReverseDeploy()
		{
			ReverseDeploy(Name, SubFolderName, ServiceName, ServiceExeFileName);
		}

		protected override void PostReverseDeployWork()
		{
            // This folder name, with a space, differs from SubFolderName, so this delete does not
            // touch the deployed Profile folder. The recursive delete runs through Retry.Action
            // with throwError false, so a failure does not end removal.
            string path = Path.Combine(ConfigurationManager.DestinationPathCalculated, "Profile Service");

            if (Directory.Exists(path))
			{
				LogManager.WriteDebug($"Deleting legacy folder {path}");
				Retry.Action(LogManager, 10, 1000, false, () => Directory.Delete(path, true));
			}
			else
			{
				LogManager.WriteDebug($"Legacy folder {path} does not exist");
			}
		}

		/// <summary>
		/// Loads the file, sets the path attribute of the first log element and saves the file in
		/// place. First() throws if there is no log element or no path attribute. Trailing
		/// backslashes are trimmed, so "C:\Logs\" becomes "C:\Logs".
		/// </summary>
		[Log(EntryOnly = true)]
		internal override void UpdateServiceXml(string xmlFileNameAndPath, string newLogPath, string newDataPath)
		{
			var xdoc = XDocument.Load(xmlFileNameAndPath);

			xdoc.Descendants("log").First().Attributes("path").First().Value = newLogPath.TrimEnd(new[] { '\\' });
			xdoc.Save(xmlFileNameAndPath);
		}
	}
}
