/*
 * Handles every logoff virtual-disk job recorded for a user. It fetches the matching jobs, passes
 * each one to the detach component with the session's token and environment block, then removes
 * the user's temp-disk folder if no files remain in it. A failure in one job is logged, and the
 * loop continues with the next. The _inProgress flag stays true for the whole run and is cleared
 * in a finally block; InProgress exposes it to callers.
 */
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using System;
using BrisaTec.ProfileUnity.Client.CmdService.Service;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    /// <summary>
    /// This extra runs when an agent event is recieved that a user is logging off.
    /// </summary>
    internal class DetachVirtualDisks : IDetachVirtualDisks
    {
        private readonly IDetachVirtualDiskV2 _detachVirtualDisk;
        private readonly IJobManager _jobManager;
        private readonly ILogManager _logManager;

        /// <summary>
        /// Set on entry to Run and cleared in its finally block. It reads false again even when Run
        /// throws, for example when fetching the jobs fails.
        /// </summary>
        private bool _inProgress;

        public DetachVirtualDisks(IDetachVirtualDiskV2 detachVirtualDisk, IJobManager jobManager, ILogManager logManager)
        {
            _jobManager       = jobManager;
            _detachVirtualDisk = detachVirtualDisk;
            _logManager = logManager;
        }

        public bool InProgress()
        {
            return _inProgress;
        }

        [LogAttribute(Args = true)]
        public virtual void Run(int sessionId, string userName, IntPtr userToken, IntPtr environmentBlock)
        {
            try
            {
                _logManager.WriteDebug("setting DetachVirtualDisks.InProgress = true");
                _inProgress = true;

                // get all jobs we have for this user with this eventType
                var matchingJobs = _jobManager.GetJobs(EventType.SessionLogoff, JobType.VirtualDisk,
                    userName);

                // GetJobs is outside every inner try. If it fails, all detaches and the folder
                // cleanup are skipped, and the exception leaves Run after the finally block.
                _logManager.WriteDebug($"setting DetachVirtualDisks.matchingJobs.Count = {matchingJobs.Count}");

                foreach (var job in matchingJobs)
                {
                    try
                    {
                            // The third argument is always true. This method's sessionId and
                            // userName are not passed on; each job supplies its own SID, paths and
                            // source file.
                            _detachVirtualDisk.Run(
                                userToken,
                                environmentBlock,
                                true,
                                job.Sid,
                                job.MountPath,
                                job.ParentPath,
                                job.ChildPath, 
                                job.CloudPath,
                                job.SourceFile);
                    }
                    catch (Exception e)
                    {
                        _logManager.WriteError("an error occured running DetachVirtualDisk");
                        _logManager.WriteError(e);
                    }
                }

                //
                // delete all paths from %systemroot%\temp\ProfileUnity-TempDisks\
                //
                try
                {
                    // the following reproduce's the latest vhd.exe behavior. Because some vhds could fail to unmount 
                    // the entire folder was being removed, including files from other sessions that may still be active.
                    var userRootPath = Environment.ExpandEnvironmentVariables("%systemroot%\\temp\\ProfileUnity-TempDisks\\" + userName);

                    // The folder is deleted recursively only when the search through all
                    // subfolders finds no files. For example, one leftover disk file anywhere
                    // beneath it keeps the whole folder, and that file is listed in the log.
                    if (System.IO.Directory.Exists(userRootPath))
                    {
                        var files = System.IO.Directory.GetFiles(userRootPath, "*", System.IO.SearchOption.AllDirectories);

                        if (files.Length == 0)
                        {
                            _logManager.WriteDebug("deleteing '" + userRootPath + "'");
                            System.IO.Directory.Delete(userRootPath, true);
                        }
                        else
                        {
                            _logManager.WriteDebug($"will not delete path '" + userRootPath + "', still has files:");
                            foreach (var file in files)
                            {
                                _logManager.WriteDebug($"   " + file);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _logManager.WriteError("an error occured running delete ProfileUnity-TempDisks\\%username%");
                    _logManager.WriteError(e);
                }
            }
            finally
            {
                _logManager.WriteDebug("setting DetachVirtualDisks.InProgress = false");
                _inProgress = false;
            }
        }
    }
}
