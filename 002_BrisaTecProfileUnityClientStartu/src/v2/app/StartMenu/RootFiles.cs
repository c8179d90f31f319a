/*
 * Installs and removes the launcher executables at the root of the destination folder. Paths,
 * version and the file list are captured once at construction, and the install flag is always
 * Install whatever the configuration says. Uninstall removes the named launchers first, then every
 * remaining top-level file in the destination.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.StartMenu
{
    internal class RootFiles : IRootFiles
    {
        private readonly string _destination;
        private readonly IFileInstaller _fileInstaller;
        private readonly List<string> _fileNames;
        private readonly InstallFlag _installFlag;
        private readonly string _source;
        private readonly string _version;
        private readonly string _versionFileName;

        public RootFiles(
            IFileInstaller fileInstaller,
            IConfigurationManager configurationManager
        )
        {
            _fileInstaller = fileInstaller;
            // This is the same four launchers as StartupManager.ClientExeFileNames, kept as a
            // separate list, so a change to one list does not reach the other.
            _fileNames = new List<string>
            {
                "client.exe",
                "rdpinit.exe",
                "userinit.exe",
                "ctxinit.exe"
            };

            _version = configurationManager.ClientVersion;
            _versionFileName = configurationManager.ClientVersionFileName;
            _installFlag = InstallFlag.Install;
            _source = configurationManager.SourcePathCalculated;
            _destination = configurationManager.DestinationPathCalculated;
        }

        [Log]
        public virtual void Install()
        {
            _fileInstaller.InstallFiles(_source, _destination, _version, _versionFileName, _fileNames, _installFlag);
        }

        [Log]
        public virtual void Uninstall()
        {
            _fileInstaller.UninstallFiles(_destination, _fileNames);
            DeleteOtherFilesToo();
        }

        [Log]
        protected virtual void DeleteOtherFilesToo()
        {
            // Only top-level files are listed, returned as full paths, so subfolders and their
            // contents stay. Directory.GetFiles throws DirectoryNotFoundException if the
            // destination is already gone.
            var files = Directory.GetFiles(_destination, "*", SearchOption.TopDirectoryOnly);
            _fileInstaller.UninstallFiles(_destination, files.ToList());
        }
    }
}
