/*
 * Console tool that writes one registry value per group of the current Windows user, named by
 * account and holding the SID. Main handles help, merges command-line and config-file values into
 * Settings.Default, builds the container, and runs TokenCache. Each step is timed and the
 * durations are logged at the end. Failures are logged through the container, or written to a temp
 * file if it was never built.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Common.IoC;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.TokenCache.IoC;
using BrisaTec.ProfileUnity.Client.TokenCache.Properties;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.TokenCache
{
	internal class Program
	{
		private const string FlagHelp1 = "/h";
		private const string FlagHelp2 = "/help";
		private const string FlagHelp3 = "/?";
		/// <summary>
		/// Created once in Main and reused; the catch block checks it to decide where errors go.
		/// </summary>
		private static IKernel Kernel;

		private static int Main(string[] args)
		{
			try
			{
				var osEvt = new Stopwatch();
				osEvt.Start();

				// Only the first argument is checked, case-insensitively, so "/HELP" or "/?"
				// prints help and exits 0 before anything else runs.
				if ((args != null && args.Length > 0 && args[0].ToLowerInvariant() == FlagHelp1)
				    || (args != null && args.Length > 0 && args[0].ToLowerInvariant() == FlagHelp2)
				    || (args != null && args.Length > 0 && args[0].ToLowerInvariant() == FlagHelp3))
				{
					Help();
					return 0;
				}

				var swArgMap = new Stopwatch();
				swArgMap.Start();
				// Settings must be filled before the container is built, because IoCStartup reads
				// LogLevel and the logger binding reads LogFile at that time.
				new CommandLineArgsManager().Map(args, Settings.Default);
				new ConfigFileManager(null).Update(Settings.Default, null);
				swArgMap.Stop();

				var swIoC = new Stopwatch();
				swIoC.Start();
				if (Kernel == null)
				{
					Kernel = IoCStartup.Startup();
				}

				swIoC.Stop();

				var swDebug = new Stopwatch();
				swDebug.Start();
				Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());
				Kernel.Get<ILogManager>().WriteInfo("starting");
				swDebug.Stop();

				var swTokenCache = new Stopwatch();
				swTokenCache.Start();
				TokenCache(Kernel.Get<ISettingsManager>().RegPath, Kernel.Get<IRegistryManager>(), Kernel.Get<ILogManager>());
				swTokenCache.Stop();

				osEvt.Stop();
				Kernel.Get<ILogManager>().WriteInfo($"duration step 1 arg mapping  : {swArgMap.Elapsed}");
				Kernel.Get<ILogManager>().WriteInfo($"duration step 2 ioc init     : {swIoC.Elapsed}");
				Kernel.Get<ILogManager>().WriteInfo($"duration step 3 debug header : {swDebug.Elapsed}");
				Kernel.Get<ILogManager>().WriteInfo($"duration step 4 tokencache   : {swTokenCache.Elapsed}");
				Kernel.Get<ILogManager>().WriteInfo($"duration overall             : {osEvt.Elapsed}");
				Kernel.Get<ILogManager>().WriteInfo("exiting");
				return 0;
			}
			catch (Exception e)
			{
				// If IoCStartup itself throws, Kernel stays null and the error falls through to
				// the temp file instead.
				if (Kernel != null)
				{
					Kernel.Get<ILogManager>().WriteFatal(e);
					if (e.InnerException != null)
					{
						Kernel.Get<ILogManager>().WriteFatal(e.InnerException);
					}
				}
				else
				{
					// When the "temp" variable is missing, Path.Combine with "" gives a bare file
					// name, so the file lands in the current directory; the exit code is 1 either
					// way.
					File.WriteAllText(
						Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.tokencache.error.log"),
						e.ToString());
				}

				return 1;
			}
		}

		private static void TokenCache(string regPath, IRegistryManager registryManager, ILogManager logManager)
		{
			logManager.WriteDebug("regPath         : " + regPath);
			// The default RegPath is "", which fails this prefix check, so a run without /RegPath
			// only logs an error and writes nothing.
			if (!regPath.StartsWith(@"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity", StringComparison.OrdinalIgnoreCase))
			{
				logManager.WriteError("input regPath did not start with 'HKEY_CURRENT_USER\\Software\\Renvetor Labs\\ProfileUnity', will not process");
				return;
			}

			var identity = WindowsIdentity.GetCurrent();
			logManager.WriteDebug($"windowsIdentity : {identity}");
			var groups = identity.Groups;
			if (groups == null)
			{
				logManager.WriteWarning("windows identity retrieval returned null group, will not process.");
				return;
			}

			// Each group is an IdentityReference; its string form is parsed back into a
			// SecurityIdentifier so it can be translated.
			foreach (var group in groups)
			{
				logManager.WriteDebug("");
				var sid = new SecurityIdentifier(group.ToString());
				logManager.WriteDebug($"sid       : {sid}");
				string sidNtAccountName;
				try
				{
					// Translation yields a "DOMAIN\name" account name; a group that cannot be
					// mapped throws and is skipped without stopping the loop.
					sidNtAccountName = sid
					                   .Translate(typeof(NTAccount))
					                   .Value;
					logManager.WriteDebug($"groupName : {sidNtAccountName}");
				}
				catch (Exception e)
				{
					logManager.WriteWarning($"sid produced an {e.GetType().Name}, with message {e.Message}, will not write to reg.");
					continue;
				}

				// The account name becomes the value name and the SID the string data, e.g. value
				// "BUILTIN\Users" with data "S-1-5-32-545".
				registryManager.SetValue(
					regPath,
					sidNtAccountName,
					sid,
					Microsoft.Win32.RegistryValueKind.String,
					Microsoft.Win32.RegistryView.Default);
			}
		}

		private static void Help()
		{
			const string help = @"Sets adds reg entries to a registry path that in the form of domain\username=sid

BrisaTec.ProfileUnity.Client.TokenCache /RegPath ""<<key>>""

Notes:
   /RegPath specify the key to set
Examples:
   BrisaTec.ProfileUnity.Client.TokenCache /RegPath ""HKEY_CURRENT_USER\SampleTest\Test""";

			Console.WriteLine(help);
		}
	}
}
