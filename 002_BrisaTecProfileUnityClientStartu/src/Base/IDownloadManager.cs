/*
 * A bool existence check and a copy, each taking a destination, a file version and file names; the
 * copy also takes a source and a version.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Startup.Base
{
    interface IDownloadManager
    {
        bool Exists(string destinationPath, string fileVersion, IEnumerable<string> fileNames);
        void Copy(string sourcePath, string destinationPath, string fileVersion, string version, IEnumerable<string> fileNames);
    }
}
