namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
	using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

	using System;
	using System.IO;
	using System.Reflection;

	public static class LogLevelWatcher
	{
		/// <summary>
		/// starts a file system watcher, that watches for all changes to the file
		/// that we assume to be the path to the config file that has log settings. on change to the file,
		/// the file is refreshed. then the refresh function is called (should refresh the config) and the new current
		/// log level is returned from the refresh function. From that new log level informatin, this library sets the log level to the same value
		/// <para/>note that while the config file is destructively refreshed, we do not add file change monitoring to the file that
		/// is the configuration itself.  this is because the config file isn't the configuration file, as it's refreshed
		/// from a set of configuration files, and when that happens, all of the configuration sources are listened
		/// to for changes, and one of those configuration sources is the source for the log settings.
		/// </summary>
		/// <param name="fileName">example "ProfileUnity.Client.RadUnity.exe.log.config".  this is the file that has the log settings.
		/// NOTE: currently only watches one file in one folder, assumes it is in the folder with the assembly loaded
		/// (the executing assembly, or else the entry assembly).
		/// perf tip: if you have high file IO activity, this is good to be move specific (relative path + file name)
		///  so you dont fire file changed events on IO events on files
		///  that we dont care about.</param>
		/// <param name="logManager"></param>
		/// <param name="folderWatcherDelayInMs">1500ms could be a good default</param>
		/// <param name="reload">called to reload the log manager image of this file.  example: configurationManager.Reload();</param>
		/// <param name="getLogLevel">will be called at the start of the process and the end of the process.  example: () => configurationManager.LogLevel
		/// <para/> for an example, see application_startup.cs</param>
		public static FolderWatcherWithDelay UpdateLogLevelOnConfigFileChange(
			string fileName
			, ILogManager logManager
			, int folderWatcherDelayInMs
			, Action reload
			, Func<string> getLogLevel)
		{
			string location;
			try
			{
				// Location is empty for assemblies loaded without a file, so the entry assembly's
				// folder is used instead.
				location = Assembly.GetExecutingAssembly().Location;
				if (string.IsNullOrEmpty(location))
					location = Assembly.GetEntryAssembly().Location;
			}
			catch
			{
				// If the entry assembly is null here, the exception goes to the caller.
				location = Assembly.GetEntryAssembly().Location;
			}

			// The watched folder is the one holding the chosen assembly, never the current
			// directory.
			var parentFolderPath = Directory.GetParent(location).FullName;

			logManager.WriteDebug("listening for config file changes in folder " + parentFolderPath + ", for file " + fileName);
			// The delay is passed straight through. Writes arriving close together are meant to
			// produce fewer FolderChanged events.
			var folderWatcher = new FolderWatcherWithDelay(parentFolderPath, fileName, folderWatcherDelayInMs, null);
			folderWatcher.FolderChanged += (sender, args) =>
			{
				try
				{
					// The level is read before reload so the handler can tell whether the file
					// change altered it at all.
					var beforeLogLevel = getLogLevel();
					reload();
					var logLevel = getLogLevel();

					// Plain string equality: "INFO" and "Info" count as different, and SetLogLevel
					// is called.
					if (beforeLogLevel == logLevel)
					{
						logManager.WriteFatal("detected file change in " + fileName + ", but new log level == current.  done. (not fatal)");
						return;
					}


					// Fatal is used so the message is written whatever the current level filters
					// out.
					logManager.WriteFatal("detected file change in " + fileName + ", setting log level to " + logLevel);

					logManager.SetLogLevel(logLevel);
					// The same line is written at four levels so the log shows which levels now
					// get through.
					logManager.WriteDebug($"log level is now {logManager.LogLevel}");
					logManager.WriteInfo($"log level is now {logManager.LogLevel}");
					logManager.WriteWarning($"log level is now {logManager.LogLevel} (not a warning)");
					logManager.WriteFatal($"log level is now {logManager.LogLevel} (not fatal)");
				}
				catch (Exception ex)
				{
					// Every failure is caught here, so nothing thrown from reload or getLogLevel
					// escapes the file-change event.
					logManager.WriteWarning("an error occured trying to update log level after config change. " + ex.GetType().Name + " " + ex.Message + " " + ex.StackTrace);
				}
			};

			// The caller owns the returned watcher and must keep a reference to it for as long as
			// changes should be applied.
			return folderWatcher;
		}
	}
}
