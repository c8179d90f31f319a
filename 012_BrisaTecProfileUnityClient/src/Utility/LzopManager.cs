using System;
using System.Diagnostics;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Utility
{
    /// <summary>
    /// Manage Lzo compression/decompression.
    /// </summary>
    internal class LzopManager : ILzopManager
    {
        #region Fields

        private readonly ILogManager _logManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiate a new instance of the LzopManager class using the provided parameters.
        /// </summary>
        /// <param name="logManager">Contains the method the class needs to log messages.</param>
        public LzopManager(ILogManager logManager) => _logManager = logManager;

        #endregion

        #region Methods

        /// <summary>
        /// Decompress a file using Lzo.
        /// </summary>
        /// <param name="sourceFileNameAndPath">Contains the source file name and path.</param>
        /// <param name="destinationFileNameAndPath">Contains the destination file name and path.</param>
        [Log]
        public virtual void Decompress(string sourceFileNameAndPath, string destinationFileNameAndPath)
        {
            // -f lets lzop overwrite an existing destination file and -d selects decompression.
            // Both paths are quoted so that paths containing spaces reach the tool as single
            // arguments.
            string arguments = $"-f -d \"{sourceFileNameAndPath}\" -o \"{destinationFileNameAndPath}\"";

            // The full command line is logged at debug level so a failed run can be repeated by
            // hand.
            _logManager.WriteDebug("lzop.exe " + arguments);

            // No directory is given for lzop.exe, so the system's normal executable search decides
            // which copy runs.
            Process process = new Process
                              {
                                  StartInfo =
                                  {
                                      UseShellExecute = false,
                                      RedirectStandardOutput = true,
                                      RedirectStandardError = true,
                                      RedirectStandardInput = true,
                                      CreateNoWindow = true,

                                      FileName = "lzop.exe",
                                      Arguments = arguments
                                  }
                              };

            process.Start();

            // Standard error is read to the end before waiting, so the call blocks until the tool
            // closes that stream.
            string errorOutput = process.StandardError.ReadToEnd();
            process.WaitForExit();
            int exitCode = process.ExitCode;

            // Any text on standard error is treated as failure even when the exit code is 0. It is
            // checked before the exit code so that the exception carries the tool's own message.
            if (!String.IsNullOrEmpty(errorOutput))
                throw new Exception(errorOutput);
            if (exitCode != 0)
                throw new Exception("exitcode:" + exitCode);
        }


        /// <summary>
        /// Compresses a file using Lzo.
        /// </summary>
        /// <param name="sourceFileNameAndPath">Contains the source file name and path.</param>
        /// <param name="destinationFileNameAndPath">Contains the destination file name and path.</param>
        [Log]
        public virtual void Compress(string sourceFileNameAndPath, string destinationFileNameAndPath)
        {
            // Without -d, lzop compresses the source into the destination named after -o. -f again
            // allows an existing destination to be overwritten.
            string arguments = $"-f \"{sourceFileNameAndPath}\" -o\"{destinationFileNameAndPath}\"";

            _logManager.WriteDebug("lzop.exe " + arguments);

            Process process = new Process
                              {
                                  StartInfo =
                                  {
                                      UseShellExecute = false,
                                      RedirectStandardOutput = true,
                                      RedirectStandardError = true,
                                      RedirectStandardInput = true,
                                      CreateNoWindow = true,

                                      FileName = "lzop.exe",
                                      Arguments = arguments
                                  }
                              };

            process.Start();

            // Same order as in Decompress: read standard error, then wait, then take the exit
            // code.
            string errorOutput = process.StandardError.ReadToEnd();
            process.WaitForExit();
            int exitCode = process.ExitCode;

            // Error text takes precedence over a non-zero exit code, so callers see the tool's
            // message when there is one.
            if (!String.IsNullOrEmpty(errorOutput))
                throw new Exception(errorOutput);
            if (exitCode != 0)
                throw new Exception("exitcode:" + exitCode);
        }

        #endregion
    }
}
