/*
 * Loads and saves lists of command-line jobs as XML, either from every "*.CmdService.xml" file
 * directly in a configured folder or from one configured file. The folder setting wins when both
 * are set. Reads are retried up to ten times, and each failed attempt sleeps one second. The
 * change event creates a delayed watcher on its first subscriber and forwards the watcher's
 * notifications to all subscribers. Saving into the watched location can fire that same event.
 */
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CommandLineJob = BrisaTec.ProfileUnity.Client.Common.CmdService.CommandLineJob;

namespace BrisaTec.ProfileUnity.Client.CmdService.DataAccess
{
	internal class DataAccessService : IDataAccessService
	{
		internal const string DataFileExtension = ".CmdService.xml";

        private readonly ISettingsManager _settingsManager;
        private readonly ILogManager _logManager;

        /// <summary>
        /// Backing delegate for the event; null means there are no subscribers, which is the
        /// condition the add and remove accessors test.
        /// </summary>
        private EventHandler _commandLineJobsChanged;
        /// <summary>
        /// Created when the first subscriber arrives, and created again if subscribers return after
        /// all of them left; the remove accessor only unhooks it.
        /// </summary>
        private FolderWatcherWithDelay _folderWatcher;


        public DataAccessService(ISettingsManager settingsManager, ILogManager logManager)
        {
            _settingsManager = settingsManager;
            _logManager = logManager;
        }

        public event EventHandler CommandLineJobsChanged
        {
            add
            {
                _logManager.WriteDebug("DataAccessService.CommandLineJobsChanged add");
                // A watcher is built only on the transition from no subscribers; if neither folder
                // nor file is configured, the handler is still stored but nothing will raise it.
                if (_commandLineJobsChanged == null)
                {
                    _logManager.WriteDebug("DataAccessService.CommandLineJobsChanged add _commandLineJobsChanged == null");
                    if (!String.IsNullOrEmpty(_settingsManager.DataFolder))
                    {
                        _logManager.WriteDebug("DataAccessService.CommandLineJobsChanged add DataFolder '" + _settingsManager.DataFolder + "'");
                        _folderWatcher = new FolderWatcherWithDelay(_settingsManager.DataFolder, "*" + DataFileExtension, _settingsManager.DataWatcherDelayInMs, _logManager);
                        _folderWatcher.FolderChanged += RaiseCommandLineJobsChanged;
                    }
                    else if (!String.IsNullOrEmpty(_settingsManager.DataFile))
                    {
                        _logManager.WriteDebug("DataAccessService.CommandLineJobsChanged add DataFile '" + _settingsManager.DataFile + "'");
                        // File mode watches the file's directory with its name as the filter, e.g.
                        // C:\cfg\jobs.xml watches C:\cfg for jobs.xml.
                        _folderWatcher = new FolderWatcherWithDelay(Path.GetDirectoryName(_settingsManager.DataFile), Path.GetFileName(_settingsManager.DataFile), _settingsManager.DataWatcherDelayInMs, _logManager);
                        _folderWatcher.FolderChanged += RaiseCommandLineJobsChanged;
                    }
                }
                _logManager.WriteDebug("DataAccessService.CommandLineJobsChanged add _commandLineJobsChanged += value");
                _commandLineJobsChanged += value;
            }

            remove
            {
                _logManager.WriteDebug("DataAccessService.CommandLineJobsChanged remove");
                _commandLineJobsChanged -= value;
                // After the last subscriber leaves, the watcher stays alive but no longer calls
                // back into this service.
                if (_commandLineJobsChanged == null)
                {
                    _logManager.WriteDebug("DataAccessService.CommandLineJobsChanged remove _commandLineJobsChanged == null");
                    if (_folderWatcher != null)
                    {
                        _logManager.WriteDebug("DataAccessService.CommandLineJobsChanged remove _folderWatcher != null");
                        _folderWatcher.FolderChanged -= RaiseCommandLineJobsChanged;
                    }
                }
            }
        }

		public List<CommandLineJob> GetCommandLineJobs()
		{
			Exception ex = null;
			// Up to ten attempts with a one-second sleep after each failure, so a persistently
			// failing read blocks for about ten seconds before the last exception is thrown.
			for (var i = 0; i < 10; i++)
			{
				try
				{                    
                    if (!String.IsNullOrEmpty(_settingsManager.DataFolder))
					{
						if (!Directory.Exists(_settingsManager.DataFolder))
						{
							// A missing folder gives null rather than an empty list, so callers
							// must handle null.
							return null;
						}

                        var files = Directory.GetFiles(_settingsManager.DataFolder, "*" + DataFileExtension, SearchOption.TopDirectoryOnly);
                        var newJobs = new List<CommandLineJob>();
                        foreach (var file in files)
						{
							var jobs = XmlSerialization.Get<List<CommandLineJob>>(file);
							foreach (var job in jobs)
							{
								// Stamping the origin lets SaveCommandLineJobs write each job back
								// to the file it was read from.
								job.SourceFile = file;
							}
							newJobs.AddRange(jobs);
						}
						return newJobs;
					}
                    else if (!String.IsNullOrEmpty(_settingsManager.DataFile))
                    {
                        var jobs = XmlSerialization.Get<List<CommandLineJob>>(_settingsManager.DataFile);
                        foreach (var job in jobs)
                        {
                            job.SourceFile = _settingsManager.DataFile;
                        }
                        return jobs;
                    }

                    // Neither setting configured: no jobs and no error.
                    return null;
                }
				catch (Exception e)
				{
					Thread.Sleep(1000);
					ex = e;
				}
			}

			if (ex != null)
			{
				throw ex;
			}
			return null;
		}

		/// <summary>
		/// In folder mode each job is written back to the SourceFile it came from; jobs without one
		/// go to CommandLineJobs.CmdService.xml. Writing into a watched location can trigger the
		/// change event.
		/// </summary>
		public void SaveCommandLineJobs(List<CommandLineJob> data)
        {
            if (!String.IsNullOrEmpty(_settingsManager.DataFolder))
            {
                var defaultFile = Path.Combine(_settingsManager.DataFolder, "CommandLineJobs.CmdService.xml");
                // Paths are grouped case-insensitively, so "A.CmdService.xml" and
                // "a.CmdService.xml" land in one file. Jobs without a source go to the default
                // file.
                var groups = data.GroupBy(job => String.IsNullOrEmpty(job.SourceFile) ? defaultFile : job.SourceFile, StringComparer.OrdinalIgnoreCase).ToList();
                // With no jobs at all, an empty list is still written to the default file. Other
                // files in the folder keep their contents in every case, because only files named
                // by a group are rewritten.
                if (groups.Count == 0)
                {
                    XmlSerialization.Save(new List<CommandLineJob>(), defaultFile);
                }
                foreach (var group in groups)
                {
                    XmlSerialization.Save(group.ToList(), group.Key);
                }
            }
            else if (!String.IsNullOrEmpty(_settingsManager.DataFile))
            {
                XmlSerialization.Save(data, _settingsManager.DataFile);
            }
        }

        private void RaiseCommandLineJobsChanged(object source, EventArgs args)
        {
            _logManager.WriteDebug("DataAccessService.RaiseCommandLineJobsChanged");
            // Copying to a local keeps the null check and the call on the same delegate even if a
            // subscriber leaves in between.
            var handler = _commandLineJobsChanged;
            if (handler != null)
            {
                _logManager.WriteDebug("DataAccessService.RaiseCommandLineJobsChanged handler != null");
                handler(this, args);
            }
        }
	}
}
