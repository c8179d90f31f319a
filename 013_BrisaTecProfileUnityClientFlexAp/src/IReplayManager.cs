using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public interface IReplayManager
    {
        void ReplayNonJitCut(List<PuncPackage> packages, bool sessionLock, bool elevate, out List<PuncPackage> failedPackages);
        void ReplayJitCut(List<PuncPackage> packages, int sessionId, bool sessionLock, bool elevate, out List<PuncPackage> failedPackages);
        void ReverseNonJitCut(List<PuncPackage> packages, bool elevate);
        void ReverseJitCut(List<PuncPackage> packages, bool elevate);
        void HardReverse();
    }
}
