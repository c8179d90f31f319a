using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    public class FileManager : IFileManager
    {
        private readonly ILogManager _logManager;

        public FileManager(ILogManager logManager)
        {
            _logManager = logManager;
        }

        public bool Exists(string fileNameAndPath)
        {
            return File.Exists(fileNameAndPath);
        }

        /// <summary>An existing destination is replaced.</summary>
        [Log(Args = true)]
        public virtual void Move(string sourceFileName, string destinationFileName)
        {
            // Deleting and then moving is two steps. If the move fails, the old destination is
            // already gone.
            if (File.Exists(destinationFileName))
                File.Delete(destinationFileName);
            File.Move(sourceFileName, destinationFileName);
        }

        public void WriteAllText(string fileNameAndPath, string contents)
        {
            File.WriteAllText(fileNameAndPath, contents);
        }

        public string Read(string fileNameAndPath)
        {
            return File.ReadAllText(fileNameAndPath);
        }

        /// <summary>A missing file is no error.</summary>
        [Log(Args = true)]
        public virtual void Delete(string fileNameAndPath)
        {
            if (File.Exists(fileNameAndPath))
                File.Delete(fileNameAndPath);
        }

        /// <summary>Clears read-only, hidden and system first, so those files go too.</summary>
        [Log(Args = true)]
        public virtual void DeletePerm(string fileNameAndPath)
        {
            if (!File.Exists(fileNameAndPath))
                return;
            // Normal clears read-only, hidden and system, so File.Delete does not refuse the file.
            File.SetAttributes(fileNameAndPath, FileAttributes.Normal);
            File.Delete(fileNameAndPath);
        }

        /// <summary>Up to times attempts sleepMs apart; the last failure is logged, not thrown.</summary>
        [Log(Args = true)]
        public virtual void TryDelete(string fileNameAndPath, int sleepMs, int times)
        {
            // With times at 0 or less, nothing is attempted and only the warning is logged. A
            // sleep also follows the last failed attempt.
            for (var i = 0; i < times; i++)
            {
                try
                {
                    DeletePerm(fileNameAndPath);
                    return;
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug("delete of " + fileNameAndPath + " failed (" + ex.Message + "), try " + (i + 1) + " of " + times);
                    Thread.Sleep(sleepMs);
                }
            }
            _logManager.WriteWarning("could not delete " + fileNameAndPath);
        }

        [Log(Args = true)]
        public virtual void Copy(string sourcePath, string destinationPath, IEnumerable<string> fileNames)
        {
            foreach (var fileName in fileNames)
                Copy(sourcePath, destinationPath, fileName, true);
        }

        /// <summary>The destination folder is created when missing.</summary>
        [Log(Args = true)]
        public virtual void Copy(string sourcePath, string destinationPath, string fileName, bool overwrite = false)
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(destinationPath);
            File.Copy(Path.Combine(sourcePath, fileName), Path.Combine(destinationPath, fileName), overwrite);
        }
    }
}
