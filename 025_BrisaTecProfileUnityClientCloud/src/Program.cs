/*
 * Runs a command-line download from S3, Azure or Google storage to the local disk. Main fills
 * Settings.Default from the arguments and the config file, then wires by hand the settings
 * manager, the log manager, the provider credentials and configurations, the combined cloud file
 * system and the SecondaryPath resolver into static fields. It then dispatches on the Cmd setting
 * to FileCopyToLocal or DirCopyToLocal, which read those fields and further settings. Stopwatches
 * time each phase, and the totals are printed at the end. All output goes through
 * ConsoleWriteLine, so once the log manager exists it goes to the log manager instead of the
 * console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Cloud
{
  internal class Program
  {


     /// <summary>
     /// Only the member names matter: Main compares Cmd.ToString() with the Cmd setting ignoring
     /// case, so the numeric values are never used.
     /// </summary>
     enum Cmd
     {
        DirCopyToLocal = 0,
        FileCopyToLocal = 1
     }

     /// <summary>
     /// These are static and started and stopped in Main and the two commands; the Search and Write
     /// watches only run during a command.
     /// </summary>
     private static readonly Stopwatch stopwatchOverall = new Stopwatch();
     private static readonly Stopwatch stopwatchMapArgs = new Stopwatch();
     private static readonly Stopwatch stopwatchManualFileSystemGet = new Stopwatch();
     private static readonly Stopwatch stopwatchManualCredsGet = new Stopwatch();
     private static readonly Stopwatch stopwatchCmd = new Stopwatch();
     private static readonly Stopwatch stopwatchSearch = new Stopwatch();
     private static readonly Stopwatch stopwatchWrite = new Stopwatch();

     /// <summary>
     /// These three fields are set in Main before any command runs; the commands assume they are
     /// non-null.
     /// </summary>
     private static ICloudFileSystem _fileSystem;
     private static ILogManager _logManager;
     private static ISecondaryPath _secondaryPath;

     /// <summary>
     /// Returns 0 after a finished command or after help, and 1 for an unknown Cmd or any
     /// exception.
     /// </summary>
     internal static int Main(string[] args)
     {

        try
        {
           stopwatchOverall.Start();
           stopwatchMapArgs.Start();
           // Everything below reads Settings.Default, so the arguments and the config file must be
           // applied first.
           new CommandLineArgsManager().Map(args, Properties.Settings.Default);
           new ConfigFileManager().Update(Properties.Settings.Default);
           stopwatchMapArgs.Stop();

           stopwatchManualFileSystemGet.Start();

           IRegistryManager registryManager = new RegistryManager();
           // A separate RegistryManager is passed to ComputerInfo, while registryManager is shared
           // by the credential file managers and SecondaryPath.
           ISettingsManager settingsManager = new SettingsManager(new ComputerInfo(new RegistryManager(), new WmiManager()), new EnvironmentVariableTranslator());

           // LogFile builds a new timestamped name on each read; it is read once here, so the
           // whole run writes to a single file name.
           _logManager = new LogManager(settingsManager.LogLevel, settingsManager.LogFile);

           stopwatchManualCredsGet.Start();
           // Each provider's credential and configuration get their own file manager instance. The
           // cast to the concrete type throws InvalidCastException if Create returns another type,
           // and the catch below reports it.
           S3Credential s3Credential = (S3Credential)new S3CredentialProvider(new S3CredentialFileManager(registryManager, settingsManager, _logManager)).Create(null);
           stopwatchManualCredsGet.Stop();

           S3Configuration s3Config = (S3Configuration)new S3ConfigurationProvider(new S3CredentialFileManager(registryManager, settingsManager, _logManager)).Create(null);

           AzureCredential azureCredential = (AzureCredential)new AzureCredentialProvider(new AzureCredentialFileManager(registryManager, settingsManager, _logManager)).Create(null);
           AzureConfiguration azureConfig = (AzureConfiguration)new AzureConfigurationProvider(new AzureCredentialFileManager(registryManager, settingsManager, _logManager)).Create(null);
           // The AzureUseSas setting, which defaults to True, overwrites whatever the Azure
           // configuration provider produced.
           azureConfig.UseSas = Properties.Settings.Default.AzureUseSas;

           // Google's file managers take no settings manager, unlike the S3 and Azure ones.
           GoogleCredential googleCredential = (GoogleCredential)new GoogleCredentialProvider(new GoogleCredentialFileManager(registryManager, _logManager)).Create(null);
           GoogleConfiguration googleConfig = (GoogleConfiguration)new GoogleConfigurationProvider(new GoogleCredentialFileManager(registryManager, _logManager)).Create(null);

           _fileSystem = FileSystemFactory.Cloud(s3Credential, s3Config, azureCredential, azureConfig, googleCredential, googleConfig);
           // SecondaryPath is given every per-provider file system plus the Windows one, and the
           // commands use it to turn the requested source into an accessible path before reading
           // it.
           _secondaryPath = new SecondaryPath(new Common.Credential.CloudFileSystemPunc(_fileSystem.S3FileSystem, _fileSystem.AzureFileSystem, _fileSystem.GoogleFileSystem, _fileSystem.WinFileSystem), _logManager, registryManager);

           stopwatchManualFileSystemGet.Stop();

           // The help check runs only after all credential and file system setup above, so a
           // failure there is reported before help can be shown. Only the first argument is
           // checked: "/HELP" matches ignoring case, but "--help" does not.
           if (args != null && args.Length > 0)
           {
              // check for the usual help args
              if (
                 string.Equals(args[0], "-h", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(args[0], "-help", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(args[0], "-?", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(args[0], "/h", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(args[0], "/help", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(args[0], "/?", StringComparison.OrdinalIgnoreCase))
              {
                 // _logManager is already set at this point, so the help text goes to the log
                 // manager rather than the console.
                 Help();
                 return 0;
              }
           }

           stopwatchCmd.Start();
           // Comparison ignores case, so "/Cmd filecopytolocal" selects FileCopyToLocal.
           if (string.Equals(Properties.Settings.Default.Cmd, Cmd.FileCopyToLocal.ToString(), StringComparison.OrdinalIgnoreCase))
           {
              FileCopyToLocal();
           }
           else if (string.Equals(Properties.Settings.Default.Cmd, Cmd.DirCopyToLocal.ToString(), StringComparison.OrdinalIgnoreCase))
           {
              DirCopyToLocal();
           }
           else
           {
              ConsoleWriteLine(string.Format("unknown cmd {0}", (object)Properties.Settings.Default.Cmd));
              Help();
              ConsoleWriteLine("Exiting");
              // This early return skips the timing summary below.
              return 1;
           }
           stopwatchCmd.Stop();

           stopwatchOverall.Stop();

           ConsoleWriteLine(string.Format("Time MapArgs             : {0}", (object)stopwatchMapArgs.Elapsed));
           // The "CredsGet" line reports stopwatchManualFileSystemGet, which spans the whole setup
           // from settings to SecondaryPath.
           ConsoleWriteLine(string.Format("Time CredsGet            : {0}", (object)stopwatchManualFileSystemGet.Elapsed));
           ConsoleWriteLine(string.Format("Time Cmd (total)         : {0}", (object)stopwatchCmd.Elapsed));
           // Search time only appears after DirCopyToLocal; FileCopyToLocal never starts that
           // watch, so its Ticks stay 0.
           if (stopwatchSearch.Elapsed.Ticks > 0L)
              ConsoleWriteLine(string.Format("Time Cmd (Search)        : {0}", (object)stopwatchSearch.Elapsed));
           if (stopwatchWrite.Elapsed.Ticks > 0L)
              ConsoleWriteLine(string.Format("Time Cmd (Write)         : {0}", (object)stopwatchWrite.Elapsed));
           ConsoleWriteLine(string.Format("Time Overall             : {0}", (object)stopwatchOverall.Elapsed));

           return 0;
        }
        catch (Exception ex)
        {
           // If the exception came before _logManager was assigned, these lines go to the console;
           // otherwise they go to the log manager.
           ConsoleWriteLine("Error      : " + ex.GetType().Name);
           ConsoleWriteLine("Message    : " + ex.Message);
           ConsoleWriteLine("StackTrace : " + ex.StackTrace);
           if (ex.InnerException != null)
           {
              ConsoleWriteLine("Inner Error : " + ex.InnerException.GetType().Name);
              ConsoleWriteLine("Message     : " + ex.InnerException.Message);
              ConsoleWriteLine("StackTrace  : " + ex.InnerException.StackTrace);
           }
           ConsoleWriteLine("Exiting");
           return 1;
        }
     }

      /// <summary>
      /// Lists the switches that the argument manager maps onto the same-named properties of
      /// Settings.Default.
      /// </summary>
      private static void Help()
      {
         ConsoleWriteLine("Command line based cloud storage provider I/O");
         ConsoleWriteLine("");
         ConsoleWriteLine("Cloud.exe /Cmd FileCopyToLocal /Source [path] /Destination [path]");
         ConsoleWriteLine("Cloud.exe /Cmd DirCopyToLocal /Source [path] /Destination [path] /SearchPattern [pattern] /SearchPattern2 [pattern] /SearchOption [option]");
         ConsoleWriteLine("");
         ConsoleWriteLine("Example:");
         ConsoleWriteLine("BrisaTec.ProfileUnity.Client.Cloud.exe /Cmd FileCopyToLocal /Source \"AZ://configurations/myconfig.ini\" /Destination \"%userprofile%\\desktop\\myfile.7z\" /Overwrite True");
         ConsoleWriteLine("");
         ConsoleWriteLine("   /Cmd Command to perfom.  Valid values: FileCopyToLocal, DirCopyToLocal");
         ConsoleWriteLine("   /Source Path to source file or directory.  Format: S3://bucket/key, AZ://container/blob, GS://bucket/object");
         ConsoleWriteLine("   /Destination Path to destination file or directory.");
         ConsoleWriteLine("   /SearchPattern Pattern used in DirCopyToLocal.  Optional.  Default: *");
         ConsoleWriteLine("   /SearchPattern2 Pattern used in DirCopyToLocal.  Optional.  Default: emptystring");
         ConsoleWriteLine("   /SearchOption Option used in DirCopyToLocal.  Optional.  Valid values: AllDirectories, TopDirectoryOnly.  Default: TopDirectoryOnly");
         ConsoleWriteLine("   /AzureUseSas For azure, switch between 'regular' and sas credentials.  Optional.  Default: True");
         ConsoleWriteLine("   /Help displays this text");
      }

      private static void FileCopyToLocal()
      {
         // Expands %VAR% references, so "%userprofile%\desktop\x.7z" becomes the current user's
         // desktop path.
         string source = Environment.ExpandEnvironmentVariables(Properties.Settings.Default.Source);
         string destination = Environment.ExpandEnvironmentVariables(Properties.Settings.Default.Destination);
         bool overwrite = Properties.Settings.Default.Overwrite;

         ConsoleWriteLine("Cmd         : " + Properties.Settings.Default.Cmd);
         ConsoleWriteLine("Source      : " + source);
         ConsoleWriteLine("Destination : " + destination);
         ConsoleWriteLine(string.Format("Overwrite   : {0}", (object)overwrite));

         stopwatchWrite.Start();
         // The path that is downloaded is the one SecondaryPath returns, which may differ from the
         // Source setting; only the original is printed above.
         source = _secondaryPath.GetAccessibleFile(source, "source");
         // Unlike DirCopyToLocal, this passes the Overwrite setting through.
         _fileSystem.File.Download(source, destination, overwrite);
         stopwatchWrite.Stop();
      }

      private static void DirCopyToLocal()
      {
         string sourceDirectory = Environment.ExpandEnvironmentVariables(Properties.Settings.Default.Source);
         string destinationDirectory = Environment.ExpandEnvironmentVariables(Properties.Settings.Default.Destination);
         string searchPattern = Properties.Settings.Default.SearchPattern;
         string searchPattern2 = Properties.Settings.Default.SearchPattern2;
         string searchOption = Properties.Settings.Default.SearchOption;

         // An empty pattern falls back to "*"; an empty SearchPattern2 is left empty and turns off
         // the second search.
         if (string.IsNullOrEmpty(searchPattern))
            searchPattern = "*";

         if (string.IsNullOrEmpty(searchOption))
            searchOption = "TopDirectoryOnly";

         // Only the exact, case-sensitive text "TopDirectoryOnly" picks top level. Any other
         // value, such as "topdirectoryonly" or a typo, gives AllDirectories.
         SearchOption searchOptionEnum =
            (searchOption == "TopDirectoryOnly") ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;

         ConsoleWriteLine("Cmd            : " + Properties.Settings.Default.Cmd);
         ConsoleWriteLine("Source         : " + sourceDirectory);
         ConsoleWriteLine("Destination    : " + destinationDirectory);
         ConsoleWriteLine("SearchPattern  : " + searchPattern);
         ConsoleWriteLine("SearchPattern2 : " + searchPattern2);
         ConsoleWriteLine(string.Format("SearchOption   : {0}", (object)searchOptionEnum));

         List<string> files = new List<string>();

         stopwatchSearch.Start();
         // The later prefix replacement uses this resolved folder, not the original Source
         // setting.
         sourceDirectory = _secondaryPath.GetAccessibleFolder(sourceDirectory, "source");
         ConsoleWriteLine("getfiles '" + sourceDirectory + "'");
         string[] testPattern1 = _fileSystem.Directory.GetFiles(sourceDirectory, searchPattern, searchOptionEnum);

         string[] testPattern2 = null;
         if (!string.IsNullOrEmpty(searchPattern2))
         {
            ConsoleWriteLine("getfiles '" + sourceDirectory + "'");
            testPattern2 = _fileSystem.Directory.GetFiles(sourceDirectory, searchPattern2, searchOptionEnum);
         }

         // Results are concatenated without removing duplicates, so a file matching both patterns
         // is listed and downloaded twice.
         if (testPattern1 != null && testPattern1.Length > 0)
         {
            files.AddRange(testPattern1);
            ConsoleWriteLine("search pattern 1, " + searchPattern + " found:");
            foreach (string s in testPattern1)
            {
               ConsoleWriteLine("   " + s);
            }
         }

         if (testPattern2 != null && testPattern2.Length > 0)
         {
            files.AddRange(testPattern2);
            ConsoleWriteLine("search pattern 2, " + searchPattern2 + " found:");
            foreach (string s in testPattern2)
            {
               ConsoleWriteLine("   " + s);
            }
         }

         if (files.Count > 0)
         {
            ConsoleWriteLine("all files found:");
         }
         foreach (string s in files)
         {
            ConsoleWriteLine("   " + s);
         }
         stopwatchSearch.Stop();

         stopwatchWrite.Start();
         {
            string srcToReplace = sourceDirectory.Replace("/", "\\");

            if (files.Count > 0)
            {
               ConsoleWriteLine("writing:");
            }
            foreach (string s in files)
            {
               // Replace is ordinal and replaces every occurrence. A listed path that does not
               // contain the folder text exactly as written keeps its cloud form as dst.
               string dst = s.Replace("/", "\\").Replace(srcToReplace, destinationDirectory);
               ConsoleWriteLine("   source     : " + s);
               ConsoleWriteLine("   destination: " + dst);

               // Directory copies always overwrite, whatever the Overwrite setting says.
               _fileSystem.File.Download(s, dst, true);

               // Checks the local disk after the download, as a per-file confirmation in the
               // output.
               ConsoleWriteLine(string.Format("   destination exists: {0}", (object)System.IO.File.Exists(dst)));
            }
            stopwatchWrite.Stop();
         }
      }

      /// <summary>
      /// All output goes to the log manager at Info level once it exists, so it then only appears
      /// where that logger writes. Before that, output goes to the console.
      /// </summary>
      private static void ConsoleWriteLine(string message)
      {
         if (_logManager != null) _logManager.WriteInfo(message); else Console.WriteLine(message);
      }
   }
}
