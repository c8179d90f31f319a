/*
 * Imports every .reg file in a staging folder by running regedit.exe silently on each one, one
 * process per file, in the order Directory.GetFiles returns them. An empty folder is only logged.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Restore
{
	internal class ClassicArchiveRegistryRestore : IClassicArchiveRegistryRestore
	{
		private readonly ICommandLineManager _commandLineManager;
		private readonly ILogManager _logManager;

		public ClassicArchiveRegistryRestore(ILogManager logManager, ICommandLineManager commandLineManager)
		{
			_logManager = logManager;
			_commandLineManager = commandLineManager;
		}

		[LogAttribute(Args = true)]
		public virtual void Restore(string path)
		{
			// The EndsWith filter drops longer extensions such as ".regx", which the three-letter
			// search pattern also matches.
			var files = Directory.GetFiles(path, "*.reg")
				.Where(x => x.EndsWith(".reg"))
				.ToArray();

			if (files.Length == 0)
			{
				_logManager.WriteDebug("no files to process, skipping");
				return;
			}

			foreach (var file in files)
			{
				CommandLineImport(file);
			}
		}

		private void CommandLineImport(string file)
		{
			// /S suppresses regedit's confirmation prompts, so the import runs without user
			// interaction.
			var arguments = $"/S \"{file}\"";
			_commandLineManager.Run("regedit.exe", arguments, ProcessPriorityClass.Normal);
		}
	}
}
