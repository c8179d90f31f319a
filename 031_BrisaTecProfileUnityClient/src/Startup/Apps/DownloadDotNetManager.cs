/*
 * Copies named files from a source folder into a destination folder when they are missing there or
 * when their four-part file versions differ. It then gives the client and user-init executables
 * and configs their short legacy names. CopyIfOld creates the destination if needed, decides each
 * file separately, and finally calls RenameExe and RenameConfig for the two exe and config pairs.
 * An existing short-named exe is kept as a legacy_ backup, while an existing short-named config is
 * replaced outright.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ninject;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

// ReSharper disable ExplicitCallerInfoArgument

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal class DownloadDotNetManager : IDownloadDotNetManager
    {
        private readonly IDirectoryManager _directoryManager;
        private readonly IFileManager _fileManager;
        private readonly ILogManager _logManager;

        public DownloadDotNetManager(
            ILogManager logManager,
            IFileManager fileManager,
            IDirectoryManager directoryManager
        )
        {
            _fileManager = fileManager;
            _directoryManager = directoryManager;
            _logManager = logManager;
        }


        [Log]
        public virtual void CopyIfOld(string sourcePath, string destinationPath, string[] fileNames)
        {
            if (!_directoryManager.Exists(destinationPath))
            {
                _directoryManager.CreateDirectory(destinationPath);
            }

            _logManager.WriteDebug("DownLoadDotNetManager Copy Running...");

            foreach (var fileName in fileNames)
            {
                // A missing source file is logged and skipped, not treated as an error.
                if (!_fileManager.Exists(Path.Combine(sourcePath, fileName)))
                {
                    _logManager.WriteDebug("DownLoadDotNetManager source file missing, will not copy " + fileName);
                }
                else
                {
                    if (!_fileManager.Exists(Path.Combine(destinationPath, fileName)))
                    {
                        _logManager.WriteDebug("DownLoadDotNetManager destination missing file " + fileName + " Copying...");
                        // The Copy call without the overwrite flag is used only when the target is
                        // known to be absent.
                        _fileManager.Copy(sourcePath, destinationPath, fileName);
                    }
                    else
                    {
                        FileVersionInfo destinationFileVersionInfo =
                        FileVersionInfo.GetVersionInfo(Path.Combine(destinationPath, fileName));
                        FileVersionInfo sourceFileVersionInfo =
                            FileVersionInfo.GetVersionInfo(Path.Combine(sourcePath, fileName));

                        // If either file lacks a version resource, the source is copied over the
                        // destination unconditionally.
                        if (destinationFileVersionInfo.FileVersion == null || sourceFileVersionInfo.FileVersion == null)
                        {
                            _logManager.WriteDebug("DownLoadDotNetManager no version info for file " + fileName + " Copying...");
                            _fileManager.Copy(sourcePath, destinationPath, fileName, true);
                        }
                        else
                        {
                            var destinationVersion = new Version(destinationFileVersionInfo.FileMajorPart, destinationFileVersionInfo.FileMinorPart, destinationFileVersionInfo.FileBuildPart, destinationFileVersionInfo.FilePrivatePart);
                            var sourceVersion = new Version(sourceFileVersionInfo.FileMajorPart, sourceFileVersionInfo.FileMinorPart, sourceFileVersionInfo.FileBuildPart, sourceFileVersionInfo.FilePrivatePart);

                            if (destinationVersion.CompareTo(sourceVersion) != 0)
                            {
                                _logManager.WriteDebug("DownLoadDotNetManager different version info for file " + fileName + " Copying...");
                                _fileManager.Copy(sourcePath, destinationPath, fileName, true);
                            }
                            else
                            {
                                _logManager.WriteDebug("DownLoadDotNetManager will not copy file " + fileName + ".");
                            }
                        }
                    }
                }

            }

            // The renames run even when nothing was copied, so long-named files already in the
            // destination are also converted.
            RenameExe(destinationPath, "BrisaTec.ProfileUnity.Client.exe", "client.exe");
            RenameConfig(destinationPath, "BrisaTec.ProfileUnity.Client.exe.config", "client.exe.config");

            RenameExe(destinationPath, "BrisaTec.ProfileUnity.Client.UserInit.exe", "userinit.exe");
            RenameConfig(destinationPath, "BrisaTec.ProfileUnity.Client.UserInit.exe.config", "userinit.exe.config");
        }

        /// <summary>
        /// With only the long name present, it is moved to the short name. With both present, the
        /// short file moves to legacy_ plus its name, deleting any older backup first, and the long
        /// file takes its place, so client.exe becomes legacy_client.exe. Without the long name
        /// nothing changes.
        /// </summary>
        private void RenameExe(string destinationPath, string dotNetName, string legacyName)
        {
            if (!_fileManager.Exists(Path.Combine(destinationPath, legacyName)) && _fileManager.Exists(Path.Combine(destinationPath, dotNetName)))
            {
                _logManager.WriteDebug(@"DownLoadDotNetManager Rename Exe [" + dotNetName + @"] to [" +
                                       legacyName + @"]...");
                _fileManager.Move(Path.Combine(destinationPath, dotNetName),
                                  Path.Combine(destinationPath, legacyName));
            }
            else if (_fileManager.Exists(Path.Combine(destinationPath, legacyName)) && _fileManager.Exists(Path.Combine(destinationPath, dotNetName)))
            {
                _logManager.WriteDebug(@"DownLoadDotNetManager Replace Exe [" + dotNetName + @"] to [" +
                                       legacyName + @"]...");
                var fileNameAndPath = Path.Combine(destinationPath, "legacy_" + legacyName);
                if (File.Exists(fileNameAndPath))
                {
                    File.Delete(fileNameAndPath);
                }
                _fileManager.Move(Path.Combine(destinationPath, legacyName), fileNameAndPath);
                _fileManager.Move(Path.Combine(destinationPath, dotNetName),
                                  Path.Combine(destinationPath, legacyName));
            }
        }

        /// <summary>
        /// Unlike RenameExe, an existing short-named config is deleted rather than backed up, and
        /// nothing happens when the long-named config is absent.
        /// </summary>
        private void RenameConfig(string destinationPath, string dotNetName, string legacyName)
        {
            if (_fileManager.Exists(Path.Combine(destinationPath, dotNetName)))
            {
                _logManager.WriteDebug(@"DownLoadDotNetManager Rename Config [" + dotNetName + @"] to [" + legacyName +
                                @"]...");
                var fileNameAndPath = Path.Combine(destinationPath, legacyName);
                if (File.Exists(fileNameAndPath))
                {
                    File.Delete(fileNameAndPath);
                }
                _fileManager.Move(Path.Combine(destinationPath, dotNetName), fileNameAndPath);
            }
        }
    }
}
