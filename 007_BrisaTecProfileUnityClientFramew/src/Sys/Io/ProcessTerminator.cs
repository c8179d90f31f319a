/*
 * Ends and watches Windows processes in two ways: through a Process handle held in memory, and by
 * process ID alone, by running taskkill.exe as a child process and polling the process table.
 * TryTaskKill builds the taskkill arguments and hands them to ExecuteTaskKill, which runs the tool
 * with a bounded wait and returns its exit code and output. TryTaskKill then decides success from
 * the exit code or from the output text. WaitForExitByPid calls IsAliveByPid repeatedly until the
 * process is gone or the time runs out. The class holds no instance state; the two constants set
 * the taskkill wait and the polling step.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;

    using BrisaTec.ProfileUnity.Client.Framework.Logging;

    /// <summary>
    /// Production implementation of <see cref="IProcessTerminator"/>: delegates to
    /// <see cref="System.Diagnostics.Process"/> for in-memory Kill, and shells out to
    /// the built-in <c>taskkill.exe</c> for cross-process force-kill.
    /// </summary>
    internal class ProcessTerminator : IProcessTerminator
    {
        /// <summary>
        /// Upper bound, in milliseconds, that TryTaskKill gives taskkill to finish before ending it
        /// and reporting a timeout.
        /// </summary>
        private const int KillTimeoutMs = 5000;

        /// <summary>
        /// Polling step in milliseconds; with a 1000 ms timeout, WaitForExitByPid checks ten times
        /// in the loop plus once after it.
        /// </summary>
        private const int PollIntervalMs = 100;

        /// <inheritdoc />
        public bool HasExited(Process process)
        {
            return process.HasExited;
        }

        /// <inheritdoc />
        public void Kill(Process process)
        {
            process.Kill();
        }

        /// <summary>
        /// Blocks until the process exits or the timeout elapses.
        /// Wraps <see cref="Process.WaitForExit(int)"/>; on timeout the process is
        /// refreshed and <c>HasExited</c> is returned. Any exception yields false.
        /// </summary>
        /// <inheritdoc />
        public bool WaitForExit(Process process, int timeoutMs)
        {
            try
            {
                if (process.WaitForExit(timeoutMs))
                {
                    return true;
                }

                // WaitForExit returned false, so the handle's cached state is refreshed before
                // HasExited is read again, catching an exit that lands right at the deadline.
                process.Refresh();
                return process.HasExited;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs taskkill.exe hidden with the given arguments, waits up to timeoutMs, and returns
        /// the exit code and the captured output; being virtual, a subclass can replace the real
        /// tool run.
        /// </summary>
        internal virtual TaskKillOutcome ExecuteTaskKill(string args, int timeoutMs)
        {
            using (Process p = new Process())
            {
                p.StartInfo.FileName = "taskkill.exe";
                p.StartInfo.Arguments = args;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                p.Start();

                // Both streams are read asynchronously before the wait, so a full pipe buffer
                // cannot block the child while WaitForExit waits on it.
                Task<string> stdoutTask = p.StandardOutput.ReadToEndAsync();
                Task<string> stderrTask = p.StandardError.ReadToEndAsync();

                if (!p.WaitForExit(timeoutMs))
                {
                    try
                    {
                        // On timeout the hung taskkill is itself ended, and any failure to kill it
                        // is ignored; the outcome then carries only TimedOut, with exit code and
                        // output left at their defaults.
                        p.Kill();
                    }
                    catch
                    {
                    }

                    return new TaskKillOutcome { TimedOut = true };
                }

                // Result blocks until each read task finishes, which happens once the exited
                // child's streams close.
                return new TaskKillOutcome
                {
                    ExitCode = p.ExitCode,
                    StandardOutput = stdoutTask.Result,
                    StandardError = stderrTask.Result,
                };
            }
        }

        /// <summary>
        /// Shells out to the built-in Windows <c>taskkill</c> utility as a last-resort
        /// force kill, optionally including the process tree.
        /// Best-effort: returns false on any failure.
        /// </summary>
        /// <inheritdoc />
        public bool TryTaskKill(int processId, bool includeTree, ILogManager optionalLogManager)
        {
            // /F forces termination and /T also ends the child processes; for PID 1234 with
            // includeTree set, the arguments are "/F /T /PID 1234".
            string args = includeTree
                ? string.Format("/F /T /PID {0}", processId)
                : string.Format("/F /PID {0}", processId);

            try
            {
                TaskKillOutcome outcome = this.ExecuteTaskKill(args, KillTimeoutMs);

                if (outcome.TimedOut)
                {
                    if (optionalLogManager != null)
                    {
                        optionalLogManager.WriteWarning(string.Format("      taskkill timed out after {0}ms for PID {1}", KillTimeoutMs, processId), Array.Empty<object>());
                    }

                    return false;
                }

                if (optionalLogManager != null)
                {
                    optionalLogManager.WriteDebug("      taskkill args: " + args, Array.Empty<object>());
                    optionalLogManager.WriteDebug(string.Format("      taskkill ec  : {0}", outcome.ExitCode), Array.Empty<object>());

                    if (!string.IsNullOrWhiteSpace(outcome.StandardOutput))
                    {
                        optionalLogManager.WriteDebug("      taskkill out : " + outcome.StandardOutput.Trim(), Array.Empty<object>());
                    }

                    if (!string.IsNullOrWhiteSpace(outcome.StandardError))
                    {
                        optionalLogManager.WriteDebug("      taskkill err : " + outcome.StandardError.Trim(), Array.Empty<object>());
                    }
                }

                if (outcome.ExitCode == 0)
                {
                    return true;
                }

                // A nonzero exit whose output says the process was not found or has no running
                // instance still counts as success, because the target is already gone;
                // lowercasing makes the match ignore case.
                string combined = (outcome.StandardOutput + " " + outcome.StandardError).ToLowerInvariant();
                if (combined.Contains("not found") || combined.Contains("no running instance"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (optionalLogManager != null)
                {
                    optionalLogManager.WriteWarning(string.Format("      taskkill failed for PID {0}: {1}", processId, ex.Message), Array.Empty<object>());
                }
            }

            // Reached after an exception or after a nonzero exit with unrecognised output.
            return false;
        }

        /// <inheritdoc />
        public bool WaitForExitByPid(int processId, int timeoutMs)
        {
            // The check runs before each sleep, so a process that is already gone returns at once
            // without any wait.
            for (int elapsed = 0; elapsed < timeoutMs; elapsed += PollIntervalMs)
            {
                if (!this.IsAliveByPid(processId))
                {
                    return true;
                }

                Thread.Sleep(PollIntervalMs);
            }

            // One last check after the loop covers the final interval.
            return !this.IsAliveByPid(processId);
        }

        /// <inheritdoc />
        public bool IsAliveByPid(int processId)
        {
            try
            {
                using (Process p = Process.GetProcessById(processId))
                {
                    return !p.HasExited;
                }
            }
            catch (ArgumentException)
            {
                // GetProcessById throws ArgumentException when no process has that ID, which
                // counts as not alive.
                return false;
            }
            catch
            {
                // Any other exception reports the process as alive, so WaitForExitByPid keeps
                // waiting instead of returning early.
                return true;
            }
        }
    }
}
