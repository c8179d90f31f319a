// Stand-in for the WinRT package deployment API (Windows.Foundation async operations,
// Windows.ApplicationModel.Package, Windows.Management.Deployment.PackageManager), as 012's
// MsixUtil calls it. Packages are not installed into the system: the package manager reads each
// package's identity from its AppxManifest.xml (inside the .msix/.appx zip, in a staged folder,
// or the manifest file itself) and keeps the user's package list in
// %LOCALAPPDATA%\WinRT-standin\packages.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started = 0, Completed = 1, Canceled = 2, Error = 3 }

    public delegate void AsyncOperationWithProgressCompletedHandler<TResult, TProgress>(IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
        AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed { get; set; }
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        TResult GetResults();
    }

    internal class AsyncOperation<TResult, TProgress> : IAsyncOperationWithProgress<TResult, TProgress>
    {
        private readonly object _lock = new object();
        private AsyncOperationWithProgressCompletedHandler<TResult, TProgress> _completed;
        private TResult _result;

        // A failed operation's result is made from its error, as WinRT's result carries the error text.
        internal AsyncOperation(Func<TResult> work, Func<Exception, TResult> failed)
        {
            Task.Run(() =>
            {
                AsyncOperationWithProgressCompletedHandler<TResult, TProgress> handler;
                try
                {
                    _result = work();
                    Finish(AsyncStatus.Completed, null, out handler);
                }
                catch (Exception ex)
                {
                    _result = failed(ex);
                    Finish(AsyncStatus.Error, ex, out handler);
                }
                handler?.Invoke(this, Status);
            });
        }

        private void Finish(AsyncStatus status, Exception error, out AsyncOperationWithProgressCompletedHandler<TResult, TProgress> handler)
        {
            lock (_lock)
            {
                ErrorCode = error;
                Status = status;
                handler = _completed;
            }
        }

        // As in WinRT, a handler set after the operation finished is called at once.
        public AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed
        {
            get { return _completed; }
            // WinRT throws when Completed is assigned a second time, but this setter replaces the
            // handler instead.
            set
            {
                bool done;
                lock (_lock)
                {
                    _completed = value;
                    done = Status != AsyncStatus.Started;
                }
                if (done) value?.Invoke(this, Status);
            }
        }

        public AsyncStatus Status { get; private set; }
        public Exception ErrorCode { get; private set; }
        public TResult GetResults() { return _result; }
    }
}

namespace Windows.System
{
    public enum ProcessorArchitecture { X86 = 0, Arm = 5, X64 = 9, Neutral = 11, Arm64 = 12, Unknown = 65535 }
}

namespace Windows.Storage
{
    public class StorageFolder
    {
        public StorageFolder(string path) { Path = path; }
        public string Path { get; }
    }
}

namespace Windows.ApplicationModel
{
    public class PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public class PackageId
    {
        public string Name { get; internal set; }
        public string Publisher { get; internal set; }
        public string PublisherId { get; internal set; }
        public Windows.System.ProcessorArchitecture Architecture { get; internal set; }
        public PackageVersion Version { get; internal set; }
        /// <summary>
        /// The resource id between the double underscore is always empty here, while WinRT puts the
        /// manifest's ResourceId there when one is given.
        /// </summary>
        public string FullName { get { return $"{Name}_{Version.Major}.{Version.Minor}.{Version.Build}.{Version.Revision}_{Architecture.ToString().ToLowerInvariant()}__{PublisherId}"; } }
    }

    public class Package
    {
        public PackageId Id { get; internal set; }
        public Windows.Storage.StorageFolder InstalledLocation { get; internal set; }
        public bool IsFramework { get; internal set; }
        internal string UserSecurityId { get; set; }
    }
}

namespace Windows.Management.Deployment
{
    [Flags]
    public enum DeploymentOptions { None = 0, ForceApplicationShutdown = 1, DevelopmentMode = 2, InstallAllResources = 32, StageInPlace = 4194304 }

    public class DeploymentProgress
    {
        public uint percentage;
    }

    public class DeploymentResult
    {
        public string ErrorText { get; internal set; }
        public Guid ActivityId { get; internal set; }
    }

    public class PackageUserInformation
    {
        public string UserSecurityId { get; internal set; }
    }

    public class PackageManager
    {
        private static readonly object FileLock = new object();

        private static string StoreFile
        {
            get { return global::System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WinRT-standin", "packages.txt"); }
        }

        private static string CurrentSid
        {
            get { try { return WindowsIdentity.GetCurrent().User?.Value ?? Environment.UserName; } catch (Exception) { return Environment.UserName; } }
        }

        /// <summary>
        /// The dependency URIs and deployment options are ignored, unlike in WinRT, which installs
        /// the dependencies and applies the options.
        /// </summary>
        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> AddPackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
        {
            return Deploy(packageUri);
        }

        /// <summary>
        /// Unlike WinRT, which stages a package without registering it for any user, this stub also
        /// lists it for the current user, so FindPackagesForUser returns it.
        /// </summary>
        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> StagePackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
        {
            return Deploy(packageUri);
        }

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> RegisterPackageAsync(Uri manifestUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
        {
            return Deploy(manifestUri);
        }

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> RemovePackageAsync(string packageFullName)
        {
            return new AsyncOperation<DeploymentResult, DeploymentProgress>(() =>
            {
                lock (FileLock)
                {
                    var packages = Load();
                    var removed = packages.RemoveAll(x => x.Id.FullName == packageFullName && x.UserSecurityId == CurrentSid);
                    if (removed == 0) throw new InvalidOperationException("package " + packageFullName + " is not installed");
                    Save(packages);
                }
                return new DeploymentResult { ErrorText = "" };
            }, ex => new DeploymentResult { ErrorText = ex.Message });
        }

        /// <summary>
        /// WinRT lets only an elevated caller list the packages of all users, but this stub has no
        /// such check.
        /// </summary>
        public IEnumerable<Package> FindPackages()
        {
            return Load().GroupBy(x => x.Id.FullName).Select(x => x.First());
        }

        public IEnumerable<Package> FindPackages(string packageName, string packagePublisher)
        {
            return FindPackages().Where(x => x.Id.Name == packageName && x.Id.Publisher == packagePublisher);
        }

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            var sid = string.IsNullOrEmpty(userSecurityId) ? CurrentSid : userSecurityId;
            return Load().Where(x => x.UserSecurityId == sid);
        }

        public IEnumerable<PackageUserInformation> FindUsers(string packageFullName)
        {
            return Load().Where(x => x.Id.FullName == packageFullName).Select(x => new PackageUserInformation { UserSecurityId = x.UserSecurityId });
        }

        private IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> Deploy(Uri uri)
        {
            return new AsyncOperation<DeploymentResult, DeploymentProgress>(() =>
            {
                var path = uri.LocalPath;
                var package = ReadManifest(path);
                package.UserSecurityId = CurrentSid;
                lock (FileLock)
                {
                    var packages = Load();
                    packages.RemoveAll(x => x.Id.FullName == package.Id.FullName && x.UserSecurityId == package.UserSecurityId);
                    packages.Add(package);
                    Save(packages);
                }
                return new DeploymentResult { ErrorText = "" };
            }, ex => new DeploymentResult { ErrorText = ex.Message });
        }

        private static Package ReadManifest(string path)
        {
            XDocument manifest;
            string location;
            if (Directory.Exists(path))
            {
                location = path;
                manifest = XDocument.Load(global::System.IO.Path.Combine(path, "AppxManifest.xml"));
            }
            else if (path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                location = global::System.IO.Path.GetDirectoryName(path);
                manifest = XDocument.Load(path);
            }
            else
            {
                location = path;
                using (var zip = ZipFile.OpenRead(path))
                {
                    var entry = zip.GetEntry("AppxManifest.xml") ?? throw new InvalidDataException("no AppxManifest.xml in " + path);
                    using (var stream = entry.Open()) manifest = XDocument.Load(stream);
                }
            }

            var identity = manifest.Root.Elements().First(x => x.Name.LocalName == "Identity");
            var version = (string)identity.Attribute("Version") ?? "0.0.0.0";
            var parts = version.Split('.').Select(x => ushort.Parse(x)).Concat(new ushort[4]).Take(4).ToArray();
            var publisher = (string)identity.Attribute("Publisher") ?? "";
            var isFramework = manifest.Descendants().Any(x => x.Name.LocalName == "Framework" && x.Value.Trim() == "true");
            return new Package
            {
                Id = new PackageId
                {
                    Name = (string)identity.Attribute("Name"),
                    Publisher = publisher,
                    PublisherId = PublisherId(publisher),
                    Architecture = Arch((string)identity.Attribute("ProcessorArchitecture")),
                    Version = new PackageVersion { Major = parts[0], Minor = parts[1], Build = parts[2], Revision = parts[3] }
                },
                InstalledLocation = new Windows.Storage.StorageFolder(location),
                IsFramework = isFramework
            };
        }

        private static Windows.System.ProcessorArchitecture Arch(string name)
        {
            Windows.System.ProcessorArchitecture result;
            return Enum.TryParse(name ?? "neutral", true, out result) ? result : Windows.System.ProcessorArchitecture.Unknown;
        }

        // A short stable id of the publisher (the real one is a base32 hash; this stand-in only
        // needs the same publisher to give the same id).
        private static string PublisherId(string publisher)
        {
            using (var sha = global::System.Security.Cryptography.SHA256.Create())
            {
                var hash = sha.ComputeHash(global::System.Text.Encoding.Unicode.GetBytes(publisher));
                return string.Concat(hash.Take(7).Select(x => x.ToString("x2")));
            }
        }

        // One package a line: sid|name|publisher|version|architecture|framework|location.
        private static List<Package> Load()
        {
            if (!File.Exists(StoreFile)) return new List<Package>();
            return File.ReadAllLines(StoreFile).Where(x => x.Length > 0).Select(line =>
            {
                var f = line.Split('|');
                var v = f[3].Split('.').Select(ushort.Parse).ToArray();
                return new Package
                {
                    UserSecurityId = f[0],
                    Id = new PackageId { Name = f[1], Publisher = f[2], PublisherId = PublisherId(f[2]), Architecture = Arch(f[4]), Version = new PackageVersion { Major = v[0], Minor = v[1], Build = v[2], Revision = v[3] } },
                    IsFramework = f[5] == "1",
                    InstalledLocation = new Windows.Storage.StorageFolder(f[6])
                };
            }).ToList();
        }

        private static void Save(List<Package> packages)
        {
            Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(StoreFile));
            File.WriteAllLines(StoreFile, packages.Select(p => string.Join("|", p.UserSecurityId, p.Id.Name, p.Id.Publisher,
                $"{p.Id.Version.Major}.{p.Id.Version.Minor}.{p.Id.Version.Build}.{p.Id.Version.Revision}", p.Id.Architecture, p.IsFramework ? "1" : "0", p.InstalledLocation.Path)));
        }
    }
}
