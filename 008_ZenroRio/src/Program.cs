/*
 * Runs a console host that serves a gRPC service over a named pipe and also takes line commands on
 * stdin. The same DiskShadowManager and cache manager instances go to the gRPC service and to the
 * stdin loop, so shadows added through stdin live in the same manager the service was given. Each
 * stdin line is either a command (quit, blocksize, delete:, size:, cachekey:) or a JSON
 * DiskShadowSpec, which is built into a shadow, checked against the local cache and added to the
 * manager. Logging must be configured before the header is written, and the loop runs until input
 * ends, an empty line arrives or quit exits the process.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using GrpcDotNetNamedPipes;
using ZenroRio.DiskShadow;
using ZenroRio.Grpc;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using VirtFsService.Common.Model;
using DiskShadowManager = ZenroRio.DiskShadow.DiskShadowManager;
using OsInfo = ProfileUnity.Public.Utility.OsInfo;

namespace ZenroRio
{
    internal class Program
    {
        /// <summary>
        /// One instance is shared by the gRPC service and the stdin spec handler, so both work
        /// against the same cache state.
        /// </summary>
        private static readonly IFileCacheManager CacheManager = new FileCacheManager();
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The process id makes the pipe name unique per running instance; for example process 4120
        /// listens on ZenroRio_4120.
        /// </summary>
        private static readonly string SentinelPipeName = $"ZenroRio_{Process.GetCurrentProcess().Id}";

        /// <summary>
        /// Labels are padded to 10 characters so values line up in the log, e.g. "Date:" becomes
        /// "Date:" plus five spaces before the value.
        /// </summary>
        protected static void LogHeader()
        {
            Logger.Info("********************************************************************");
            Logger.Info("********************************************************************");
            Logger.Info("Log Header");
            Logger.Info(string.Format("{0} {1}", "Date:".PadRight(10, ' '), DateTime.Now.ToString(CultureInfo.InvariantCulture)));
            Logger.Info(string.Format("{0} {1}", "User:".PadRight(10, ' '), Environment.UserName));
            Logger.Info(string.Format("{0} {1}", "Domain:".PadRight(10, ' '), Environment.UserDomainName));
            Logger.Info(string.Format("{0} {1}", "Machine:".PadRight(10, ' '), Environment.MachineName));

            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity is null)
            {
                // With no identity, the admin, OS, version and block size lines are not written.
                return;
            }

            var principal = new WindowsPrincipal(identity);
            bool isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            Logger.Info(string.Format("{0} {1}", "UAC+Admin:".PadRight(10, ' '), isAdmin.ToString()));

            string osInfo = $@"OS: {OsInfo.Name} - Version: {OsInfo.Version}";
            Logger.Info(string.Format("{0} {1}", "Os:".PadRight(10, ' '), osInfo));
            // First() throws if the assembly carries no AssemblyInformationalVersionAttribute.
            var version = Assembly.GetExecutingAssembly().GetCustomAttributes(true).OfType<AssemblyInformationalVersionAttribute>()
                                        .First().InformationalVersion;
            Logger.Info(string.Format("{0} {1}", "Version:".PadRight(10, ' '), version));
            Logger.Info(string.Format("{0} {1}", "BlockSize:".PadRight(10, ' '), Properties.Settings.Default.DiskShadowBlockSizeBytes.ToString()));
        }

        private static void Main(string[] args)
        {
            // Configuring log4net first lets LogHeader and every later message reach the
            // configured appenders.
            XmlConfigurator.Configure();
            LogHeader();

            //Linking the dynamically loaded configs
            VirtFsService.Common.Utility.ConfigLinker.Link();

            // Advanced stream context handling is enabled only when an argument equals the
            // bracketed token exactly, ignoring case; other arguments are ignored.
            DiskShadowManager manager =
                new DiskShadowManager(args.Any(a => a.Equals("[AdvancedStreamContextHandling=True]", StringComparison.OrdinalIgnoreCase)));
            //Create the named pipe server
            var server = new NamedPipeServer(SentinelPipeName);
            //Bind the grpc service to the named pipe server
            Sentinel.Proto.Sentinel.BindService(server.ServiceBinder, new SentinelService(manager, CacheManager));
            //Start the named grpc server
            server.Start();

            //Grab access to stdin and newline delimit
            Console.SetIn(new StreamReader(Console.OpenStandardInput(16384)));

            //Read lines from stdin until input ends or an empty line is read
            string? line;
            // Both end of input (null) and an empty line end the loop, and Main then returns
            // without the shadow deletion and server disposal that the quit branch performs.
            while (!string.IsNullOrEmpty(line = Console.In.ReadLine()))
            {
                //Check for quit condition in the attempt to do a graceful shutdown
                if (line.ToLower().Equals("quit"))
                {
                    // Matching is case-insensitive but exact, so "quit " with a trailing space
                    // does not match; Environment.Exit(0) means nothing after this branch runs.
                    Logger.Info("Sentinel shutting down.");
                    foreach (IDiskShadow diskShadow in manager.List())
                    {
                        manager.Delete(diskShadow.LocalPath);
                    }

                    //User quit command, stop named grpc server
                    server.Dispose();

                    //Closing sentinel process
                    Environment.Exit(0);
                }

                //Replying back with blocksize if requested
                if (line.ToLower().StartsWith("blocksize"))
                {
                    // Any line starting with blocksize matches, so "blocksize?" also gets the
                    // configured value written back on stdout.
                    Logger.Debug("Got blocksize request");
                    Console.WriteLine(Properties.Settings.Default.DiskShadowBlockSizeBytes);
                }
                else if (line.ToLower().StartsWith("delete:"))
                {
                    // The whole line is lowercased before the prefix is removed, so the manager
                    // receives a lowercased path; "DELETE:C:\Data" becomes "c:\data". The caller
                    // reads True or False back.
                    Logger.Debug("Got delete shadow request: " + line);
                    //Splitting delete: prefix
                    string item = line.ToLower().Replace("delete:", "");
                    //Check to see if we successfully change state
                    if (manager.Delete(item))
                    {
                        Logger.Debug("Successfully deleted / disposed shadow for path: " + item);
                        Console.WriteLine(true);
                    }
                    else
                    {
                        Logger.Debug("Didn't delete shadow. Please ensure that: " + item + " shadow exists.");
                        Console.WriteLine(false);
                    }
                }
                else if (line.ToLower().StartsWith("size:"))
                {
                    // The path is lowercased, but the match against LocalPath ignores case, so
                    // casing does not stop a match; only the first matching shadow's RemoteSize is
                    // written.
                    Logger.Debug("Got size request: " + line);
                    string target = line.ToLower().Replace("size:", "");
                    var found = false;
                    //Find the shadow matching the local path
                    foreach (IDiskShadow shadow in manager.List())
                    {
                        if (shadow.LocalPath.Equals(target, StringComparison.OrdinalIgnoreCase))
                        {
                            found = true;
                            Console.WriteLine(shadow.RemoteSize);
                            break;
                        }
                    }

                    if (!found)
                    {
                        // No line goes to stdout here, so the caller gets no reply for an unknown
                        // path, only this log warning.
                        Logger.Warn("Did not find localpath specified in: " + line +
                                    ". Could not gather remote size.");
                    }
                }
                else if (line.ToLower().StartsWith("cachekey:"))
                {
                    // Same lookup as size:, but writes the matching shadow's HashKey instead of
                    // its remote size.
                    Logger.Debug("Got cache key request: " + line);
                    string target = line.ToLower().Replace("cachekey:", "");
                    var found = false;
                    //Find the shadow matching the local path
                    foreach (IDiskShadow shadow in manager.List())
                    {
                        if (shadow.LocalPath.Equals(target, StringComparison.OrdinalIgnoreCase))
                        {
                            found = true;
                            Console.WriteLine(shadow.HashKey);
                            break;
                        }
                    }

                    if (!found)
                    {
                        Logger.Warn("Did not find localpath specified in: " + line +
                                    ". Could not get cache key.");
                    }
                }
                else //Serialize line into a schema representing a diskshadow
                {
                    try
                    {
                        // Any line not matching a command is parsed as JSON; parse errors fall to
                        // the catch below and are reported on stdout.
                        var newSpec = JsonConvert.DeserializeObject<DiskShadowSpec>(line);

                        //Ensure user applied a valid serialized object
                        if (string.IsNullOrEmpty(newSpec.RemotePath) &&
                            !newSpec.Kind.Equals("composite", StringComparison.OrdinalIgnoreCase))
                        {
                            // An empty remote path is accepted only for the composite kind; any
                            // other kind ends the whole process with code 160 instead of replying.
                            Logger.Error("Please provide a valid serialized DiskShadowSpec object.");
                            Environment.Exit(160); //ERROR_BAD_ARGUMENTS
                        }

                        Logger.Debug(
                            $"Got shadow request for local path: {newSpec.LocalPath} and remote path: {newSpec.RemotePath}.");

                        //Create a diskshadow from the spec
                        IDiskShadow newShadow = DiskShadowFactory.CreateDiskShadow(CacheManager, newSpec);

                        //Check whether the local cache was cleared externally
                        if (!CacheManager.CheckShadowCache(newShadow))
                        {
                            // The stale shadow is disposed if it implements IDisposable, then
                            // rebuilt once from the same spec; the rebuilt shadow is added without
                            // a second cache check.
                            Logger.Debug("Local cache was cleared for shadow. Respawning it.");

                            // Dispose the old shadow before creating a new one to avoid leaking file handles.
                            if (newShadow is IDisposable disposable)
                            {
                                disposable.Dispose();
                            }

                            newShadow = DiskShadowFactory.CreateDiskShadow(CacheManager, newSpec);
                            Logger.Debug($"Disk shadow respawned. New size: {newShadow.RemoteSize} bytes.");
                        }

                        // Adding after the check ensures the manager holds the rebuilt shadow
                        // rather than the disposed one.
                        manager.Add(newShadow);

                        //Giving a confirmation of the path received since this is stdin.
                        Console.WriteLine("Remote path read was: " + newSpec.RemotePath + ".");
                    }
                    catch (Exception e)
                    {
                        // The "error:" prefix marks failures on stdout, distinct from the "Remote
                        // path read was:" confirmation line.
                        string msg = $"error:Unexpected error in creation of disk shadow. Error: {e}";
                        Logger.Error(msg);
                        Console.WriteLine(msg);
                    }
                }
            }
        }
    }
}
