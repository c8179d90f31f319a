/*
 * Declares single-file operations by path: existence, move, text write and read, several deletion
 * variants, and copying.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    public interface IFileManager
    {
        bool Exists(string fileNameAndPath);
        void Move(string sourceFileName, string destinationFileName);
        void WriteAllText(string fileNameAndPath, string contents);
        string Read(string fileNameAndPath);
        void Delete(string fileNameAndPath);
        void DeletePerm(string fileNameAndPath);
        /// <summary>
        /// Takes a sleep in milliseconds and a repeat count, like the directory manager's
        /// TryDeleteFiles.
        /// </summary>
        void TryDelete(string fileNameAndPath, int sleepMs, int times);
		void Copy(string sourcePath, string destinationPath, IEnumerable<string> fileNames);
        /// <summary>
        /// overwrite is false when omitted.
        /// </summary>
        void Copy(string sourcePath, string destinationPath, string fileName, bool overwrite = false);
    }
}
