/*
 * Runs a console tool that starts, stops or restarts a named service. Run either prints help, or
 * copies command-line arguments onto the application settings, builds the Ninject kernel, logs
 * debugging information and passes control to the resolved IService. Any exception makes Run
 * return 1 instead of 0. It is logged through the kernel if one exists; otherwise it goes to a
 * file in the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.ServiceManager.IoC;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.ServiceManager
{
  internal class Main
  {
    #region Public Properties

    /// <summary>
    /// Built on the first Run that finds it null and reused by later calls; a kernel assigned
    /// before Run is kept.
    /// </summary>
    internal static IKernel Kernel;

    #endregion

    #region Public Methods

    internal static int Run(string[] args)
    {
      try
      {
        if (args.Contains("/?") || args.Contains("-?"))
        {
          WriteHelp();
          return 0;
        }

        // The allowed list is saved before mapping and written back afterwards, so any
        // /AllowedServiceShortNames argument is discarded and only the configuration file can set
        // it.
        var sAllowed = Properties.Settings.Default.AllowedServiceShortNames;
        new CommandLineArgsManager().Map(args, Properties.Settings.Default);
        Properties.Settings.Default.AllowedServiceShortNames = sAllowed;

        if (Kernel == null)
        {
          Kernel = IoCStartup.Startup();
        }

        // Records the raw arguments and settings before the service acts, so a failing run still
        // leaves its inputs in the log.
        Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());

        Kernel.Get<IService>().Run();

        return 0;
      }
      catch (Exception e)
      {
        // Kernel is still null when IoCStartup.Startup itself threw, so no log manager can be
        // resolved.
        if (Kernel != null)
        {
          Kernel.Get<ILogManager>().WriteFatal(e);
          // Only one level of inner exception is written; deeper ones appear only inside their
          // parent's text.
          if (e.InnerException != null)
          {
            Kernel.Get<ILogManager>().WriteFatal(e.InnerException);
          }
        }
        else
        {
          // If "temp" is unset, combining with an empty string leaves the bare file name, which
          // resolves against the current directory. Each failure overwrites the previous file.
          File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.client.servicemanager.error.log"), e.ToString());
        }
        return 1;
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Reached only from the help check, which returns before settings are mapped or the kernel is
    /// built.
    /// </summary>
    private static void WriteHelp()
    {
      Console.WriteLine("");
      Console.WriteLine("Description:");
      Console.WriteLine("ServiceManager.exe starts and stops services.");
      Console.WriteLine("");
      Console.WriteLine("Usage:");
      Console.WriteLine("exe /ServiceShortName service /Action action");
      Console.WriteLine("");
      Console.WriteLine("Options:");
      Console.WriteLine("/ServiceShortName The short name of the service to act on.");
      Console.WriteLine("/Action           The action to perform.");
      Console.WriteLine("                  Valid values are Start/Stop/Restart.");
      Console.WriteLine("/LogLevel         The level to log at.");
      Console.WriteLine("                  Valid values are Fatal/Error/Warning/Info/Debug.");
      Console.WriteLine("                  Default is Fatal.");
      Console.WriteLine("/LogPath          The path where the log will be written.");
      Console.WriteLine("                  May use environment variables.");
      Console.WriteLine("                  Default is blank.");
      Console.WriteLine("                  If not provided then defaults to %temp%.");
      Console.WriteLine("/LogName          The name of the log file.");
      Console.WriteLine("                  May use environment variables.");
      Console.WriteLine("                  Default is blank.");
      Console.WriteLine("                  If not provided then defaults to servicemanager_domain_user_time.log");
      Console.WriteLine("/AllowedServiceShortNames");
      Console.WriteLine("                  A comma delimited list of services the exe is allowed to operate on.");
      Console.WriteLine("                  May only be set via configuration file.");
      Console.WriteLine("                  Spooler is always on the allowed list.");
      Console.WriteLine("/?                This message.");
      Console.WriteLine("");
      Console.WriteLine("Notes:");
      Console.WriteLine("All options may be set via command line or via configuration file,");
      Console.WriteLine("except for AllowedServiceShortNames which may only be set via configuration file.");
    }

    #endregion
  }
}
