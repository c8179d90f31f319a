/*
 * Brings a destination folder up to date from a source folder for a list of file names, then
 * renames the client and user-init executables and their config files in that folder from long
 * dotted names to short names. CopyIfOld creates the folder if needed and copies each named file
 * that is absent there or whose four-part file version differs. Only after that does it call
 * RenameExe and RenameConfig, so files copied in the same call are renamed too. Checks, copies and
 * moves go through the injected managers, except that stale rename targets are removed with
 * System.IO.File directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal class DownloadDotNetManager : IDownloadDotNetManager
    {
        readonly IDirectoryManager _directoryManager;
        readonly IFileManager _fileManager;
        readonly ILogManager _logManager;

        public DownloadDotNetManager(ILogManager logManager, IFileManager fileManager, IDirectoryManager directoryManager)
        {
            _fileManager = fileManager;
            _directoryManager = directoryManager;
            _logManager = logManager;
        }

        /// <summary>
        /// A source file that is missing is skipped with a debug message rather than treated as an
        /// error. An empty fileNames array still creates the folder and still runs the renames.
        /// </summary>
        [Log]
        public virtual void CopyIfOld(String sourcePath, String destinationPath, String[] fileNames)
        {
            if (!_directoryManager.Exists(destinationPath))
                _directoryManager.CreateDirectory(destinationPath);

            _logManager.WriteDebug("DownLoadDotNetManager Copy Running...");

            foreach (var name in fileNames)
            {
                if (!_fileManager.Exists(Path.Combine(sourcePath, name)))
                {
                    _logManager.WriteDebug("DownLoadDotNetManager source file missing, will not copy " + name);
                }
                else if (!_fileManager.Exists(Path.Combine(destinationPath, name)))
                {
                    _logManager.WriteDebug("DownLoadDotNetManager destination missing file " + name + " Copying...");
                    _fileManager.Copy(sourcePath, destinationPath, name, false);
                }
                else
                {
                    // Despite their names, source reads the destination file and target reads the
                    // source file. The test below only checks for inequality, so this swap does
                    // not change the outcome.
                    var source = FileVersionInfo.GetVersionInfo(Path.Combine(destinationPath, name));
                    var target = FileVersionInfo.GetVersionInfo(Path.Combine(sourcePath, name));

                    // A file with no version resource cannot be compared, so whenever either side
                    // lacks one the file is copied again, on every run.
                    if ((source.FileVersion == null) || (target.FileVersion == null))
                    {
                        _logManager.WriteDebug("DownLoadDotNetManager no version info for file " + name + " Copying...");
                        _fileManager.Copy(sourcePath, destinationPath, name, true);
                    }
                    else
                    {
                        var sourceVersion = new Version(source.FileMajorPart, source.FileMinorPart, source.FileBuildPart, source.FilePrivatePart);
                        var targetVersion = new Version(target.FileMajorPart, target.FileMinorPart, target.FileBuildPart, target.FilePrivatePart);

                        if (sourceVersion.CompareTo(targetVersion) != 0)
                        {
                            _logManager.WriteDebug("DownLoadDotNetManager different version info for file " + name + " Copying...");
                            _fileManager.Copy(sourcePath, destinationPath, name, true);
                        }
                        else
                        {
                            _logManager.WriteDebug("DownLoadDotNetManager will not copy file " + name + ".");
                        }
                    }
                }
            }

            // Recover process & service names from "DotNet" name back to "legacy" name
            // If legacy name doesn't exist, rename the dotnet to make it "legacy" name
            // If legacy name exists and dotnet name exists, we need to replace the legacy file with the dotnet file
            RenameExe(destinationPath, "BrisaTec.ProfileUnity.Client.exe", "client.exe");
            RenameConfig(destinationPath, "BrisaTec.ProfileUnity.Client.exe.config", "client.exe.config");
            RenameExe(destinationPath, "BrisaTec.ProfileUnity.Client.UserInit.exe", "userinit.exe");
            RenameConfig(destinationPath, "BrisaTec.ProfileUnity.Client.UserInit.exe.config", "userinit.exe.config");
        }


        /// <summary>
        /// There are three cases. If only the long name exists, it is moved to the short name. If
        /// both exist, the short-name file is first parked as legacy_ plus the short name, and the
        /// long-named file then takes its place. If the long name is absent, nothing happens. So
        /// with both present, client.exe becomes legacy_client.exe and
        /// BrisaTec.ProfileUnity.Client.exe becomes client.exe.
        /// </summary>
        private void RenameExe(string destinationPath, string dotNetName, string legacyName)
        {
            if (!_fileManager.Exists(Path.Combine(destinationPath, legacyName)) && _fileManager.Exists(Path.Combine(destinationPath, dotNetName)))
            {
                _logManager.WriteDebug(String.Format("DownLoadDotNetManager Rename Exe [{0}] to [{1}]...", dotNetName, legacyName));
                _fileManager.Move(Path.Combine(destinationPath, dotNetName), Path.Combine(destinationPath, legacyName));
            }
            else
            {
                if (_fileManager.Exists(Path.Combine(destinationPath, legacyName)) && _fileManager.Exists(Path.Combine(destinationPath, dotNetName)))
                {
                    _logManager.WriteDebug(String.Format("DownLoadDotNetManager Replace Exe [{0}] to [{1}]...", dotNetName, legacyName));
                    var legacyFileTemp = Path.Combine(destinationPath, "legacy_" + legacyName);
                    // A legacy_ file left from an earlier run is deleted so that the move below
                    // has a free target.
                    if (File.Exists(legacyFileTemp))
                        File.Delete(legacyFileTemp);
                    _fileManager.Move(Path.Combine(destinationPath, legacyName), legacyFileTemp);
                    _fileManager.Move(Path.Combine(destinationPath, dotNetName), Path.Combine(destinationPath, legacyName));
                }
            }
        }


        /// <summary>
        /// Unlike RenameExe, this keeps no backup. Whenever the long-named config is present, any
        /// file under the short config name is deleted and replaced.
        /// </summary>
        private void RenameConfig(string destinationPath, string oldConfigName, string newConfigName)
        {
            if (_fileManager.Exists(Path.Combine(destinationPath, oldConfigName)))
            {
                _logManager.WriteDebug(String.Format("DownLoadDotNetManager Rename Config [{0}] to [{1}]...", oldConfigName, newConfigName));
                var legacyConfigTemp = Path.Combine(destinationPath, newConfigName);
                if (File.Exists(legacyConfigTemp))
                    File.Delete(legacyConfigTemp);
                _fileManager.Move(Path.Combine(destinationPath, oldConfigName), legacyConfigTemp);
            }
        }
    }
}
