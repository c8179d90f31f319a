/*
 * Loads settings, builds the container and logs startup details, then unmounts every VHD or VHDX
 * file under a folder and optionally deletes them. Main returns 0 on success and 1 on any
 * exception, and FlexAppCleanup uses services from the shared static kernel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.FlexAppCleanup.IoC;
using BrisaTec.ProfileUnity.Client.FlexAppCleanup.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Ninject;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.FlexAppCleanup
{
    internal class Program
    {
        private static IKernel _kernel;

        internal static int Main(string[] args)
        {
            try
            {
                // Arguments and the config file go into Settings.Default before the kernel is
                // built, because the kernel and the log manager read those settings when they are
                // created.
                new CommandLineArgsManager().Map(args, Settings.Default);
                new ConfigFileManager().Update(Settings.Default);

                if (_kernel == null)
                {
                    _kernel = IoCStartup.Startup();
                }

                _kernel.Get<ILogDebuggingInfo>().Log(args, _kernel.Get<ISettingsManager>());

                var logManager = _kernel.Get<ILogManager>();


                FlexAppCleanup();

                logManager.WriteInfo("exiting");

                return 0;
            }
            catch (Exception ex)
            {
                if (_kernel != null)
                {
                    _kernel.Get<ILogManager>().WriteFatal(ex);
                    if (ex.InnerException != null)
                        _kernel.Get<ILogManager>().WriteFatal(ex.InnerException);
                }
                else
                {
                    // With no kernel there is no logger, so the error goes to a temp-folder file.
                    // If that variable is unset, combining with an empty string leaves a file name
                    // relative to the current directory.
                    File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.flexappcleanup.error.log"), ex.ToString());

                }
                return 1;
            }
        }

        private static void FlexAppCleanup()
        {
            var logManager = _kernel.Get<ILogManager>();
            var settingsManager = _kernel.Get<ISettingsManager>();
            var appPaths = _kernel.Get<IAppPaths>();
            var command = _kernel.Get<IVhdExeCommand>();
            // A blank or whitespace Path setting falls back to the default FlexApp mount folder.
            var path = string.IsNullOrWhiteSpace(settingsManager.Path) ? appPaths.FlexAppDiaTempVhdMount : settingsManager.Path;
            logManager.WriteDebug($"path : {path}");

            var unusedVhdFiles = Directory.GetFiles(path, "*.vhd", SearchOption.AllDirectories);
            var unusedVhdxFiles = Directory.GetFiles(path, "*.vhdx", SearchOption.AllDirectories);

            var files = new List<string>();
            files.AddRange(unusedVhdFiles);
            files.AddRange(unusedVhdxFiles);

            // On Windows, a three-letter pattern such as *.vhd also matches longer extensions, so
            // disk.vhdx appears in both lists; Distinct keeps one copy.
            files = files.Distinct().ToList();
            
            logManager.WriteDebug("files :");
            files.ForEach(x => logManager.WriteDebug($"   {x}"));

            // Failures are logged at debug level and skipped, so one bad file does not stop the
            // rest.
            foreach (var file in files)
            {
                try
                {
                    command.Unmount(file, false);
                }
                catch (Exception e)
                {
                    logManager.WriteDebug($"error attempting to unmount. '{e.GetType().Name}' '{e.Message}'");
                }
            }
            // Deletion runs only after every unmount attempt, and only when the Delete setting is
            // true; delete errors are also logged and skipped.
            if (settingsManager.Delete)
            {
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        logManager.WriteDebug($"error attempting to delete. '{e.GetType().Name}' '{e.Message}'");
                    }
                }
            }
        }
    }
}
