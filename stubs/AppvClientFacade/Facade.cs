// Stand-in for the App-V client facade (Microsoft.AppV.AppvClientFacade in
// Microsoft.AppV.AppvClientComConsumer.dll, a Windows component): the client's package catalogue is
// kept in memory for the life of the process. A package is a file (.appv); its ids come from its
// full path. Only the members the App-V helper calls are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.AppV.AppvClientFacade
{
    public enum PublishScope { USER = 0, GLOBAL = 1 }

    public enum CatalogEnumerationFlags { CATALOG_ENUMERATION_FLAGS_NONE = 0, CATALOG_ENUMERATION_FLAGS_ENUMERATE_ALL = 1 }

    public class ClientException : Exception
    {
        public ClientException(string message, int hResult) : base(message) { HResult = hResult; }
    }

    public class AppvClientApplicationImpl
    {
        public string Name { get; private set; }
        public Guid PackageId { get; private set; }

        /// <summary>One application a package: published ones, or all added ones with ENUMERATE_ALL.</summary>
        public static IEnumerable<AppvClientApplicationImpl> GetApplications(CatalogEnumerationFlags flags)
        {
            return AppvClientPackageImpl.GetPackages(flags)
                .Select(p => new AppvClientApplicationImpl { Name = System.IO.Path.GetFileNameWithoutExtension(p.Path), PackageId = p.PackageId });
        }
    }

    public class AppvClientPackageImpl
    {
        private const int NotFound = unchecked((int)0x80070002);
        private static readonly List<AppvClientPackageImpl> Catalogue = new List<AppvClientPackageImpl>();

        public string Path { get; private set; }
        public Guid PackageId { get; private set; }
        public Guid VersionId { get; private set; }
        public bool IsPublishedToUser { get; private set; }
        public bool IsPublishedGlobally { get; private set; }
        public string UserConfigurationPath { get; private set; }
        public bool InUseByCurrentUser { get; private set; }

        /// <summary>The package in the file at path (added or not); the file must exist.</summary>
        public AppvClientPackageImpl(string path)
        {
            if (!System.IO.File.Exists(path)) throw new ClientException($"package '{path}' not found", NotFound);
            var known = Find(path);
            Path = System.IO.Path.GetFullPath(path);
            PackageId = known?.PackageId ?? IdOf("package:" + Path);
            VersionId = known?.VersionId ?? IdOf("version:" + Path);
        }

        /// <summary>An added package by its ids.</summary>
        public AppvClientPackageImpl(Guid packageId, Guid versionId)
        {
            var known = Catalogue.FirstOrDefault(p => p.PackageId == packageId && p.VersionId == versionId)
                        ?? throw new ClientException($"package {packageId} {versionId} not found", NotFound);
            Path = known.Path;
            PackageId = packageId;
            VersionId = versionId;
        }

        public static IEnumerable<AppvClientPackageImpl> GetPackages(CatalogEnumerationFlags flags)
        {
            return Catalogue.Where(p => flags == CatalogEnumerationFlags.CATALOG_ENUMERATION_FLAGS_ENUMERATE_ALL || p.IsPublishedToUser || p.IsPublishedGlobally).ToList();
        }

        public void Add(string path, string policy)
        {
            if (Find(path) == null) Catalogue.Add(this);
        }

        public void Publish(PublishScope scope, string policy, string userConfigurationPath)
        {
            var package = Added();
            if (scope == PublishScope.GLOBAL) package.IsPublishedGlobally = true;
            else package.IsPublishedToUser = true;
            package.UserConfigurationPath = userConfigurationPath;
            Copy(package);
        }

        public void Unpublish(PublishScope scope, string policy)
        {
            var package = Added();
            if (scope == PublishScope.GLOBAL) package.IsPublishedGlobally = false;
            else package.IsPublishedToUser = false;
            Copy(package);
        }

        public void Stop(bool force)
        {
            Added().InUseByCurrentUser = InUseByCurrentUser = false;
        }

        public void Remove()
        {
            Catalogue.Remove(Added());
        }

        public void Remove(bool force)
        {
            Remove();
        }

        public override string ToString() => $"{Path} {PackageId} {VersionId} user={IsPublishedToUser} global={IsPublishedGlobally}";

        private AppvClientPackageImpl Added() =>
            Catalogue.FirstOrDefault(p => p.PackageId == PackageId && p.VersionId == VersionId)
            ?? throw new ClientException($"package '{Path}' is not added", NotFound);

        private void Copy(AppvClientPackageImpl package)
        {
            IsPublishedToUser = package.IsPublishedToUser;
            IsPublishedGlobally = package.IsPublishedGlobally;
            UserConfigurationPath = package.UserConfigurationPath;
        }

        private static AppvClientPackageImpl Find(string path) =>
            Catalogue.FirstOrDefault(p => string.Equals(p.Path, System.IO.Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));

        private static Guid IdOf(string text)
        {
            using (var md5 = MD5.Create()) return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }
}
