/*
 * Contract for package locks: Lock fills out lists of Mutex objects, locked packages and failed
 * packages, and Unlock takes the locked list and those mutexes back.
 */
using System.Collections.Generic;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    interface ILockManager
    {
        void Lock(List<Package> packages, out List<Mutex> packageLocks, out List<Package> lockedPackages, out List<Package> failedToLockPackages);
        void Unlock(List<Package> lockedPackages, List<Mutex> packageLocks);
    }
}
