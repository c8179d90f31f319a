/*
 * Console entry point: it prints a banner, applies command-line arguments and then the config file
 * to the default settings, and builds the Ninject kernel only if none is set yet. It then logs,
 * writes the embedded EULA, checks for admin rights and matching process bitness, and runs the VHD
 * compaction service. Main returns 0 on success and 1 after any caught exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.CompactVHD.IoC;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
	internal class Program
	{
		#region Fields
		public static string ProgramVersion = "CompactVHD v1.09";
		private static readonly string copyright = "(c) 2021 Contoso Systems, Inc. All Rights Reserved. - www.contoso.example";
		/// <summary>
		/// Main only reads this flag; when true, the closing log write in the finally block is
		/// skipped.
		/// </summary>
		public static bool LoggingFailure = false;
		internal static IKernel Kernel;
		#endregion

		internal static int Main(string[] args)
		{
			Console.WriteLine(@"  ___   ___   _  _  _____   ___   ___   ___  ");
			Console.WriteLine(@" / __| / _ \ | \| ||_   _| / _ \ / __| / _ \ ");
			Console.WriteLine(@"| (__ | (_) || .` |  | |  | (_) |\__ \| (_) |");
			Console.WriteLine(@" \___| \___/ |_|\_|  |_|   \___/ |___/ \___/ ");
			Console.WriteLine();

			Console.WriteLine(copyright);
			Console.WriteLine();
			var stopWatch = new Stopwatch();
			stopWatch.Start();
			var exitCode = 99;

			try
			{
				// Both settings steps run before the kernel exists, so any failure here is written
				// to the temp error file instead of the log.
				new CommandLineArgsManager().Map(args, Properties.Settings.Default);

				new ConfigFileManager().Update(Properties.Settings.Default);

				if (Kernel == null)
				{
					Kernel = IoCStartup.Startup();
				}

				Kernel.Get<ILogManager>().WriteInfo(copyright);

				Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());

				// The EULA is written before the permission and bitness checks, so it is extracted
				// even when those checks throw.
				ExtractEulaRtf();

				CheckForElevatedPermissions();

				CheckFor32vs64();

				Kernel.Get<ICompactVHDs>().Run();
				exitCode = 0;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				if (Kernel != null)
				{
					Kernel.Get<ILogManager>().WriteFatal(e.Message);
					if (e.InnerException != null)
					{
						Kernel.Get<ILogManager>().WriteFatal(e.InnerException);
					}
				}
				else
				{
					// If TEMP is unset, the empty string makes the path a bare file name in the
					// working directory.
					var fn = Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.compactvhd.error.log");
					Console.WriteLine("An unexpected error occurred, writing details to " + fn);
					File.WriteAllText(fn, e.ToString());
				}

				exitCode = 1;
			}
			finally
			{
				if (!LoggingFailure && Kernel != null)
				{
					Kernel.Get<ILogManager>().WriteInfo(copyright);
				}

				Console.WriteLine();
				Console.WriteLine(copyright);
				Console.WriteLine("Total Time = {0:0.00} secs", stopWatch.ElapsedMilliseconds / 1000.0);
				Console.WriteLine();
			}

			return exitCode;
		}

		private static void CheckForElevatedPermissions()
		{
			using (var id = WindowsIdentity.GetCurrent())
			{
				var p = new WindowsPrincipal(id);
				if (!p.IsInRole(WindowsBuiltInRole.Administrator))
				{
					throw new Exception("CompactVHD.exe must be run with elevated permissions (run as administrator).  For scheduled jobs, click 'Run with highest privileges'");
				}
			}
		}

		private static void CheckFor32vs64()
		{
			// For example, a 32-bit process on 64-bit Windows fails here.
			if (Environment.Is64BitOperatingSystem != Environment.Is64BitProcess)
			{
				throw new Exception("CompactVHD.exe was built incorrectly, the 'Prefer 32-bit' checkbox must NOT be checked");
			}
		}

		private static void ExtractEulaRtf()
		{
			var assembly = Assembly.GetExecutingAssembly();
			using (var s = assembly.GetManifestResourceStream("BrisaTec.ProfileUnity.Client.CompactVHD.eula.rtf"))
			using (var filestream = new FileStream("eula.rtf", FileMode.Create))
			{
				s.CopyTo(filestream);
			}
		}
	}
}
