/*
 * Extracts each .7z archive in a staging folder back into the folder it came from. The archive's
 * file name without ".7z" names its folder type, and ClassicArchiveTranslator maps that type to a
 * destination. Custom archives instead read their destination from a companion "<archive>.7z.path"
 * text file. 7z.exe then extracts into that folder, which is created first if needed.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Restore
{
	internal class ClassicArchiveFileSystemRestore : IClassicArchiveFileSystemRestore
	{
		private readonly ICommandLineManager _commandLineManager;
		private readonly ILogManager _logManager;

		public ClassicArchiveFileSystemRestore(ILogManager logManager, ICommandLineManager commandLineManager)
		{
			_logManager = logManager;
			_commandLineManager = commandLineManager;
		}

		[LogAttribute(Args = true)]
		public virtual void Restore(string path)
		{
			// The EndsWith filter keeps only names that end exactly in ".7z".
			var files = Directory.GetFiles(path, "*.7z")
				.Where(x => x.EndsWith(".7z"))
				.ToArray();

			if (files.Length == 0)
			{
				_logManager.WriteDebug("no files to process, skipping");
				return;
			}

			foreach (var file in files)
			{
				RestoreArchive(file);
			}
		}

		[LogAttribute(EntryOnly = true, Args = true)]
		protected virtual void RestoreArchive(string file)
		{
			//
			// figure out the folder type from the file name
			//
			var folderType = Path.GetFileName(file) ?? "";

			// "AppData.7z" becomes "AppData". Cutting off the last three characters works here
			// because only names ending in ".7z" reach this method.
			folderType = folderType.Substring(0, folderType.Length - ".7z".Length);

			var frontFolderType = ClassicArchiveTranslator.ToFolder(folderType);

			//
			// figure out the path from the folder type
			//
			var destination = frontFolderType == FilesystemFolderType.Custom
				? File.ReadAllText(file + ".path")
				: ClassicArchiveTranslator.ToPath(frontFolderType);

			SevenZDecompress(destination, file);
		}

		private void SevenZDecompress(string destination, string archive)
		{
			if (!Directory.Exists(destination))
			{
				Directory.CreateDirectory(destination);
			}

			// "x" extracts with full paths, "-bd" turns off the progress indicator, "-y" answers
			// yes to every prompt so existing files are overwritten, and "-o" sets the output
			// folder.
			var arguments = $"x -bd -y -o\"{destination}\" \"{archive}\"";

			_commandLineManager.Run("7z\\x86\\7z.exe", arguments, ProcessPriorityClass.Normal);
		}
	}
}
