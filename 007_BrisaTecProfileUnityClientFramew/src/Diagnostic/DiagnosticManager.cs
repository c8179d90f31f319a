using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;

namespace BrisaTec.ProfileUnity.Client.Framework.Diagnostic
{
    /// <summary>The network, file, domain and memory probes of the diagnostic tool (016).</summary>
    public class DiagnosticManager : IDiagnosticManager
    {
        private const int PingCount = 4;
        private const int PingTimeoutMs = 1000;
        private readonly ILogManager _logManager;
        private readonly IWmiManager _wmiManager;

        public DiagnosticManager(ILogManager logManager, IWmiManager wmiManager)
        {
            _logManager = logManager;
            _wmiManager = wmiManager;
        }

        /// <summary>Pings the address four times; returns the average round trip of the successful replies in ms (0 when none came back).</summary>
        public long PingHost(IPAddress address, out List<PingReply> result)
        {
            result = new List<PingReply>();
            using (var ping = new Ping())
            {
                for (var i = 0; i < PingCount; i++)
                    result.Add(ping.Send(address, PingTimeoutMs));
            }
            var successes = result.Where(x => x.Status == IPStatus.Success).ToList();
            return successes.Count == 0 ? 0 : (long)successes.Average(x => x.RoundtripTime);
        }

        /// <summary>One entry per hop, found by pinging with a growing time-to-live, up to the target or maxHops.</summary>
        public IEnumerable<TracertEntry> Tracert(string ipAddress, int maxHops, int timeout)
        {
            var address = IPAddress.Parse(ipAddress);
            var buffer = new byte[32];
            using (var ping = new Ping())
            {
                for (var ttl = 1; ttl <= maxHops; ttl++)
                {
                    var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                    var reply = ping.Send(address, timeout, buffer, new PingOptions(ttl, true));
                    stopwatch.Stop();
                    var hopAddress = reply.Address?.ToString() ?? "";
                    string hostname = null;
                    try
                    {
                        if (reply.Address != null)
                            hostname = Dns.GetHostEntry(reply.Address).HostName;
                    }
                    catch (SocketException)
                    {
                        // no reverse name for this hop
                    }
                    yield return new TracertEntry
                    {
                        HopId = ttl,
                        Address = hopAddress,
                        Hostname = hostname,
                        ReplyTime = reply.Status == IPStatus.Success ? reply.RoundtripTime : stopwatch.ElapsedMilliseconds,
                        ReplyStatus = reply.Status
                    };
                    if (reply.Status == IPStatus.Success)
                        yield break;
                }
            }
        }

        public IPAddress[] GetIPv4Addresses()
        {
            return Dns.GetHostAddresses(Dns.GetHostName()).Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToArray();
        }

        /// <summary>Writes a file of fileSizeGb GB (zeros, written through) into filePath and returns its name; the write time is logged.</summary>
        public string CreateLongRunningDummyFile(int fileSizeGb, string filePath)
        {
            Directory.CreateDirectory(filePath);
            var file = Path.Combine(filePath, "dummy_" + Guid.NewGuid().ToString("N") + ".tmp");
            var block = new byte[1024 * 1024];
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            using (var stream = new FileStream(file, FileMode.CreateNew, FileAccess.Write, FileShare.None, block.Length, FileOptions.WriteThrough))
            {
                for (long i = 0; i < fileSizeGb * 1024L; i++)
                    stream.Write(block, 0, block.Length);
            }
            _logManager.WriteDebug("wrote " + fileSizeGb + " GB to " + file + " in " + stopwatch.Elapsed);
            return file;
        }

        /// <summary>The access rules of a file or folder, one "account: rights (Allow|Deny)" per line.</summary>
        public string GetUserRights(string path)
        {
            var security = Directory.Exists(path) ? (FileSystemSecurity)Directory.GetAccessControl(path) : File.GetAccessControl(path);
            return string.Join(Environment.NewLine, security.GetAccessRules(true, true, typeof(NTAccount)).Cast<FileSystemAccessRule>()
                .Select(x => $"{x.IdentityReference}: {x.FileSystemRights} ({x.AccessControlType})"));
        }

        public List<DomainController> GetDomainControllers()
        {
            return Domain.GetCurrentDomain().DomainControllers.Cast<DomainController>().ToList();
        }

        /// <summary>The subject of the certificate the file is signed with; throws when it isn't signed.</summary>
        public string AuthenticodeSignature(string providedFilePath)
        {
            return X509Certificate.CreateFromSignedFile(providedFilePath).Subject;
        }

        /// <summary>The property of the signed-in user's directory entry, "" when it has none.</summary>
        public string GetADProperty(string propertyName)
        {
            using (var searcher = new DirectorySearcher($"(&(objectCategory=User)(sAMAccountName={Environment.UserName}))"))
            {
                searcher.PropertiesToLoad.Add(propertyName);
                var result = searcher.FindOne();
                return result != null && result.Properties[propertyName].Count > 0 ? result.Properties[propertyName][0].ToString() : "";
            }
        }

        /// <summary>64 or 32.</summary>
        public int getOSArchitecture()
        {
            return Environment.Is64BitOperatingSystem ? 64 : 32;
        }

        /// <summary>From WMI's memory performance data, physical memory and installed modules.</summary>
        public MemoryInfo GetMemoryInformation()
        {
            Func<string, double> perf = field => double.Parse(_wmiManager.SimpleManagementObjectSearch(field, "Win32_PerfRawData_PerfOS_Memory"));
            var installed = new ManagementObjectSearcher("root\\CIMV2", "SELECT Capacity FROM Win32_PhysicalMemory").Get()
                .Cast<ManagementObject>().Sum(x => Convert.ToDouble(x["Capacity"]));
            var total = (double)_wmiManager.TotalPhysicalMemory;
            var available = perf("AvailableBytes");
            var free = perf("FreeAndZeroPageListBytes");
            var standby = perf("StandbyCacheCoreBytes") + perf("StandbyCacheNormalPriorityBytes") + perf("StandbyCacheReserveBytes");
            var modified = perf("ModifiedPageListBytes");
            return new MemoryInfo
            {
                Installed = installed,
                Total = total,
                HardwareReserved = installed - total,
                AvailableBytes = available,
                FreeBytes = free,
                StandbyBytes = standby,
                ModifiedBytes = modified,
                Cached = standby + modified,
                InUseBytes = total - available - modified
            };
        }
    }
}
