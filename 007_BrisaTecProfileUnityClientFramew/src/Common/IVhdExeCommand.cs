/*
 * Declares creation, mounting, unmounting and merging of disk image files, plus two configuration
 * calls. Several operations come in pairs: one overload carries them out, and a sibling with out
 * parameters hands back an exe and args pair instead, so the caller can launch the program itself.
 * Paths are passed as strings.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface IVhdExeCommand
    {
        void Create(string vhdFileNameAndPath, int sizeInGb, bool compress, bool fixedFormat, string vhdMountPath = null, string workingDirectory = null);
        /// <summary>
        /// elevate defaults to false, so callers must ask for raised rights explicitly.
        /// </summary>
        void CreateChild(string parentVhdFileNameAndPath, string childVhdFileNameAndPath, bool elevate = false);

        void Mount(string vhdFileNameAndPath, string vhdMountPath, string workingDirectory = null, bool readOnly = false);
        /// <summary>
        /// Unlike the first overload, this one has no optional parameters, so a timeout in
        /// milliseconds, systemFlag and elevate must all be supplied.
        /// </summary>
        void Mount(string vhdFileNameAndPath, string vhdMountPath, int timeOutInMs, bool systemFlag, bool elevate);
        /// <summary>
        /// The only Mount that takes several files and returns a list of strings; every file in the
        /// batch shares one mount path and one systemFlag.
        /// </summary>
        List<string> Mount(List<string> vhdFileNameAndPaths, string vhdMountPath, bool systemFlag);

        void Unmount(string vhdFileNameAndPath, bool ignoreErrors, string workingDirectory = null, string runAs = null, bool elevate = false);
        /// <summary>
        /// Same inputs as the overload above, but with no defaults; it fills exe and args through
        /// out parameters.
        /// </summary>
        void Unmount(string vhdFileNameAndPath, bool ignoreErrors, string workingDirectory, string runAs, bool elevate, out string exe, out string args);

        /// <summary>
        /// Returns an int, unlike its sibling, and takes ignoreErrors, which the out-parameter form
        /// does not.
        /// </summary>
        int Merge(string childVhdFileNameAndPath, bool deleteChild, bool ignoreErrors);
        void Merge(string childVhdFileNameAndPath, bool deleteChild, out string exe, out string args);

        /// <summary>
        /// flexappEnabled is a nullable bool, so it has three states: true, false, and null.
        /// </summary>
        void SetConfigXml(string redirectPath, bool? flexappEnabled);

        /// <summary>
        /// Takes its timeout in milliseconds, matching the int timeout of the second Mount
        /// overload.
        /// </summary>
        void FlexDisk(int timeOutMs);
    }
}
