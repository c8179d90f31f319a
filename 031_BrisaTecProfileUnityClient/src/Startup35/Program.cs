/*
 * A console entry point that runs an update executable from its own folder, forwarding its own
 * argument text unchanged, and then schedules removal of an installer folder. Main initializes the
 * Logger and decides whether to pause at exit. It then gets the arguments from GetArgs, runs the
 * updater through Run and waits for it, and finally calls CleanupMsiInstaller. Main returns 1 only
 * when an exception escapes; the updater's exit code is logged but does not change the result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using BrisaTec.ProfileUnity.Client.Startup35.Properties;

namespace BrisaTec.ProfileUnity.Client.Startup35
{
	internal class Program
	{
		/// <summary>
		/// This stays false until the settings are read, so a failure in Logger.Initialize never
		/// leads to a pause.
		/// </summary>
		private static bool _waitOnExit;

		private static int Main(string[] arguements)
		{
			// Setting the console size can throw, for example when there is no console window, and
			// that is not fatal.
			try
			{
				Console.SetBufferSize(100, 1000);
				Console.SetWindowSize(100, 50);
			}
			catch
			{
				Console.WriteLine("unable to set console buffer, window size, continuing...");
			}

			try
			{
				Logger.Initialize();


				_waitOnExit = Settings.Default.WaitOnExit;

				// The flag is matched ignoring case and takes the next argument. "/WaitOnExit
				// false" gives false, a value TryParse rejects also gives false, and the flag as
				// the last argument keeps the settings value. GetArgs still forwards the flag and
				// its value to the updater.
				if (arguements != null)
				{
					var index = Array.FindIndex(arguements.Select(x => x.ToLower()).ToArray(),
						x => x == "/waitonexit");
					if (index >= 0 && index + 1 < arguements.Length)
					{
						bool.TryParse(arguements[index + 1], out _waitOnExit);
					}

					Console.WriteLine($"/WaitOnExit {_waitOnExit}");
				}


				// The entry assembly, not the process's main module: under Mono that module is mono itself.
				var startupUpdateExe =
					Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? "",
						"BrisaTec.ProfileUnity.Client.Startup.Update.exe");
				Logger.WriteInfo("startupUpdateExe: " + startupUpdateExe);
				Logger.WriteInfo("Launching startup.update.exe...");


				var args = GetArgs();
				Logger.WriteInfo("using args: " + args);

				var launchStartupUpdateExeResult = LaunchStartupUpdateExe(startupUpdateExe, args);
				Logger.WriteInfo($"launchStartupUpdateExeResult: {launchStartupUpdateExeResult}");

				//clean up the MSI folder
				CleanupMsiInstaller();

				Logger.WriteInfo("Finished.");
				return 0;
			}
			catch (Exception ex)
			{
				try
				{
					Logger.WriteFatal(ex);
				}
				catch
				{
					// If the logger itself fails, the exception text goes to a fixed file in the
					// folder named by the temp variable.
					File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.startup.error.log"), ex.ToString());
				}

				return 1;
			}
			finally
			{
				// This runs after the return value is set, on every path. It pauses only for a
				// non-system account when _waitOnExit is true.
				bool isSystemAccount;
				using (var identity = WindowsIdentity.GetCurrent())
				{
					isSystemAccount = identity.IsSystem;
				}

				try
				{
					Logger.WriteInfo($"isSystemAccount={isSystemAccount}, _waitOnExit={_waitOnExit}, !isSystemAccount && _waitOnExit={!isSystemAccount && _waitOnExit}");
				}
				catch
				{
					// The logger may not be usable here, for example when Initialize failed.
				}
				if (!isSystemAccount && _waitOnExit)
				{
					try
					{
						Logger.WriteInfo("Press any key to continue...");
						Console.ReadKey();
					}
					catch
					{
						Logger.WriteWarning("finally block error!");
					}
				}
			}
		}

		/// <summary>
		/// every excution type (dev, 3.4.0, and the rest) has some difference in how the args are sent to Startup.exe
		/// this method figures them out for all cases
		/// </summary>
		private static string GetArgs()
		{
			// Keeps whatever follows the first occurrence of this program's file name, trying the
			// name plus quote and space, then plus space, then plus quote, then the bare name. For
			// example, "C:\dir\app.exe" /x "a b" matches the first form and yields /x "a b" with
			// its quoting intact. If no form matches, the whole command line is returned trimmed.
			var commandLine = Environment.CommandLine;
			var fileName1 = Path.GetFileName(Assembly.GetEntryAssembly().Location) + "\" "; //with quote and space
			var fileName2 = Path.GetFileName(Assembly.GetEntryAssembly().Location) + " "; //with space
			var fileName3 = Path.GetFileName(Assembly.GetEntryAssembly().Location) + "\""; //with quote
			var fileName4 = Path.GetFileName(Assembly.GetEntryAssembly().Location); //as is

			var index1 = commandLine.IndexOf(fileName1, StringComparison.Ordinal);
			var index2 = commandLine.IndexOf(fileName2, StringComparison.Ordinal);
			var index3 = commandLine.IndexOf(fileName3, StringComparison.Ordinal);
			var index4 = commandLine.IndexOf(fileName4, StringComparison.Ordinal);

			Logger.WriteInfo("Environment.CommandLine: " + Environment.CommandLine);
			Logger.WriteInfo("index1: " + index1);
			Logger.WriteInfo("index2: " + index2);
			Logger.WriteInfo("index3: " + index3);
			Logger.WriteInfo("index4: " + index4);


			if (index1 >= 0)
			{
				commandLine = commandLine.Substring(index1 + fileName1.Length);
			}
			else if (index2 >= 0)
			{
				commandLine = commandLine.Substring(index2 + fileName2.Length);
			}
			else if (index3 >= 0)
			{
				commandLine = commandLine.Substring(index3 + fileName3.Length);
			}
			else if (index4 >= 0)
			{
				commandLine = commandLine.Substring(index4 + fileName4.Length);
			}

			commandLine = commandLine.Trim();
			return commandLine;
		}

		/// <summary>
		/// Returns true only for exit code 0.
		/// </summary>
		private static bool LaunchStartupUpdateExe(string startupUpdateExe, string args)
		{
			Logger.WriteDebug("LaunchStartupUpdateExe exe=" + startupUpdateExe);
			Logger.WriteDebug("LaunchStartupUpdateExe args=" + args);

			var result = Run(startupUpdateExe, args);
			if (result != 0)
			{
				Logger.WriteDebug("result: " + result);
			}

			return result == 0;
		}

		/// <summary>
		/// Output and error are read asynchronously and echoed to this console line by line while
		/// WaitForExit blocks. A missing file makes Start throw, and Main catches that.
		/// </summary>
		private static int Run(string fileName, string arguments, string workingDirectory = null)
		{
			var p = new Process();
			if (workingDirectory != null)
			{
				p.StartInfo.WorkingDirectory = workingDirectory;
			}

			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.FileName = fileName;
			p.StartInfo.Arguments = arguments;
			p.OutputDataReceived += (sender, args) => { Console.WriteLine(args.Data); };
			p.ErrorDataReceived += (sender, args) => { Console.Error.WriteLine(args.Data); };
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			p.WaitForExit();
			return p.ExitCode;
		}

		/// <summary>
		/// Nothing happens when the fixed installer folder is absent. Otherwise it writes a batch
		/// script to temp, replacing any earlier copy, and starts it without waiting, so the script
		/// can outlive this process.
		/// </summary>
		private static void CleanupMsiInstaller()
		{
			var baseFolder = @"C:\Program Files (x86)\Renvetor Labs\ProfileUnity\Client\Startup";
			var oneMoreUp = @"C:\Program Files (x86)\Renvetor Labs\ProfileUnity\Client";
			var twoMoreUp = @"C:\Program Files (x86)\Renvetor Labs\ProfileUnity";
			var threeMoreUp = @"C:\Program Files (x86)\Renvetor Labs";

			if (!Directory.Exists(baseFolder))
			{
				Logger.WriteDebug("msi installer dir does not exists, will not remove");
				return;
			}

			Logger.WriteDebug("msi installer dir exists, will remove: " + baseFolder);

			var tmpDirPath = Environment.GetEnvironmentVariable("temp") ?? "";
			var batPath = Path.Combine(tmpDirPath, "proumsicleanup.bat");
			if (File.Exists(batPath))
			{
				File.Delete(batPath);
			}

			File.WriteAllText(batPath, BuildCleanupBat(baseFolder, oneMoreUp, twoMoreUp, threeMoreUp));

			var p = new Process
			{
				StartInfo =
				{
					WorkingDirectory = Environment.GetEnvironmentVariable("temp") ?? "",
					UseShellExecute = false,
					CreateNoWindow = true,
					FileName = batPath,
					Arguments = "> %temp%\\proumsicleanup.bat.txt 2>&1"
				}
			};
			p.Start();
		}

		/// <summary>
		/// The pings give a delay of roughly four seconds before the folder is removed with its
		/// contents. The parent folders are removed without /s, so each goes only if it is already
		/// empty. %~f0 makes the script delete itself last.
		/// </summary>
		private static string BuildCleanupBat(string folder, params string[] moreFolders)
		{
			var sb = new StringBuilder();
			sb.AppendLine("@ECHO OFF");
			sb.AppendLine("SETLOCAL");
			sb.AppendLine("ECHO ping -n 5 127.0.0.1");
			sb.AppendLine("ping -n 5 127.0.0.1 > nul");
			sb.AppendLine(@"RMDIR /s /q """ + folder + @"""");
			foreach (var moreFolder in moreFolders)
			{
				sb.AppendLine(@"ECHO RMDIR """ + moreFolder + @"""");
				sb.AppendLine(@"RMDIR """ + moreFolder + @"""");
			}

			sb.AppendLine("ECHO DEL \"%~f0\"");
			sb.AppendLine("DEL \"%~f0\"");
			return sb.ToString();
		}
	}
}
