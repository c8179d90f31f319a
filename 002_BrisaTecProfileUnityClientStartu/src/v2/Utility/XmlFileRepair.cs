/*
 * Guards an XML file with a one-time .bak copy. Repair backs the file up when no backup exists
 * yet, then restores from the backup only when the file is missing, empty or not parseable XML.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
	using System;
	using System.IO;
	using System.Xml.Linq;

	using BrisaTec.ProfileUnity.Client.Framework.Logging;

	public class XmlFileRepair : IXmlFileRepair
	{
		private readonly ILogManager _logManager;

		public XmlFileRepair(ILogManager logManager)
		{
			_logManager = logManager;
		}

		/// <summary>
		/// Returns true only when the file was judged corrupt and a backup existed to copy back.
		/// Backup never replaces an existing .bak, so the first backup taken stays the restore
		/// source.
		/// </summary>
		[Log(Args = true)]
		public virtual bool Repair(string file)
		{
			Backup(file);

			return IsCorrupt(file) && Restore(file);
		}

		[Log(Args = true)]
		public virtual bool Backup(string file)
		{
			if (!File.Exists(file))
			{
				_logManager.WriteDebug("file does not exist, done");
				return false;
			}

			var backupFile = file + ".bak";
			if (File.Exists(backupFile))
			{
				_logManager.WriteDebug("backupFile exists, done");
				return false;
			}

			_logManager.WriteDebug("creating backup file '" + backupFile + "'");
			File.Copy(file, backupFile, true);

			return true;
		}

		[Log(Args = true)]
		public virtual bool Restore(string file)
		{
			var backupFile = file + ".bak";

			if (!File.Exists(backupFile))
			{
				_logManager.WriteDebug("backupFile '" + backupFile + "' does not exist, done");
				return false;
			}

			_logManager.WriteDebug("restoring from backup file '" + backupFile + "'");
			File.Copy(backupFile, file, true);

			return true;
		}
		
		[Log(Args = true)]
		public virtual bool IsCorrupt(string file)
		{
			if (!File.Exists(file))
			{
				_logManager.WriteDebug("true, file is missing");
				return true;
			}

			// Only zero-length content counts here; whitespace-only text reaches XDocument.Load,
			// which rejects it because it has no root element.
			if (File.ReadAllText(file) == string.Empty)
			{
				_logManager.WriteDebug("true, file is empty");
				return true;
			}

			try
			{
				XDocument.Load(file);
			}
			catch (Exception ex)
			{
				_logManager.WriteDebug("true, invalid xml: " + ex.Message);
				return true;
			}

			_logManager.WriteDebug("false, is not corrupt");
			return false;
		}
	}
}
