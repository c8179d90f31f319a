/*
 * Contract with JitCut and NonJitCut forms of replay and reverse over a package list. Both replays
 * take a sessionLock flag and report failed packages through an out list; only the JitCut replay
 * takes a session id.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    interface IReplayManager
    {
        void ReplayJitCut(List<Package> packages, int sessionId, bool sessionLock, out List<Package> failedPackages);
        void ReplayNonJitCut(List<Package> packages, bool sessionLock, out List<Package> failedPackages);
        void ReverseJitCut(List<Package> packages);
        void ReverseNonJitCut(List<Package> packages);
    }
}
