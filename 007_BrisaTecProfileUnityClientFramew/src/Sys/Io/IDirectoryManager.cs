/*
 * Declares directory operations: existence checks, creation, deletion of the directory, its files
 * or its subfolders, access rules for a list of users, file listing with an optional pattern, and
 * UNC or network-drive checks.
 */
using System.Security.AccessControl;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    public interface IDirectoryManager
    {
        string GetCurrentDirectory();
        bool Exists(string directoryPath);
        void CreateDirectory(string path);
        void Delete(string path, bool recursive);
        void SetDirectorySecurity(string path, FileSystemRights fileSystemRights, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, params string[] users);
        void DeleteFiles(string path);
        void Purge(string path);
	    /// <summary>
	    /// Unlike DeleteFiles, this takes a sleep in milliseconds and a repeat count.
	    /// </summary>
	    void TryDeleteFiles(string path, int sleepMs, int times);
		void DeleteSubFolders(string path);

        string[] GetFiles(string path);
        string[] GetFiles(string path, string searchPattern);

        bool IsUnc(string path);
        bool IsNetworkDrive(string path);
    }
}
