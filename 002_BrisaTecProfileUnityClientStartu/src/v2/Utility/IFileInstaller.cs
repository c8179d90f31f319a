/*
 * Copies a zip, a named file list or a folder from source to destination, each taking a version,
 * version file name and InstallFlag and returning bool; the two uninstall methods take a
 * destination.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    interface IFileInstaller
    {
        bool InstallZip(string source, string destination, string version, string versionFileName, string zipFileName, InstallFlag installFlag);
        bool InstallFiles(string source, string destination, string version, string versionFileName, List<string> fileNames, InstallFlag installFlag);
        bool InstallFolder(string source, string destination, string version, string versionFileName, InstallFlag installFlag);
        void Uninstall(string destination);
        void UninstallFiles(string destination, List<string> fileNames);
    }
}
