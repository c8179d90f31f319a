/*
 * Runs one AppV command, chosen by the first command-line argument, and returns the outcome as a
 * process exit code. Main first detects help and console flags, then fills Settings.Default from
 * the command line and the config file. It then builds registry, WMI and computer-info services,
 * derives settings from them and creates the log manager. The command goes to an IAppVUtil, and
 * boolean queries map to 0 for true and 1 for false. Any exception is logged through a freshly
 * built logger, or written to a temp-folder file if that fails, and yields 1.
 */
using BrisaTec.ProfileUnity.Client.AppV;
using BrisaTec.ProfileUnity.Client.AppV.Properties;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace BrisaTec.ProfileUnity.Client.AppV
{
  internal class Program
  {
    /// <summary>
    /// Passing -1 attaches to the parent process's console, so output reaches the command window
    /// that launched the program.
    /// </summary>
    [DllImport("Kernel32.dll")]
    public static extern bool AttachConsole(int processId);

    [DllImport("kernel32.dll")]
    public static extern bool FreeConsole();

    internal static int Main(string[] args)
    {
      // flag1 marks that console output is wanted and is read again in the finally block; flag2
      // marks a help request.
      bool flag1 = false;
      bool flag2 = false;
      try
      {
        // /LogToConsole is honoured at any position and compared without regard to case.
        if (((IEnumerable<string>) Enumerable.ToList<string>((IEnumerable<string>) args)).Any<string>((Func<string, bool>) (s => s.Equals("/LogToConsole", StringComparison.OrdinalIgnoreCase))))
          flag1 = true;
        // Only the first argument is checked for help; a help request also turns on the console so
        // the usage text is visible.
        if (args.Length != 0 && (args[0].ToLowerInvariant() == "/h" || args[0].ToLowerInvariant() == "/help" || args[0].ToLowerInvariant() == "/?" || args[0].ToLowerInvariant() == "-h" || args[0].ToLowerInvariant() == "-help" || args[0].ToLowerInvariant() == "-?" || args[0].ToLowerInvariant() == "help" || args[0].ToLowerInvariant() == "?"))
        {
          flag2 = true;
          flag1 = true;
        }
        if (flag1)
          Program.AttachConsole(-1);
        if (flag2)
        {
          Program.Help();
          return 0;
        }
        // Both steps write into the shared Settings.Default instance before the settings and
        // logging objects below are created.
        new CommandLineArgsManager().Map(args, (object) Settings.Default);
        new ConfigFileManager((ILogManager) null).Update((object) Settings.Default);
        RegistryManager registryManager = new RegistryManager();
        WmiManager wmiManager = new WmiManager();
        ComputerInfo info = new ComputerInfo((IRegistryManager) registryManager, (IWmiManager) wmiManager);
        ISettingsManager settingsManager = (ISettingsManager) new SettingsManager(info);
        LogManager logManager = new LogManager(settingsManager.LogLevel, settingsManager.LogFile);
        ((ILogDebuggingInfo) new LogDebuggingInfo((IComputerInfo) info, (ILogManager) logManager)).Log((IEnumerable<string>) args, (object) settingsManager);
        // The exit code defaults to 0; here only IsEnabled and AppVClientIsHealthy can set it to
        // 1, and other failures surface as exceptions.
        int num = 0;
        IAppVUtil iappVutil = (IAppVUtil) new AppVUtil((ILogManager) logManager);
        // In debug mode no command runs and args[0] is not read. Otherwise commands match
        // case-insensitively, and with no arguments at all, reading args[0] throws and the catch
        // block returns 1.
        if (settingsManager.Debug)
          logManager.WriteInfo("Action: debug mode, nothing to do");
        else if (args[0].Equals("IsEnabled", StringComparison.InvariantCultureIgnoreCase))
          num = iappVutil.IsEnabled() ? 0 : 1;
        else if (args[0].Equals("EnableAppV", StringComparison.InvariantCultureIgnoreCase))
          iappVutil.EnableAppV();
        else if (args[0].Equals("AppVClientIsHealthy", StringComparison.InvariantCultureIgnoreCase))
          num = iappVutil.AppVClientIsHealthy() ? 0 : 1;
        else if (args[0].Equals("ReverseAll", StringComparison.InvariantCultureIgnoreCase))
          iappVutil.ReverseAll();
        else if (args[0].Equals("Reverse", StringComparison.InvariantCultureIgnoreCase))
        {
          // Needs the command, the file and the flag; too few arguments throw and end in exit code
          // 1 through the catch block.
          if (args.Length < 3)
            throw new ArgumentException("Reverse expected cmd line in form of: Reverse \"<file>\" \"<boolRemove>\"");
          string file = args[1];
          // Convert.ToBoolean accepts True or False in any case; any other text throws
          // FormatException, which is caught below.
          bool remove = Convert.ToBoolean(args[2]);
          iappVutil.Reverse(file, remove);
        }
        else if (args[0].Equals("Replay", StringComparison.InvariantCultureIgnoreCase))
        {
          if (args.Length < 3)
            throw new ArgumentException("Replay expected cmd line in form of: Replay \"<file>\" \"<boolGlobal>\"");
          string file = args[1];
          bool globalScope = Convert.ToBoolean(args[2]);
          iappVutil.Replay(file, globalScope);
        }
        else if (args[0].Equals("ReplayWithConfig", StringComparison.InvariantCultureIgnoreCase))
        {
          if (args.Length < 3)
            throw new ArgumentException("ReplayWithConfig expected cmd line in form of: ReplayWithConfig \"<file>\" \"<boolGlobal>\" [\"<deploymentConfigPath>\"] [\"<userConfigPath>\"]");
          string file = args[1];
          bool globalScope = Convert.ToBoolean(args[2]);
          // An absent argument and the literal text null both give null, so a user config can be
          // passed without a deployment config. For example, ReplayWithConfig pkg.appv true null
          // user.xml gives deploymentConfigPath null and userConfigPath user.xml.
          string deploymentConfigPath = args.Length > 3 ? (args[3] == "null" ? (string) null : args[3]) : (string) null;
          string userConfigPath = args.Length > 4 ? (args[4] == "null" ? (string) null : args[4]) : (string) null;
          iappVutil.ReplayWithConfig(file, globalScope, deploymentConfigPath, userConfigPath);
        }
        else
          throw new ArgumentException("unexpected args");
        // Reached only after a command completes without throwing.
        logManager.WriteInfo("exiting");
        return num;
      }
      catch (Exception ex)
      {
        // The logger is rebuilt here because the one in the try block is out of scope, and it may
        // never have been created if setup failed.
        try
        {
          RegistryManager registryManager = new RegistryManager();
          WmiManager wmiManager = new WmiManager();
          ISettingsManager settingsManager = (ISettingsManager) new SettingsManager((IComputerInfo) new ComputerInfo((IRegistryManager) registryManager, (IWmiManager) wmiManager));
          LogManager logManager = new LogManager(settingsManager.LogLevel, settingsManager.LogFile);
          logManager.WriteFatal(ex);
          if (ex.InnerException != null)
            logManager.WriteFatal(ex.InnerException);
        }
        catch
        {
          // Last resort when logging itself fails; if the temp variable is unset, Path.Combine
          // yields a bare file name in the current directory.
          File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.appv.error.log"), ex.ToString());
        }
        return 1;
      }
      finally
      {
        // Runs on every path, including the help return, and sends an Enter keystroke before
        // detaching from the console.
        if (flag1)
        {
          SendKeys.SendWait("{ENTER}");
          Program.FreeConsole();
        }
      }
    }

    /// <summary>
    /// Writes usage text to standard output, which Main attaches to the parent console before
    /// calling this.
    /// </summary>
    public static void Help()
    {
      Console.WriteLine("Usage    : BrisaTec.ProfileUnity.Client.AppV [<command>] [<file>] [<remove>] [<global>] [/LogPath <path>] [/LogLevel <level>] [/LogToConsole]");
      Console.WriteLine("Descr    : a tool to replay or reverse appv apps");
      Console.WriteLine("Example  :");
      Console.WriteLine("   BrisaTec.ProfileUnity.Client.AppV IsEnabled");
      Console.WriteLine("   BrisaTec.ProfileUnity.Client.AppV EnableAppV");
      Console.WriteLine("   BrisaTec.ProfileUnity.Client.AppV AppVClientIsHealthy");
      Console.WriteLine("   BrisaTec.ProfileUnity.Client.AppV ReverseAll");
      Console.WriteLine("   BrisaTec.ProfileUnity.Client.AppV Reverse \"<file>\" \"<boolRemove>\"");
      Console.WriteLine("   BrisaTec.ProfileUnity.Client.AppV Replay \"<file>\" \"<boolGlobal>\"");
      Console.WriteLine("Options  :");
      Console.WriteLine("Help");
      Console.WriteLine("   Display help");
      Console.WriteLine("IsEnabled");
      Console.WriteLine("   Returns 0 if AppV is enabled, 1 otherwise");
      Console.WriteLine("EnableAppV");
      Console.WriteLine("   Enables AppV");
      Console.WriteLine("AppVClientIsHealthy");
      Console.WriteLine("   Returns 0 if AppV is heathly, 1 otherwise");
      Console.WriteLine("ReverseAll");
      Console.WriteLine("   Reverses all AppV apps");
      Console.WriteLine("Reverse");
      Console.WriteLine("   Reverses an app");
      Console.WriteLine("Replay");
      Console.WriteLine("   Replays an app");
      Console.WriteLine("/LogToConsole");
      Console.WriteLine("   When run from a commandline, will log output to the command line too (in addition to the regular log).  Do NOT use without a cmd window!");
    }
  }
}
