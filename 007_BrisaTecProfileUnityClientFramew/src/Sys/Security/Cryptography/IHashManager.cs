/*
 * Declares hashing of strings, files, streams, file lists and directories into strings or
 * HashDirectoryData, and writing that data to a file or reading it back.
 */
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography
{
    public interface IHashManager
    {
        string HashString(string input);
        string HashFile(string fileNameAndPath);
        string HashFile(Stream inputFileStream);
	    string HashFiles(List<string> files);
	    string HashFilesAndRemoveFilesWithErrors(List<string> files, out Dictionary<string, List<string>> removedFiles);
	    HashDirectoryData HashDirectory(string path);

        void Write(HashDirectoryData hashDirectoryData, string hashFileNameAndPath);
        HashDirectoryData Read(string hashFileNameAndPath);
    }
}
