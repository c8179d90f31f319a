/*
 * Extracts elevation.zip from the source path into the Elevation folder of the destination, then
 * retargets the service's XML config. Install passes the source, destination, version, version
 * file name, zip name and install flag to the file installer. It rewrites the config only when
 * that call returns true. The rewrite sets the path attribute of the first log element to a folder
 * under the Windows directory and that of the first data element to the install folder, then saves
 * the file over the original. Uninstall clears the destination through the same installer.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Elevation
{
    internal class ElevationZip : IElevationZip     
    {
        private readonly string _destination;
        private readonly IFileInstaller _fileInstaller;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly string _source;
        private readonly string _version;
        private readonly string _versionFileName;
        private readonly string _zipFileName; 

        public ElevationZip(IFileInstaller fileInstaller, IConfigurationManager configurationManager, ILogManager logManager)
        {
            _fileInstaller = fileInstaller;
            _logManager = logManager;
            _zipFileName = "elevation.zip";
            var subFolder = "Elevation";
            _installFlag = configurationManager.InstallElevation;
            _version = configurationManager.ElevationVersion;
            _versionFileName = configurationManager.ElevationVersionFileName;
            _source = configurationManager.SourcePathCalculated;
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, subFolder);
        }

        #region IElevationZip members
        [Log]
        public virtual void Install()
        {
            if (_fileInstaller.InstallZip(_source, _destination, _version, _versionFileName, _zipFileName, _installFlag))
            {
                UpdateBrisatecElevationServiceXml();
            }
        }
        [Log]
        public virtual void Uninstall()
        {
            _fileInstaller.Uninstall(_destination);
        }
        #endregion

        #region protected methods
        [Log]
        protected virtual void UpdateBrisatecElevationServiceXml()
        {
            var file = Path.Combine(_destination, BrisatecElevationService.ConfigFileName);
            // For windir C:\Windows the log path becomes C:\Windows\Temp\ProfileUnity. If the
            // variable is unset, the ?? fallback yields the relative path Temp\ProfileUnity.
            var machineTempFolder = Environment.GetEnvironmentVariable("windir");
            var newLogPath = Path.Combine(machineTempFolder ?? "", @"Temp\ProfileUnity");
            var newDataPath = _destination;
            _logManager.WriteDebug("file        : " + file);
            _logManager.WriteDebug("newLogPath  : " + newLogPath);
            _logManager.WriteDebug("newDataPath : " + newDataPath);
            // A missing config file is only logged as a warning, and nothing is thrown.
            if (!File.Exists(file))
            {
                _logManager.WriteWarning("skipping, file does not exist");
                return;
            }
            
            var doc = XDocument.Load(file);
            // First() throws InvalidOperationException when there is no log or data element or the
            // element has no path attribute. In that case the file is not saved.
            var logPath = doc.Descendants("log").First().Attributes("path").First();
            var dataPath = doc.Descendants("data").First().Attributes("path").First();
            logPath.Value = newLogPath;
            dataPath.Value = newDataPath;
            doc.Save(file);
        }
        #endregion
    }
}
