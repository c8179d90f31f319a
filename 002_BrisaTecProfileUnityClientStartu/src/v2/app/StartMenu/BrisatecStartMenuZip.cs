/*
 * Installs the start menu binaries by having the file installer unpack a fixed zip into the "Start
 * Menu" subfolder of the destination. Only when that call returns true does it move the files for
 * the OS bitness up from the "64-Bit" or "32-Bit" subfolder and delete both subfolders. Paths,
 * version values and the install flag are read from configuration once, in the constructor.
 * Uninstall simply passes the destination to the file installer.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.StartMenu {
    internal class BrisatecStartMenuZip : IBrisatecStartMenuZip {
        private readonly IComputerInfo _computerInfo;
        private readonly string _destination;
        private readonly IFileInstaller _fileInstaller;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly string _source;
        private readonly string _version;
        private readonly string _versionFileName;
        private readonly string _zipFileName;

        public BrisatecStartMenuZip(IFileInstaller fileInstaller, IConfigurationManager configurationManager, IComputerInfo computerInfo, ILogManager logManager) {
            _fileInstaller = fileInstaller;
            _computerInfo = computerInfo;
            _logManager = logManager;

            _zipFileName = "lwlstartmenu.zip";

            // Using the constant from StartMenuApp keeps both classes pointed at the same
            // destination folder.
            const string subFolderName = StartMenuApp.SubFolder;
            _installFlag = configurationManager.InstallStartMenu;
            _version = configurationManager.ClientDotNetVersion;
            _versionFileName = configurationManager.ClientDotNetVersionFileName;

            _source = configurationManager.SourcePathCalculated;
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, subFolderName);
        }

        [Log]
        public virtual void Install() {
            // The binaries are rearranged only when InstallZip returns true.
            if (_fileInstaller.InstallZip(_source, _destination, _version, _versionFileName, _zipFileName, _installFlag)) {
                MoveFiles();
            }
        }

        [Log]
        public virtual void Uninstall() {
            _fileInstaller.Uninstall(_destination);
        }

        [Log]
        protected virtual void MoveFiles() {
            var bit64Path = Path.Combine(_destination, "64-Bit");
            var bit32Path = Path.Combine(_destination, "32-Bit");

            // Both subfolders must exist; if either is missing, nothing is moved or deleted and
            // the files stay where the zip put them.
            if (!Directory.Exists(bit64Path)) {
                _logManager.WriteWarning("bit64Path does not exist, done");
                return;
            }
            if (!Directory.Exists(bit32Path)) {
                _logManager.WriteWarning("bit32Path does not exist, done");
                return;
            }

            // A 64-bit OS gets both helper DLLs from the 64-bit folder, while a 32-bit OS gets
            // only the 32-bit helper.
            if (_computerInfo.Is64BitOperatingSystem) {
                _logManager.WriteDebug("moving 64 bit files");
                Move(bit64Path, _destination, "BRISATECStartMenu.exe");
                Move(bit64Path, _destination, "BRISATECStartMenuDLL.dll");
                Move(bit64Path, _destination, "BRISATECStartMenuHelper64.dll");
                Move(bit64Path, _destination, "BRISATECStartMenuHelper32.dll");
            }
            else {
                _logManager.WriteDebug("moving 32 bit files");
                Move(bit32Path, _destination, "BRISATECStartMenu.exe");
                Move(bit32Path, _destination, "BRISATECStartMenuDLL.dll");
                Move(bit32Path, _destination, "BRISATECStartMenuHelper32.dll");
            }

            _logManager.WriteDebug("deleting 64 bit path");
            // Both subfolders are deleted recursively, including every file that was not moved,
            // such as the other bitness's copies.
            Directory.Delete(bit64Path, true);

            _logManager.WriteDebug("deleting 32 bit path");
            Directory.Delete(bit32Path, true);
        }

        private void Move(string sourceFolder, string destinationFolder, string fileName) {
            var sourceFileNameAndPath = Path.Combine(sourceFolder, fileName);
            var destinationFileNameAndPath = Path.Combine(destinationFolder, fileName);

            // A missing file is only logged, and the remaining moves still run.
            if (!File.Exists(sourceFileNameAndPath)) {
                _logManager.WriteWarning("file " + sourceFileNameAndPath + " does not exist, done");
                return;
            }

            // File.Move throws if the destination file already exists, and that exception is not
            // caught here.
            File.Move(sourceFileNameAndPath, destinationFileNameAndPath);
        }
    }
}
