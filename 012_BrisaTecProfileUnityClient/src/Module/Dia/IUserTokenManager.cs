/*
 * Contract to Create and Delete per-package entries and report failures. IsInstalledForUser and
 * IsInstalledOnMachine each return a package list for a given list, and Count returns an int per
 * package.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    interface IUserTokenManager
    {
        void Create(List<Package> packages, out List<Package> failedPackages);
        void Delete(List<Package> packages);
        List<Package> IsInstalledForUser(List<Package> packages);
        List<Package> IsInstalledOnMachine(List<Package> packages);
        int Count(Package package);
    }
}
