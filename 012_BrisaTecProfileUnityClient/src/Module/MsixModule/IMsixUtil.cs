/*
 * Declares package operations built on Windows.ApplicationModel and Windows.Management.Deployment
 * types: adding, staging, registering and removing return int codes, while lookups return Package
 * objects, package sequences optionally for one user SID, and user names or PackageUserInformation
 * for a full package name.
 */
using System.Collections.Generic;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace BrisaTec.ProfileUnity.Client.Module.MsixModule
{
    public interface IMsixUtil
    {
        int AddPackage(string packageFileNameAndPath);
        int StagePackage(string packagePath);
        int RegisterPackage(string appxManifest);
        /// <summary>
        /// GetPackage is overloaded: this form takes a user security id and returns an int, while
        /// the next takes a package and publisher name and returns a Package.
        /// </summary>
        int GetPackage(string inputUserSecurityId);
        Package GetPackage(string inputPackageName, string inputPublisherName, bool debug = false);
        IEnumerable<Package> GetPackages(bool debug = false);
        IEnumerable<Package> GetPackagesForUser(string userSID = "", bool debug = false);
        List<string> GetPackageUserNames(string packageFullName);
        List<PackageUserInformation> GetPackageUsers(string packageFullName);
        int RemovePackage(string packageName);
    }
}
