/*
 * Starts the process described by a Command with all three standard streams redirected and with no
 * shell or window. It then takes one of two paths, chosen by LogOutput. With logging on, stdout
 * and stderr lines arrive on event callbacks. They are echoed to the Command's writers, appended
 * to buffers, and the collected text is returned. On either path, Async skips the wait, so the
 * returned CommandOutput then has a null exit code.
 */
using System.Diagnostics;
using System.Text;

namespace build_common
{
    class CommandRunner
    {
        internal static CommandOutput Run(Command command)
        {
            if (command.LogInput)
            {
                command.Log?.WriteLine("filename  : " + command.FileName);
                command.Log?.WriteLine("arguments : " + command.Arguments);
            }

            // UseShellExecute has to be false for stream redirection to be allowed, so FileName is
            // started as a program rather than opened through a file association.
            var startInfo = new ProcessStartInfo
            {
                FileName = command.FileName,
                Arguments = command.Arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };

            // A null or empty WorkingDirectory leaves the child in this process's current
            // directory.
            if (!string.IsNullOrEmpty(command.WorkingDirectory)) startInfo.WorkingDirectory = command.WorkingDirectory;

            if (command.LogOutput)
            {
                // Each stream gets its own lock, so stdout and stderr callbacks can run at the
                // same time while each StringBuilder, which is not thread-safe, has one writer at
                // a time.
                object localOutputLock = new object();
                object localErrorLock = new object();
                var output = new StringBuilder();
                var error = new StringBuilder();

                // Stays null for async runs, since the process may still be running. The process
                // is not disposed then, so its output keeps reaching the log.
                int? exitCode = null;
                var process = new Process
                {
                    StartInfo = startInfo
                };
                {
                    // Data is null on the end-of-stream event, so one extra empty line is written
                    // and appended when the stream closes.
                    process.OutputDataReceived += (sender, args) =>
                    {
                        lock (localOutputLock)
                        {
                            command.Log?.WriteLine(args.Data);
                            output.AppendLine(args.Data);
                        }
                    };
                    process.ErrorDataReceived += (sender, args) =>
                    {
                        lock (localErrorLock)
                        {
                            command.ErrorLog?.WriteLine(args.Data);
                            error.AppendLine(args.Data);
                        }
                    };
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    if (!command.Async)
                    {
                        // Parameterless WaitForExit also waits for the asynchronous readers to
                        // reach end of stream, so both buffers are complete before they are read
                        // below.
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                        command.Log?.WriteLine($"exitCode : {exitCode}");
                        process.Dispose();
                    }
                }

                // Takes both locks to read the buffers without racing an in-flight callback; for
                // async runs this yields only the output received so far.
                lock (localOutputLock)
                {
                    lock (localErrorLock)
                    {
                        return new CommandOutput(exitCode, output.ToString(), error.ToString());
                    }
                }
            }
            // Output is redirected but not kept here. Synchronous runs drain and discard it, and
            // close stdin, so the child cannot stall on a full pipe or on input.
            using (var process = new Process
            {
                StartInfo = startInfo
            })
            {
                process.Start();

                if (!command.Async)
                {
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.StandardInput.Close();
                    process.WaitForExit();
                    return new CommandOutput(process.ExitCode, null, null);
                }

                // The using block disposes the Process object but does not end the child, which
                // keeps running.
                return new CommandOutput(null, null, null);
            }
        }
    }
}
