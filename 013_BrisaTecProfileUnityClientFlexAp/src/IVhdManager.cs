using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public interface IVhdManager
    {
        void CreateChildren(List<PuncPackage> packages, out List<PuncPackage> failedPackages, bool fast, bool elevate, int maxTries, int sleepBetweenTriesMs);
        void DeleteChildren(List<PuncPackage> packages, int maxTries, int sleepBetweenTriesMs);
        void MountChildren(List<PuncPackage> packages, out List<PuncPackage> failedPackages, int flexAppVhdMountTimeoutMs, bool elevate, bool applicationPreservationMode, int maxTries, int sleepBetweenTriesMs);
        void UnmountChildren(List<PuncPackage> packages, bool elevate);
    }
}
