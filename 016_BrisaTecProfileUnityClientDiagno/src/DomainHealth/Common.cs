/*
 * Runs the domain-health diagnostic checks and turns each result into a TaskItem with a name, a
 * pass flag and report text. It finds per-user ini files and client settings, and it decrypts,
 * classifies and tests MQ, licensing and flex disk connection strings. It also pings and traces
 * hosts, tails log files and lists files with their signature, version and size. Connection checks
 * flow from ParseConnectionStringResult through TestConnectionStringResult for each server, and
 * ConnectionTestResult phrases each outcome. The file listings go through FileEntriesToTaskItem,
 * which needs four parallel lists of equal length.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Interface;
using BrisaTec.ProfileUnity.Client.License.Service.Messaging;
using BrisaTec.Sys.Io.Cloud.Cloud;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth
{
    /// <summary>
    /// Stateless helpers: every dependency comes in as a parameter, so nothing is shared between
    /// calls.
    /// </summary>
    internal static class Common
    {
        #region GetIniFiles/GetClientSettings

        /// <summary>
        /// Returns every *.ini file found for the current user, or an empty list when the registry
        /// has no failover ini path.
        /// </summary>
        public static List<string> GetIniFiles(
            IFilesystemSearch safeFilesystemSearch,
            IRegistryConfigurationManager registryConfigurationManager,
            ILogManager logManager)
        {
            var retList = new List<string>();
            // The registry value only decides whether to search at all; the search itself always
            // uses the fixed local path built below, not this value.
            var iniFilePath = registryConfigurationManager.GetRegistryConfiguration().GetFailoverUserIniPath();
            if (iniFilePath != null)
            {
                logManager.WriteDebug("IniPath Found In Reg: " + iniFilePath);

                /// since Tem Dir may have been redirected to a remote share for logging, 
                /// only access the Failover dir on the local machine
                var thePath = Environment.ExpandEnvironmentVariables(Path.Combine(
                    @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Ini", "%username%"));
                logManager.WriteDebug("DataPaths.Ini thePath: " + thePath);

                var retFiles = new List<string>();
                // Searches subfolders too, so ini files nested below the user's folder are
                // included.
                safeFilesystemSearch.GetFiles(thePath, "*.ini", SearchOption.AllDirectories, retFiles);
                foreach (var file in retFiles)
                {
                    retList.Add(file);
                }
            }
            else
            {
                logManager.WriteDebug("NO IniPath Found In Reg:");
            }

            return retList;
        }

        /// <summary>
        /// Looks up client settings from the manager's default location first, then falls back to
        /// the folder of the client startup executable registered as a Group Policy startup script.
        /// Returns null when neither yields settings.
        /// </summary>
        public static ClientSettings GetClientSettings(
            IClientSettingsManager clientSettingsManager,
            IRegistryManager registryManager,
            ILogManager logManager)
        {
            ClientSettings retVal = null;
            retVal = clientSettingsManager.Get(false);
            if (retVal == null)
            {
                // check the registry
                var realPath = string.Empty;
                // Windows stores machine startup scripts here as numbered subkeys, each with
                // numbered script subkeys holding a "Script" value, hence the two nested loops.
                const string startupLocation = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Group Policy\Scripts\Startup";
                var keys = registryManager.GetSubKeys(startupLocation);
                if (keys != null)
                foreach (var key in keys)
                {
                    var newStartupLocation = startupLocation + @"\" + key;
                    var subkeys = registryManager.GetSubKeys(newStartupLocation);
                    if (subkeys != null)
                    {
                        foreach (var subkey in subkeys)
                        {
                            var scriptLocation = newStartupLocation + @"\" + subkey;
                            var rval = registryManager.GetValue(scriptLocation, "Script");
                            if (!string.IsNullOrEmpty(rval))
                            {
                                if (rval.Contains("BrisaTec.ProfileUnity.Client.Startup.exe"))
                                {
                                    // Keeps the folder before the executable name, e.g.
                                    // "C:\Tools\Client\BrisaTec.ProfileUnity.Client.Startup.exe"
                                    // gives "C:\Tools\Client".
                                    realPath = rval.Substring(0,
                                        rval.LastIndexOf(@"\BrisaTec.ProfileUnity.Client.Startup.exe"));
                                    logManager.WriteDebug("ClientSettings Path is: " + realPath);
                                    retVal = clientSettingsManager.Get(false, realPath);
                                    // The first matching script wins, and its settings are
                                    // returned even if that lookup gives null; later scripts are
                                    // not checked.
                                    return retVal;
                                }
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        #endregion
        /// <summary>
        /// Decrypts a stored connection string, picks the server list by task name, tests each
        /// server and reports per-server results. A blank input or a blank decrypted string passes
        /// with a note. A decryption error or an MQ parse error fails the task. Otherwise the task
        /// passes only if every server tested reports Connected.
        /// </summary>
        public static TaskItem ParseConnectionStringResult(
            string taskName,
            string connectionString,
            IMessageManagerClient messageManagerClient,
            ILogManager logManager,
            IRegistryManager registryManager,
            IProuNetClientService prouNetClientService,
            IAppPaths appPaths)
        {
            // pull our helper into a local variable
            var msgMgr = messageManagerClient;
            // Whitespace-only strings count as missing too.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                // nothing to test, but not a failure either
                logManager.WriteDebug("ParseConnectionStringResult: " + taskName + " - connection string is null or empty");
                return new TaskItem
                {
                    Name = taskName,
                    Passed = true,
                    Value = "No connection string found for " + taskName,
                };
            }

            // 3. Decrypt the connection string
            string decryptedString;
            // A FormatException means the value is not Base-64 and is treated as plain text; any
            // other decryption error fails the task at once.
            try
            {
                decryptedString = ProfileUnityAesUtil.DecryptStringFromStringAes(connectionString);
            }
            catch (FormatException)
            {
                // Not Base-64: a plain string, as the installer writes it, is tested as it is.
                decryptedString = connectionString;
            }
            catch (Exception ex)
            {
                // Only the exception message is reported, never the connection string itself.
                logManager.WriteDebug("ParseConnectionStringResult: " + taskName
                    + " - decryption failed: " + ex.Message);
                return new TaskItem
                {
                    Name = taskName,
                    Passed = false,
                    Value = "Connection string decryption failed for " + taskName + ": " + ex.Message,
                };
            }

            // Decryption can yield an empty result; that is treated like a missing string rather
            // than a failure.
            if (string.IsNullOrWhiteSpace(decryptedString))
            {
                logManager.WriteDebug("ParseConnectionStringResult: " + taskName + " - decrypted string is null or empty");
                return new TaskItem
                {
                    Name = taskName,
                    Passed = true,
                    Value = "Decrypted connection string empty for " + taskName,
                };
            }

            // 4. Mask any "user:pass@host" parts on each comma-separated entry (for display)
            var rawServersList = decryptedString
                .Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();
            // Credentials are masked on the copy used for the debug log; decryptedString itself is
            // left untouched for parsing.
            if (msgMgr != null)
            {
                rawServersList = rawServersList
                    .Select(x => msgMgr.MaskBasicPasswordInURL(x))
                    .ToList();
            }
            // The masked text is cut for the log only, e.g. a 620-character string becomes its
            // first 500 characters plus "... (truncated)".
            var rawMaskedDecryptedString = string.Join(",", rawServersList);
            // Truncate to 500 chars if it's absurdly long
            rawMaskedDecryptedString =
                (rawMaskedDecryptedString != null && rawMaskedDecryptedString.Length > 500)
                    ? rawMaskedDecryptedString.Substring(0, 500) + "... (truncated)"
                    : rawMaskedDecryptedString;
            logManager.WriteDebug("ParseConnectionStringResult maskedDecryptedString : " + rawMaskedDecryptedString);

            // A plain string passes through decryption unchanged and is reported as not encrypted.
            var isStringEncrypted = !connectionString.Equals(decryptedString);
            IEnumerable<string> servers = new string[0];

            // 5. For MQ/Licensing types, parse into connection infos and rebuild "server:port" strings
            ConnectionStringType connectionStringType = ConnectionStringType.Default;
            // The task name alone selects how the string is parsed, which default port applies and
            // how results are worded, so a new task name must be added to the matching list here
            // and in ConnectionTestResult.
            var mqTaskTypes = new[]
            {
                DiagToolResources.MQConnectionString,
                DiagToolResources.MQConnectionStringRegistry,
                DiagToolResources.MQConnectionString_BrivoTra_Exe_Config,
            };
            var licenseTaskTypes = new[]
            {
                DiagToolResources.LicensingConnectionString,
                DiagToolResources.LicensingConnectionStringRegistry,
            };
            var flexTaskTypes = new[]
            {
                DiagToolResources.FlexDiskConnectionString,
                DiagToolResources.FlexDiskConnectionStringRegistry,
                DiagToolResources.FlexDiskConnectionString_BrivoTra_Exe_Config,
            };

            // Tasks whose names match none of the three lists keep an empty server list and type
            // Default, so they pass with an empty results section.
            if (mqTaskTypes.Contains(taskName))
            {
                // MQ needs the messageManagerClient in place
                if (msgMgr != null)
                {
                    try
                    {
                        // Clearing the licensing string first ensures the setup call cannot reuse
                        // a value left by an earlier task on the same shared client.
                        msgMgr.LicenseServerConnectionString = null;
                        msgMgr.ConnectionString = decryptedString;
                        msgMgr.ParseConnectionStringAndSetupLicenseServers();

                        // Whatever the setup call leaves in LicenseServerConnectionString is
                        // parsed into "host:port" strings, the form TestConnectionStringResult
                        // splits on its last colon.
                        var parsedConnectionList = msgMgr.ParseConnectionString(msgMgr.LicenseServerConnectionString);
                        servers = parsedConnectionList != null
                            ? parsedConnectionList.Select(x => $"{x.HostName}:{x.Port}").ToList()
                            : new List<string>();
                    }
                    catch (Exception ex)
                    {
                        logManager.WriteDebug("ParseConnectionStringResult: " + taskName
                            + " - MQ connection string parsing failed: "
                            + ex.GetType().Name + " " + ex.Message);
                        // The exception type and message go into the report so the parse error is
                        // visible without the debug log.
                        return new TaskItem
                        {
                            Name = taskName,
                            Passed = false,
                            Value = "MQ connection string could not be parsed for " + taskName + ": "
                                    + ex.GetType().Name + " " + ex.Message,
                        };
                    }
                }
                // With no message manager, MQ tasks keep an empty server list and so pass with no
                // results listed.
                connectionStringType = ConnectionStringType.MQConnectionString;
            }
            else if (licenseTaskTypes.Contains(taskName))
            {
                if (msgMgr != null)
                {
                    // For licensing, the decrypted value is itself the licensing connection
                    // string, then parsed the same way as MQ.
                    msgMgr.LicenseServerConnectionString = decryptedString;
                    msgMgr.ParseConnectionStringAndSetupLicenseServers();

                    var parsedConnectionList = msgMgr.ParseConnectionString(msgMgr.LicenseServerConnectionString);
                    servers = parsedConnectionList != null
                        ? parsedConnectionList.Select(x => $"{x.HostName}:{x.Port}").ToList()
                        : new List<string>();
                }
                connectionStringType = ConnectionStringType.LicensingConnectionString;
            }
            else if (flexTaskTypes.Contains(taskName))
            {
                // Flex disk entries are tested as written; empty entries are kept, so "a,,b" sends
                // an empty server that the test reports as TimedOut, failing the task.
                servers = decryptedString.Split(',');
                connectionStringType = ConnectionStringType.FlexDiskConnectionString;
            }

            // 6. Now test connectivity to each host:port
            var serverList = new List<Tuple<string, ConnectionTestStatus>>();
            var taskPassed = true;
            // A single non-Connected server fails the whole task, but every server is still tested
            // so the report lists them all.
            foreach (var server in servers)
            {

                // masked version for debugging
                var maskedServer = msgMgr != null ? msgMgr.MaskBasicPasswordInURL(server) : server;
                logManager.WriteDebug("foreach (var server in servers): " + maskedServer);

                // Only the licensing type opens a socket; MQ and flex disk entries come back as
                // Connected without a network attempt.
                var testReply = TestConnectionStringResult(
                    server,
                    connectionStringType,
                    logManager,
                    registryManager,
                    prouNetClientService,
                    appPaths);

                serverList.Add(new Tuple<string, ConnectionTestStatus>(server, testReply));
                if (testReply != ConnectionTestStatus.Connected)
                {
                    taskPassed = false;
                }
            }

            // 7. Build the "Value" text listing each server and its (in)ability to connect
            var returnItem = new TaskItem
            {
                Name = taskName,
                Passed = taskPassed,
                Value = string.Format("Testing server connections found in the connection string.\r\n" +
                                      "Server Connection Results:\r\n\r\n{0}",
                    string.Join("\r\n\r\n", serverList.Select(new Func<Tuple<string, ConnectionTestStatus>, string>(x =>
                    {
                        // Mask again just to be safe
                        var displayServer = msgMgr != null ? msgMgr.MaskBasicPasswordInURL(x.Item1) : x.Item1;
                        // Each server gets a three-line block and blocks are separated by a blank
                        // line; the encrypted flag is the same for every block because it
                        // describes the whole string.
                        return $"Server {displayServer}\r\nIs Connection String Encrypted? {isStringEncrypted}\r\n" +
                               $"Reply from {displayServer}: {ConnectionTestResult(taskName, x.Item2)}";
                    })).ToArray())),
            };
            return returnItem;
        }

        // 4.2. Helper to turn enum then convert into a user/server status:
        private static string ConnectionTestResult(string taskName, ConnectionTestStatus testReply)
        {
            // For MQ / HTTP tests, we just display N/A
            var mqAndLicAndHttp = new[]
            {
                DiagToolResources.FlexDiskConnectionString,
                DiagToolResources.FlexDiskConnectionStringRegistry,
                DiagToolResources.FlexDiskConnectionString_BrivoTra_Exe_Config,
                DiagToolResources.MQConnectionString,
                DiagToolResources.MQConnectionStringRegistry,
                DiagToolResources.MQConnectionString_BrivoTra_Exe_Config,
            };
            // Flex disk and MQ results are not real connection tests, so they read "N/A" whatever
            // status came back.
            if (mqAndLicAndHttp.Contains(taskName))
            {
                return "N/A"; // not applicable
            }

            // TimedOut and any other value both read as a timeout.
            switch (testReply)
            {
                case ConnectionTestStatus.Connected:
                    return "Connected Successfully";
                case ConnectionTestStatus.Refused:
                    return "Connection Refused";
                case ConnectionTestStatus.TimedOut:
                default:
                    return "Connection Timed Out";
            }
        }

        public static void GetAuthUserAndPassword(string mongoConnStr, out string mongoUser, out string mongoPass)
        {
            mongoUser = null;
            mongoPass = null;

            if (string.IsNullOrWhiteSpace(mongoConnStr))
            {
                return;
            }

            var atIndex = mongoConnStr.IndexOf('@');
            var str = atIndex < 0 ? null : mongoConnStr.Substring(0, atIndex).Split('/', '@')
                .Where(x => x.Contains(":") && !x.EndsWith(":"))
                .FirstOrDefault();

            var parts = str?.Split(':');
            // Only the part before the '@' is searched, so "host:port" is never taken as
            // credentials; callers get null for both when no piece qualifies.
            if (parts != null && parts.Length >= 2)
            {
                // Only the first two ':' parts are used; an empty part leaves its output null.
                mongoUser = !string.IsNullOrEmpty(parts[0]) ? HttpUtility.UrlDecode(parts[0]) : null;
                mongoPass = !string.IsNullOrEmpty(parts[1]) ? HttpUtility.UrlDecode(parts[1]) : null;
            }
        }
        
        /// <summary>
        /// Test network connectivity to a "host:port" endpoint using .NET sockets.
        /// </summary>
        private static ConnectionTestStatus TestConnectionStringResult(
            string connectionString,
            ConnectionStringType connectionStringType,
            ILogManager logManager,
            IRegistryManager registryManager,
            IProuNetClientService prouNetClientService,
            IAppPaths appPaths)
        {
            // Blank entries, such as those from a flex disk list with an empty item, count as
            // TimedOut.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return ConnectionTestStatus.TimedOut;
            }

            // The connection string form "host:port" - split on the LAST colon so we don't mangle
            // IPv6 literals.
            string host;
            int port;
            // "host:8443" gives host "host" and port 8443, and "[::1]:443" keeps "[::1]" as the
            // host. "host:443/" also parses because trailing slashes are trimmed from the port.
            var lastColon = connectionString.LastIndexOf(':');
            if (lastColon > 0 && lastColon < connectionString.Length - 1
                              && int.TryParse(connectionString.Substring(lastColon + 1).TrimEnd('/', '\\'),
                                  out port))
            {
                host = connectionString.Substring(0, lastColon);
            }
            else
            {
                // No colon, a trailing colon or a non-numeric tail means the whole string is the
                // host and the port comes from the connection type.
                host = connectionString;
                switch (connectionStringType)
                {
                    case ConnectionStringType.FlexDiskConnectionString:
                        port = 4443;  // flex disk
                        break;
                    case ConnectionStringType.LicensingConnectionString:
                        port = 443;   // licensing (certificate based)
                        break;
                    case ConnectionStringType.MQConnectionString:
                        port = 5672;  // rabbit mq
                        break;
                    default:
                        port = 80;
                        break;
                }
            }

            // Only do the network test for the licensing server connection string.
            if (connectionStringType == ConnectionStringType.LicensingConnectionString)
            {
                try
                {
                    // Disposing the client on every return path, including the timeout path, also
                    // ends a connect attempt still pending.
                    using (var tcpClient = new System.Net.Sockets.TcpClient())
                    {
                        var connectTask = tcpClient.ConnectAsync(host, port);
                        // The connect is capped at 2000 ms. If the delay wins, the still-running
                        // connect task gets a continuation that reads its exception, so a later
                        // failure is not left unobserved.
                        if (!System.Threading.Tasks.Task.WhenAny(connectTask, System.Threading.Tasks.Task.Delay(2000))
                                .GetAwaiter().GetResult().Equals(connectTask))
                        {
                            // observe any exception of the abandoned connect task
                            _ = connectTask.ContinueWith(t => { _ = t.Exception; },
                                System.Threading.CancellationToken.None,
                                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted,
                                System.Threading.Tasks.TaskScheduler.Default);
                            logManager.WriteDebug(
                                $"TestConnectionStringResult: {host}:{port} -> TimedOut (2s cap).");
                            return ConnectionTestStatus.TimedOut;
                        }
                        // Rethrows a connect failure so the catch blocks below can sort it into
                        // Refused or TimedOut.
                        connectTask.GetAwaiter().GetResult(); // throws / ok

                        logManager.WriteDebug($"TestConnectionStringResult: {host}:{port} -> Connected.");
                        return ConnectionTestStatus.Connected;
                    }
                }
                catch (System.Net.Sockets.SocketException sockEx)
                {
                    logManager.WriteDebug($"TestConnectionStringResult: {host}:{port} -> SocketError={sockEx.SocketErrorCode} "
                                          + $"({(int)sockEx.SocketErrorCode}) {sockEx.Message}");
                    // Only ConnectionRefused maps to Refused; every other socket error, such as
                    // host not found or unreachable, is reported as TimedOut.
                    return sockEx.SocketErrorCode ==
                           System.Net.Sockets.SocketError.ConnectionRefused
                        ? ConnectionTestStatus.Refused
                        : ConnectionTestStatus.TimedOut;
                }
                catch (Exception ex)
                {
                    logManager.WriteWarning($"TestConnectionStringResult: {host}:{port} -> {ex.GetType().Name} {ex.Message}");
                    return ConnectionTestStatus.TimedOut;
                }
            }

            // Types other than licensing skip the socket test: MQ and flex disk report Connected,
            // and Default reports TimedOut.
            switch (connectionStringType)
            {
                case ConnectionStringType.MQConnectionString:
                case ConnectionStringType.FlexDiskConnectionString:
                    return ConnectionTestStatus.Connected; // not tested, reported as connected
            }
            return ConnectionTestStatus.TimedOut;
        }

        /// <summary>
        /// Outcome of one server test; ParseConnectionStringResult treats anything but Connected as
        /// failure, and ConnectionTestResult turns it into text.
        /// </summary>
        private enum ConnectionTestStatus
        {
            Connected,
            Refused,
            TimedOut
        }

        /// <summary>
        /// Pings the first address DNS returns for the server and wraps the result in a one-item
        /// list named "&lt;task&gt; Address 1". A blank server fails with "server=n/a", and an
        /// error while pinging or converting replies fails with "Can't Ping".
        /// </summary>
        public static List<TaskItem> PingTask(string taskItemName, string server, long threshold, IDiagnosticManager diagnosticManager)
        {
            if (string.IsNullOrEmpty(server))
            {
                return new List<TaskItem>
                {
                    new TaskItem {Name = taskItemName, Passed = false, Value = "error: server=n/a"}
                };
            }

            // Name resolution happens before the try block, so a lookup error reaches the caller
            // instead of becoming a failed item.
            var ipAddress = Dns.GetHostEntry(server).AddressList[0];
            var i = 1;
            var retList = new List<TaskItem>();
            try
            {
                List<PingReply> pingReplies;
                // The diagnostic manager fills the reply list; its count and timing come from that
                // manager.
                diagnosticManager.PingHost(ipAddress, out pingReplies);
                retList.Add(PingRepliesToTaskItem(taskItemName + " Address " + i, server, threshold, pingReplies));
            }
            catch
            {
                return new List<TaskItem>
                {
                    new TaskItem {Name = taskItemName, Passed = false, Value = "Can't Ping " + ipAddress}
                };
            }

            i = i + 1;

            return retList;
        }

        /// <summary>
        /// Turns ping replies into a TaskItem that passes when the average round trip, in ms, is at
        /// or below the threshold. A null or empty list fails.
        /// </summary>
        public static TaskItem PingRepliesToTaskItem(string taskName, string serverName, long threshold, List<PingReply> pingReplies)
        {
            if (pingReplies == null || pingReplies.Count == 0)
            {
                return new TaskItem { Name = taskName, Passed = false, Value = "error: ping replies=n/a" };
            }

            var average = 0;

            try
            {
                // The average is truncated to an int: replies of 10, 20 and 31 ms average 20.33,
                // giving 20, which passes a threshold of 20.
                average = (int)pingReplies.Average(x => x.RoundtripTime);

            }
            catch (DivideByZeroException)
            {
                // ignore if the timings from list are zero (times out)
            }

            // but never make this zero
            if (average == 0)
            {
                average = 1;
            }

            // Because a zero average is raised to 1, a threshold of 0 always fails. Each reply
            // line shows address, buffer size, time and TTL; TTL is blank when a reply has no
            // options.
            var returnItem = new TaskItem
            {
                Name = taskName,
                Passed = average <= threshold,
                Value = $"Pinging {serverName} [{pingReplies.First().Address}]\r\nAverage: {average} ms\r\n" +
                            string.Join("\r\n", (from x in pingReplies where 1 == 1 select $"Reply from {x.Address.ToString()}: " +
                                $"bytes={x.Buffer.Length.ToString()} " +
                                $"time={x.RoundtripTime.ToString()}ms " +
                                $"TTL={x.Options?.Ttl.ToString()}").ToArray())
            };
            return returnItem;
        }

        /// <summary>
        /// Traces the route to the first DNS address of the server. A blank server or no address
        /// fails with its own message, and any exception, including a DNS failure, fails with
        /// "Can't Tracert".
        /// </summary>
        public static TaskItem TracertTask(string taskItemName, string server, int maxHops, int timeout, IDiagnosticManager diagnosticManager)
        {
            try
            {
                if (string.IsNullOrEmpty(server))
                {
                    return new TaskItem {Name = taskItemName, Passed = false, Value = "error: server=n/a"};
                }
                // Unlike PingTask, the lookup is inside the try, and an empty address list is
                // handled instead of indexed.
                var ipAddress = Dns.GetHostEntry(server).AddressList.FirstOrDefault();
                if (ipAddress == null)
                {
                    return new TaskItem { Name = taskItemName, Passed = false, Value = "error: address=n/a" };
                }
                var tracertEntries = diagnosticManager.Tracert(ipAddress.ToString(), maxHops, timeout).ToList();
                // The pass limit passed on here is the configured hop threshold from the tracert
                // settings.
                var returnItem = TracertEntriesToTaskItem("" + taskItemName, server, ConfigSettings.MiscSettings.TracertLogOnTaskSettings.Settings.HopThreshold, tracertEntries);
                return returnItem;
            }
            catch
            {
                return new TaskItem {Name = taskItemName, Passed = false, Value = "Can't Tracert "+server};
            }
        }

        /// <summary>
        /// Formats trace entries, one line each using their ToString, headed by the first entry's
        /// address. A null or empty list fails.
        /// </summary>
        public static TaskItem TracertEntriesToTaskItem(string taskName, string serverName, long threshold, List<TracertEntry> tracertEntries)
        {
            if (tracertEntries == null || tracertEntries.Count == 0)
            {
                return new TaskItem { Name = taskName, Passed = false, Value = "error: trace entries=n/a" };
            }

            // Passes when the number of hops is at most the hop threshold read from the tracert
            // configuration settings.
            var returnItem = new TaskItem
            {
                Name = taskName,
                Passed = tracertEntries.Count <= ConfigSettings.MiscSettings.TracertLogOnTaskSettings.Settings.HopThreshold,
                Value = $"Tracing route to {serverName} [{tracertEntries.First().Address}]\r\n" +
                        string.Join("\r\n", (from x in tracertEntries where 1 == 1 select x.ToString()).ToArray())
            };
            return returnItem;
        }

        /// <summary>
        /// Collects the distinct non-blank save paths from the portability settings of every
        /// configuration in the given ini file. Duplicates are removed with the default
        /// case-sensitive string comparison.
        /// </summary>
        public static IEnumerable<string> GetPortabilityPaths(string iniFile, IRegistryManager _regManager, IConfigureComputer _configureComputer)
        {
            return _configureComputer.GetConfigurations(iniFile)
                .SelectMany(configuration => configuration.PortabilitySettings.Where(x => !string.IsNullOrWhiteSpace(x.SavePath)),
                    (configuration, portabilitySetting) => portabilitySetting.SavePath).Distinct();
        }

        /// <summary>
        /// One item per log file (*.log) in the log path: its last lines. A missing log path gives one failed item.
        /// </summary>
        public static IEnumerable<TaskItem> GetLogLastLinesResult(ILogManager logManager, ICloudFileSystem fileSystem, string logPath, int lineCount)
        {
            // A null path becomes empty and then fails the existence check, so the caller gets the
            // single "log path not found" item.
            var path = Environment.ExpandEnvironmentVariables(logPath ?? string.Empty);
            var directory = (BrisaTec.Sys.Io.Cloud.IDirectory)fileSystem.Directory;
            if (string.IsNullOrEmpty(path) || !directory.Exists(path))
                return new List<TaskItem> { new TaskItem { Name = "User Logs", Passed = false, Value = "log path not found: " + path } };

            var items = new List<TaskItem>();
            // Only the top folder is read, and files come in name order so the report is stable
            // between runs.
            foreach (var file in directory.GetFiles(path, "*.log", SearchOption.TopDirectoryOnly).OrderBy(x => x))
            {
                logManager.WriteDebug("GetLogLastLinesResult: " + file);
                var lines = ((BrisaTec.Sys.Io.Cloud.IFile)fileSystem.File).ReadAllText(file).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Keeps the last lineCount lines: a 5-line file with lineCount 3 skips 2, and a
                // lineCount above the line count keeps the whole file. Text ending in a newline
                // gives an empty last element that counts as one of those lines.
                items.Add(new TaskItem { Name = Path.GetFileName(file), Value = string.Join("\r\n", lines.Skip(Math.Max(0, lines.Length - lineCount))) });
            }

            return items;
        }

        /// <summary>
        /// Lists files under a path, expanding environment variables first, and adds each local
        /// file's signature plus, when asked, its version and size. Any exception inside the method
        /// gives a failed "No Files Found" item.
        /// </summary>
        public static TaskItem ListFiles(
            string taskItemName,
            string path,
            IDiagnosticManager diagnosticManager,
            IFilesystemSearch safeFilesystemSearch,
            ICloudFileSystem fileSystem,
            bool hash,
            bool version,
            bool fileSize)
        {
            try
            {
                path = Environment.ExpandEnvironmentVariables(path);
                var retList = new List<string>();
                // Paths starting with "S3", in any case, are lowercased and listed through the
                // cloud file system, with no signature, version or size, under a fixed task name.
                if (path.ToUpper().StartsWith("S3"))
                {
                    // lower case for linux s3 file system
                    path = path.ToLower();
                    var files = ((BrisaTec.Sys.Io.Cloud.IDirectory)fileSystem.Directory).GetFiles(path, "*", SearchOption.AllDirectories);
                    var stringBuilder = new System.Text.StringBuilder();
                    if (files != null)
                    {
                        foreach (var file in files)
                        {
                            stringBuilder.AppendLine(file);
                        }
                    }

                    var listFilesTaskItem = new TaskItem
                    {
                        Name = "S3 Portability Files",
                        Passed = true,
                        Value = $"Files on {path}\r\n{stringBuilder}"
                    };
                    return listFilesTaskItem;
                }

                // local disk lookup
                safeFilesystemSearch.GetFiles(path, "*", SearchOption.AllDirectories, retList);
                // Each loop pass adds exactly one entry to each of the three lists, from the try
                // or the catch, so they stay aligned with retList as FileEntriesToTaskItem
                // requires.
                var retListMd5 = new List<string>();
                var retListVersion = new List<string>();
                var retListSize = new List<string>();
                foreach (var rFilename in retList)
                {
                    var bSignature = string.Empty;
                    var sVersion = string.Empty;
                    var sSize = string.Empty;
                    // sig
                    try
                    {
                        // The signature lookup runs for every file, whatever the hash flag; a
                        // failure records "n/a".
                        bSignature = diagnosticManager.AuthenticodeSignature(rFilename);
                        retListMd5.Add(bSignature);
                    }
                    catch
                    {
                        retListMd5.Add("n/a");
                    }
                    // version
                    try
                    {
                        // When version is off, the entry is null, and FileEntriesToTaskItem leaves
                        // out null or blank details.
                        sVersion = version
                            ? FileVersionInfo.GetVersionInfo(rFilename).FileVersion
                            : null;
                        retListVersion.Add(sVersion);
                    }
                    catch
                    {
                        retListVersion.Add("n/a");
                    }
                    // size
                    try
                    {
                        // Size is rounded up to whole KB: 1500 bytes is 1.46 KB, shown as "2 KB".
                        sSize = fileSize
                                    ? Math.Ceiling(((double)new FileInfo(rFilename).Length) / 1024).ToString("#") + " KB"
                            : null;
                        retListSize.Add(sSize);
                    }
                    catch
                    {
                        retListSize.Add("n/a");
                    }
                }

                var listFilesTaskItem2 = FileEntriesToTaskItem(taskItemName, path, retList, retListMd5, retListVersion, retListSize);
                return listFilesTaskItem2;
            }
            catch
            {
                // no portability directory defined
                var portabilityTaskItem = new TaskItem
                {
                    Name = taskItemName,
                    Passed = false,
                    Value = "No Files Found"
                };
                return portabilityTaskItem;
            }
        }

        /// <summary>
        /// Builds a DCDetails named after the last segment of the path, with one DCFileDetails per
        /// file found below it holding signature, version and size. Errors are swallowed and the
        /// files gathered so far are returned.
        /// </summary>
        public static DCDetails GetDCDetails(
            string taskItemName,
            string path,
            IDiagnosticManager diagnosticManager,
            IFilesystemSearch safeFilesystemSearch,
            bool hash,
            bool version,
            bool fileSize)
        {
            var returnItem = new DCDetails();
            returnItem.Name = Path.GetFileName(path);

            // An exception from the search or a later step ends the loop early but still returns
            // the partial result.
            try
            {
                var retList = new List<string>();
                safeFilesystemSearch.GetFiles(path, "*", SearchOption.AllDirectories, retList);
                var retListMd5 = new List<string>();
                var retListVersion = new List<string>();
                var retListSize = new List<string>();
                foreach (var rFilename in retList)
                {
                    var dcFileDetails = new DCFileDetails();
                    var sSize = string.Empty;
                    var bSignature = string.Empty;
                    var sVersion = string.Empty;

                    // sig
                    try
                    {
                        bSignature = diagnosticManager.AuthenticodeSignature(rFilename);
                    }
                    catch
                    {
                        retListMd5.Add("n/a");
                    }

                    // A failed signature lookup leaves the empty string here; version and size
                    // failures likewise leave their fields empty, while a switched-off version or
                    // size gives null.
                    dcFileDetails.Signature = bSignature;
                    // version
                    try
                    {
                        sVersion = version
                                       ? FileVersionInfo.GetVersionInfo(rFilename).FileVersion
                                       : null;
                        retListVersion.Add(sVersion);
                    }
                    catch
                    {
                        retListVersion.Add("n/a");
                    }

                    dcFileDetails.Version = sVersion;
                    // size
                    try
                    {
                        sSize = fileSize
                                    ? Math.Ceiling(((double)new FileInfo(rFilename).Length) / 1024).ToString("#") + " KB"
                                    : null;
                        retListSize.Add(sSize);
                    }
                    catch
                    {
                        retListSize.Add("n/a");
                    }

                    dcFileDetails.Size = sSize;
                    // The local lists are filled alongside but not returned; only returnItem.Files
                    // reaches the caller.
                    returnItem.Files.Add(dcFileDetails);
                }
            }
            catch (Exception)
            {
            }

            return returnItem;
        }

        /// <summary>
        /// Formats parallel file, signature, version and size lists into one report. An empty list
        /// passes with "file entries=n/a", and lists of unequal length fail rather than risk an
        /// index out of range.
        /// </summary>
        public static TaskItem FileEntriesToTaskItem(string taskName, string path, List<string> fileList, List<string> md5List, List<string> versionList, List<string> fileSizeList)
        {
            if (fileList == null || fileList.Count == 0)
            {
                return new TaskItem { Name = taskName, Passed = true, Value = "file entries=n/a" };
            }

            if (fileList.Count != md5List.Count || fileList.Count != versionList.Count || fileList.Count != fileSizeList.Count)
            {
                return new TaskItem { Name = taskName, Passed = false, Value = "error: file count mismatch" };
            }

            var entries = new System.Text.StringBuilder();
            for (var i = 0; i < fileList.Count; i++)
            {
                // remove the local directory path
                entries.AppendLine(fileList[i].Replace(path + @"\", ""));
                // Detail lines are indented with HTML non-breaking space entities and appear only
                // when their value is neither null nor blank.
                if (md5List[i] != null && !md5List[i].Trim().Equals(string.Empty))
                {
                    entries.AppendLine("&nbsp;&nbsp;&nbsp;signature: " + md5List[i]);
                }

                if (versionList[i] != null && !versionList[i].Trim().Equals(string.Empty))
                {
                    entries.AppendLine("&nbsp;&nbsp;&nbsp;version: " + versionList[i]);
                }

                if (fileSizeList[i] != null && !fileSizeList[i].Trim().Equals(string.Empty))
                {
                    entries.AppendLine("&nbsp;&nbsp;&nbsp;Size: " + fileSizeList[i]);
                }
            }

            // The listing itself always passes; per-file failures show only as "n/a" details.
            var listFilesTaskItem = new TaskItem { Name = taskName, Passed = true, Value = $"Files on {path}\r\n{entries}" };
            return listFilesTaskItem;
        }
    }
}
