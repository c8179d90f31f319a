/*
 * Deletes file system content described by the *-filesystem.ini files in a staging folder. Restore
 * deserializes each INI, drops any the serializer returns as null, and turns each folder type and
 * delete pattern into a directory and a wildcard. For each target it runs attrib.exe to clear
 * hidden, system and read-only flags, then rmdir through cmd.exe, then a recursive .NET file
 * delete, so files the shell commands leave behind are still removed. Each step ignores or logs
 * its own errors, so one bad pattern does not stop the others.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Path = System.IO.Path;
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Restore
{
	internal class ClassicArchiveFileSystemIniRestore
		: IClassicArchiveFileSystemIniRestore
	{
		private readonly ICommandLineManager _commandLineManager;
		private readonly ILogManager _logManager;
		private readonly IClassicArchiveFolderIniSerializer _serializer;

		public ClassicArchiveFileSystemIniRestore(ILogManager logManager, IClassicArchiveFolderIniSerializer serializer,
			ICommandLineManager commandLineManager)
		{
			_logManager = logManager;
			_serializer = serializer;
			_commandLineManager = commandLineManager;
		}

		[LogAttribute(Args = true)]
		public virtual void Restore(string path)
		{
			var iniFileList = Directory.GetFiles(path, "*-filesystem.ini").ToArray();

			if (iniFileList.Length == 0)
			{
				_logManager.WriteDebug("no files to process, skipping");
				return;
			}

			var iniList = iniFileList.Select(file => _serializer.Deserialize(file))
				.Where(registryArchiveIni => registryArchiveIni != null).ToList();

			foreach (var folderArchiveIni in iniList)
			{
				_logManager.WriteDebug("folderArchiveIni.File = " + folderArchiveIni.File);
				foreach (var deletePattern in folderArchiveIni.DeletePatterns)
				{
					// For built-in folder types the key maps to a known folder path. Custom
					// entries carry their own path inside the pattern instead.
					var backPath = ClassicArchiveTranslator.ToPath(deletePattern.Key);
					foreach (var pattern in deletePattern.Value)
					{
						//
						// folder type is an encoded path
						//
						string curPath;
						string curPattern;
						// The Custom pattern "C:\Data|*.log" splits into the path "C:\Data" and
						// the pattern "*.log". Because RemoveEmptyEntries drops empty parts,
						// "|*.log" yields "*.log" as the path and an empty pattern.
						if (deletePattern.Key == FilesystemFolderType.Custom && pattern.Contains('|'))
						{
							var encoded = pattern.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

							backPath = curPath = encoded[0];
							curPattern = encoded.Length > 1 ? encoded[1] : "";
						}
						else if (deletePattern.Key == FilesystemFolderType.Custom && !pattern.Contains('|'))
						{
							// A Custom entry without '|' names a whole folder, so the pattern text
							// becomes the path and no file pattern is added.
							curPath = pattern;
							curPattern = "";
						}
						else
						{
							curPath = backPath;
							curPattern = pattern;
						}

						// When the pattern is empty, this trailing backslash makes deleteMe end in
						// "\", and the two checks below rely on that.
						if (!curPath.EndsWith("\\"))
						{
							curPath += "\\";
						}

						var deleteMe = Path.Combine(curPath, curPattern);

						_logManager.WriteDebug("thePath  = " + curPath);
						_logManager.WriteDebug("pattern  = " + curPattern);
						_logManager.WriteDebug("deleteMe = " + deleteMe);

						// An empty pattern gives a path such as "C:\Data\", so attrib receives
						// "C:\Data\*" and covers the folder's contents.
						if (deleteMe.EndsWith("\\"))
						{
							CommandLineAttrib(deleteMe + "*");
						}
						else
						{
							CommandLineAttrib(deleteMe);
						}

						// Strips the "*" so that a "dir\*" target becomes "dir\" and rmdir removes
						// the directory itself.
						if (deleteMe.EndsWith("\\*"))
						{
							CommandLineRmDir(deleteMe.Substring(0, deleteMe.Length - 1));
						}
						else
						{
							CommandLineRmDir(deleteMe);
						}

						DotNetDel(curPath, curPattern);
					}
				}
			}

		}

		/// <summary>
		/// Clears the hidden, system and read-only attributes recursively (/s) so the later deletes
		/// are not blocked. A path with a wildcard or a trailing backslash is checked through its
		/// parent: "C:\Data\*.log" and "C:\Data\" both check "C:\Data". The command is skipped when
		/// that parent does not exist, and any exception is ignored.
		/// </summary>
		private void CommandLineAttrib(string path)
		{
			try
			{
				var theDir = "";

				if (!(!path.Contains("*") && !path.EndsWith("\\")))
				{
					theDir = Path.GetDirectoryName(path) ?? "";
				}
				else
				{
					theDir = path;
				}


				if (!Directory.Exists(theDir) && !File.Exists(theDir))
				{
					_logManager.WriteInfo("file/folder not found, skipping attrib.exe.  file/dir = " + theDir);
					return;
				}
				var arguments = $" -h -s -r \"{path}\" /s";
				_commandLineManager.Run("attrib.exe", arguments, ProcessPriorityClass.Normal);
			}
			catch
			{
				//ignored
			}
		}

		/// <summary>
		/// Removes the target recursively and quietly through cmd.exe. It uses the same
		/// parent-folder existence check as CommandLineAttrib and ignores any exception.
		/// </summary>
		private void CommandLineRmDir(string path)
		{
			try
			{
				var theDir = "";

				if (!(!path.Contains("*") && !path.EndsWith("\\")))
				{
					theDir = Path.GetDirectoryName(path) ?? "";
				}
				else
				{
					theDir = path;
				}

				if (!Directory.Exists(theDir) && !File.Exists(theDir))
				{
					_logManager.WriteInfo("file/folder not found, skipping rmdir.exe.  file/dir = " + theDir);
					return;
				}
				var arguments = $"/c rmdir.exe /s /q \"{path}\"";
				_commandLineManager.Run("cmd.exe", arguments, ProcessPriorityClass.Normal);
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// Deletes every file that matches the pattern in path and all its subfolders. A file that
		/// cannot be deleted is skipped. A failure to enumerate, for example when rmdir has already
		/// removed the folder, is only logged at debug level.
		/// </summary>
		private void DotNetDel(string path, string pattern)
		{
			try
			{
				var files = Directory.GetFiles(path, pattern, SearchOption.AllDirectories);
				foreach (var file in files)
				{
					try
					{
						File.Delete(file);
					}
					catch
					{
						// ignored
					}
				}
			}
			catch (Exception ex)
			{
				_logManager.WriteDebug("caught exception while trying to delete files: " +
				                       ex.GetType().Name + " " + ex.Message);
			}
		}
	}
}
