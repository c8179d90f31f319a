using System.Collections.Generic;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public interface ILockManager
    {
        void Lock(List<PuncPackage> packages, out List<Mutex> packageLocks, out List<PuncPackage> lockedPackages, out List<PuncPackage> failedToLockPackages);
        void Unlock(List<PuncPackage> lockedPackages, List<Mutex> packageLocks);
        void Lock(List<string> packageHashes, out List<Mutex> packageLocks, out List<string> lockedPackages, out List<string> failedToLockPackages);
        void Unlock(List<string> packageHashes, List<Mutex> packageLocks);
    }
}
