/*
 * Finds the external build tools on this machine and wraps each as a console step that returns a
 * process exit code. Get resolves every tool path through the Find helpers, which try an
 * environment variable first and then fixed install directories, and returns null if any tool is
 * missing. A caller then passes the resolved paths into Nuget, Build, the signing methods,
 * AdvancedInstaller and SevenZExtract. Each step runs one or more Command processes and turns a
 * nonzero or missing exit code into an early return, and every signing method runs each file
 * through Retry. GatherBinFiles lists every file below any bin directory of a tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace build_common
{
	public class Tools
	{
		/// <summary>
		/// Both FindPath and FindFile read this variable, so one value supplies the MSBuild
		/// directory and also the directory where msbuild.exe is looked up.
		/// </summary>
		const string EnvVarMsBuidPath      = "ms_build_path_net10";
		const string Guess1MsBuildPath     = @"C:\Program Files\Microsoft Visual Studio\2022\Enterprise\MSBuild\Current\Bin";
		const string Guess2MsBuildPath     = @"C:\Program Files (x86)\Microsoft Visual Studio\2019\Enterprise\MSBuild\Current\Bin";

		const string EnvVarSignToolPath    = "signtool_path";
		const string Guess1SignToolPath    = @"C:\Program Files (x86)\Windows Kits\8.1\bin\x86";
		const string Guess2SignToolPath    = @"C:\Program Files (x86)\Windows Kits\10\bin\10.0.17763.0\x86";
		const string Guess3SignToolPath    = @"C:\Program Files (x86)\Windows Kits\10\bin\10.0.18362.0\x86";
		const string Guess4SignToolPath    = @"C:\Program Files (x86)\Windows Kits\10\bin\10.0.19041.0\x86";

		const string EnvVarNugetExe        = "nuget";
		const string GuessNugetExe         = @"C:\Program Files\dotnet\nuget.exe";

		const string EnvVarAdvancedInstallerCom = "advanced_installer_com";
		const string GuessAdvancedInstallerCom  = @"C:\Program Files (x86)\Caphyon\Advanced Installer 22.6\bin\x86\AdvancedInstaller.com";

		const string EnvVarSevenZPath      = "7z_path";
		const string Guess1SevenZExe       = @"C:\Program Files\7-Zip";
		const string Guess2SevenZExe       = @"C:\Program Files (x86)\7-Zip";

		public string MsBuildDir { get; set; }
		public string MsBuildExe { get; set; }
		public string NugetExe { get; set; }
		public string AdvInstallerCom { get; set; }
		public string VzSignToolExe { get; set; }
		public string SevenZExe { get; set; }

		/// <summary>
		/// Every lookup runs before any result is checked, so the console reports each missing tool
		/// in one pass. The method returns null if any path is null or empty, and the filled Tools
		/// otherwise.
		/// </summary>
		public static Tools Get()
		{
			var t = new Tools()
			{
				MsBuildDir      = FindPath(EnvVarMsBuidPath, Guess1MsBuildPath, Guess2MsBuildPath, "MsBuildDir"),
				MsBuildExe      = FindFile(EnvVarMsBuidPath, Guess1MsBuildPath, Guess2MsBuildPath, "msbuild.exe", "MsBuildExe"),
				NugetExe        = FindFile(EnvVarNugetExe, GuessNugetExe, "NugetExe"),
				AdvInstallerCom = FindFile(EnvVarAdvancedInstallerCom, GuessAdvancedInstallerCom, "AdvInstallerCom"),
				VzSignToolExe   = FindFile("", @"C:\Scripts\LwSigner\LwSignTool.exe", ""),
				SevenZExe       = FindFile(EnvVarSevenZPath, Guess1SevenZExe, Guess2SevenZExe, "7z.exe", "SevenZExe"),
			};

			if (string.IsNullOrEmpty(t.MsBuildDir))
				return null;
			if (string.IsNullOrEmpty(t.MsBuildExe))
				return null;
			if (string.IsNullOrEmpty(t.NugetExe))
				return null;
			if (string.IsNullOrEmpty(t.AdvInstallerCom))
				return null;
			if (string.IsNullOrEmpty(t.VzSignToolExe))
				return null;
			if (string.IsNullOrEmpty(t.SevenZExe))
				return null;

			return t;
		}

		public void Print(TextWriter writer)
		{
			writer.WriteLine($"MsBuildDir      : {MsBuildDir}");
			writer.WriteLine($"MsBuildExe      : {MsBuildExe}");
			writer.WriteLine($"NugetExe        : {NugetExe}");
			writer.WriteLine($"AdvInstallerCom : {AdvInstallerCom}");
			writer.WriteLine($"VzSignToolExe   : {VzSignToolExe}");
			writer.WriteLine($"SevenZExe       : {SevenZExe}");
		}

		/// <summary>
		/// A value from the environment variable is returned as is, with no existence check. The
		/// two guesses are tried in order with Directory.Exists only when the variable is unset or
		/// empty, and null comes back when neither guess exists.
		/// </summary>
		internal static string FindPath(string envVar, string guess1Dir, string guess2Dir, string varName)
		{
			var tmp = Environment.GetEnvironmentVariable(envVar);
			if (string.IsNullOrEmpty(tmp))
			{
				Console.WriteLine($"%{envVar}% is not set, guessing");
				tmp = guess1Dir;
				if (false == Directory.Exists(tmp))
				{
					tmp = guess2Dir;
					if (false == Directory.Exists(tmp))
					{
						Console.WriteLine($"could not find {varName}, done");
						return null;
					}
				}
			}

			Console.WriteLine($"found {varName}");
			return tmp;
		}
		/// <summary>
		/// Follows the same order as FindPath, but the single guess is checked with File.Exists. A
		/// value from the variable is still returned unchecked.
		/// </summary>
		internal static string FindFile(string envVar, string guessExe, string varName)
		{
			var tmp = Environment.GetEnvironmentVariable(envVar);
			if (string.IsNullOrEmpty(tmp))
			{
				Console.WriteLine($"%{envVar}% is not set, guessing");
				tmp = guessExe;
				if (false == File.Exists(tmp))
				{
					Console.WriteLine($"could not find {varName}, done");
					return null;
				}
			}

			Console.WriteLine($"found {varName}");
			return tmp;
		}
		/// <summary>
		/// The value from the variable, or else the first existing guess directory, is treated as a
		/// directory, and exe is joined to it. For example, with 7z_path unset and C:\Program
		/// Files\7-Zip present, the result is C:\Program Files\7-Zip\7z.exe. The first existing
		/// directory is used even when exe is only in a later guess.
		/// </summary>
		internal static string FindFile(string envVar, string guessPath1, string guessPath2, string exe, string varName)
		{
			var tmp = Environment.GetEnvironmentVariable(envVar) ?? "";
			if (string.IsNullOrEmpty(tmp))
			{
				Console.WriteLine($"%{envVar}% is not set, guessing");
				tmp = guessPath1;
				if (false == Directory.Exists(tmp))
				{
					tmp = guessPath2;
					if (false == Directory.Exists(tmp))
					{
						Console.WriteLine($"could not find {varName} path, done");
						return null;
					}
				}
			}

			// Unlike FindPath, the joined file is checked, so a variable pointing at a directory
			// without exe also yields null.
			var exePath = Path.Combine(tmp, exe);
			if (false == File.Exists(exePath))
			{
				Console.WriteLine($"could not find {varName}, done\r\n{exePath}");
				return null;
			}

			Console.WriteLine($"found {varName}");
			return exePath;
		}
		/// <summary>
		/// Works like the five-argument overload, with four guess directories tried in order.
		/// </summary>
		internal static string FindFile(string envVar, string guessPath1, string guessPath2, string guessPath3, string guessPath4, string exe, string varName)
		{
			var tmp = Environment.GetEnvironmentVariable(envVar) ?? "";
			if (string.IsNullOrEmpty(tmp))
			{
				Console.WriteLine($"%{envVar}% is not set, guessing");
				tmp = guessPath1;
				if (false == Directory.Exists(tmp))
				{
					tmp = guessPath2;
					if (false == Directory.Exists(tmp))
					{
						tmp = guessPath3;
						if (false == Directory.Exists(tmp))
						{
							tmp = guessPath4;
							if (false == Directory.Exists(tmp))
							{
								Console.WriteLine($"could not find {varName} path, done");
								return null;
							}
						}
					}
				}
			}

			var exePath = Path.Combine(tmp, exe);
			if (false == File.Exists(exePath))
			{
				Console.WriteLine($"could not find {varName}, done");
				return null;
			}

			Console.WriteLine($"found {varName}");
			return exePath;
		}

		/// <summary>
		/// Runs a package restore and passes msBuildDir through -MsbuildPath, so the restore uses
		/// that MSBuild.
		/// </summary>
		public static int Nuget(string msBuildDir, string nugetExe)
		{
			var command = new Command(nugetExe, $@"restore -MsbuildPath ""{msBuildDir}""");
			var o = command.Run();
			// A null exit code also differs from 0, so it counts as a failure and is returned as
			// -1.
			if (o.ExitCode != 0)
			{
				Console.WriteLine("nuget error, done");
				return o.ExitCode ?? -1;
			}

			return 0;
		}

		public static int Build(string platform, string configuration, string msBuildExe, bool quiet)
		{
			// Platform is quoted so a value with a space stays one argument. The verbosity switch
			// is added only when quiet is true; otherwise an empty string leaves the default
			// verbosity.
			var command = new Command(msBuildExe, $@"/m /p:Platform=""{platform}"" /p:Configuration={configuration} {(quiet ? "-v:quiet" : "")}");
			var o = command.Run();
			if (o.ExitCode != 0)
			{
				Console.WriteLine("build error, done");
				return o.ExitCode ?? -1;
			}

			return 0;
		}

		/// <summary>
		/// Each pattern in signFiles is searched recursively under source, and only paths
		/// containing \bin\ are kept. A pattern with no such match returns 1 before any file is
		/// signed.
		/// </summary>
		public static int VzSignSource(string source, List<string> signFiles, string signToolExe)
		{
			var signFiles2 = new List<string>();
			foreach (string tmpSignFile in signFiles)
			{
				var tmpFiles = Directory.GetFiles(source, tmpSignFile ?? "", SearchOption.AllDirectories).ToList();
				tmpFiles = tmpFiles.Where(x => x.Contains(@"\bin\")).ToList();
				if (tmpFiles.Count == 0)
				{
					Console.WriteLine($"file '{tmpSignFile}' not found error, done");
					return 1;
				}
				signFiles2.AddRange(tmpFiles);
			}
			// Removes paths that more than one pattern matched, so no file is signed twice.
			signFiles2 = signFiles2.Distinct().ToList();

			Console.WriteLine(" files to sign:");
			signFiles2.ForEach(x => { Console.WriteLine($"  {x}"); });

			foreach (var file in signFiles2)
			{
				// The lambda captures exitCode, which holds the last attempt's code once Retry
				// returns. Retry gets throwError false and swallows the final exception, so this
				// variable is the only failure signal.
				int? exitCode = 0;
				// Allows up to 10 attempts 2000 ms apart. A file that keeps failing costs 10 runs
				// and 20 seconds of sleep, because Retry also sleeps after the final failure.
				Retry(10, 2000, false, () =>
				{
					var command = new Command(signToolExe, $" \"{file}\"");
					var o = command.Run();
					exitCode = o.ExitCode;

					if (o.ExitCode != 0)
					{
						// The exception only tells Retry to try again; Retry prints its message,
						// and it never reaches the caller.
						throw new Exception($"sign error");
					}
				});
				if (exitCode != 0)
				{
					Console.WriteLine($"sign error, done");
					return exitCode ?? -1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Follows the same retry flow as VzSignSource, but signs the given paths as they are, with
		/// no search or bin filter.
		/// </summary>
		public static int VzSign(List<string> files, string signToolExe)
		{
			foreach (var file in files)
			{
				int? exitCode = 0;
				Retry(10, 2000, false, () =>
				{
					var command = new Command(signToolExe, $" \"{file}\"");
					var o = command.Run();
					exitCode = o.ExitCode;

					if (o.ExitCode != 0)
					{
						throw new Exception($"sign error");
					}
				});
				if (exitCode != 0)
				{
					Console.WriteLine($"sign error, done");
					return exitCode ?? -1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Follows the same search, bin filter, de-duplication and retry flow as VzSignSource. It
		/// does nothing and returns 0 when sign is false, and it passes a full sign command line to
		/// signToolExe.
		/// </summary>
		public static int Sign(bool sign, string source, string certificate, List<string> signFiles, string signToolExe)
		{
			if (false == sign)
			{
				Console.WriteLine("sign == false, skipping");
				return 0;
			}

			var signFiles2 = new List<string>();
			foreach (string tmpSignFile in signFiles)
			{
				var tmpFiles = Directory.GetFiles(source, tmpSignFile ?? "", SearchOption.AllDirectories).ToList();
				tmpFiles = tmpFiles.Where(x => x.Contains(@"\bin\")).ToList();
				if (tmpFiles.Count == 0)
				{
					Console.WriteLine($"file '{tmpSignFile}' not found error, done");
					return 1;
				}
				signFiles2.AddRange(tmpFiles);
			}
			signFiles2 = signFiles2.Distinct().ToList();

			Console.WriteLine(" files to sign:");
			signFiles2.ForEach(x => { Console.WriteLine($"  {x}"); });

			foreach (var file in signFiles2)
			{
				int? exitCode = 0;
				Retry(10, 2000, false, () =>
				{
					// Inside the interpolated string, each doubled brace pair becomes one literal
					// brace in the argument.
					var command = new Command(signToolExe, $"sign /tr http://timestamp.digicert.com /td sha256 /fd sha256 /f \"C:\\Codesign\\LW_Code.cer\" /csp \"eToken Base Cryptographic Provider\" /k \"[{{{{KEY_CONTAINER}}}}]=p11#KEY_ID\" /v \"{file}\"");
					var o = command.Run();
					exitCode = o.ExitCode;

					if (o.ExitCode != 0)
					{
						throw new Exception($"sign error");
					}
				});
				if (exitCode != 0)
				{
					Console.WriteLine($"sign error, done");
					return exitCode ?? -1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Signs the given paths directly, without the search under a source directory, when sign
		/// is true.
		/// </summary>
		public static int Sign(bool sign, string certificate, List<string> files, string signToolExe)
		{
			if (false == sign)
			{
				Console.WriteLine("sign == false, skipping");
				return 0;
			}

			Console.WriteLine(" files to sign:");
			files.ForEach(x => { Console.WriteLine($"  {x}"); });

			foreach (var file in files)
			{
				int? exitCode = 0;
				Retry(10, 2000, false, () =>
				{
					var command = new Command(signToolExe, $"sign /tr http://timestamp.digicert.com /td sha256 /fd sha256 /f \"C:\\Codesign\\LW_Code.cer\" /csp \"eToken Base Cryptographic Provider\" /k \"[{{{{KEY_CONTAINER}}}}]=p11#KEY_ID\" /v \"{file}\"");
					var o = command.Run();
					exitCode = o.ExitCode;

					if (o.ExitCode != 0)
					{
						throw new Exception($"sign error");
					}
				});
				if (exitCode != 0)
				{
					Console.WriteLine($"sign error, done");
					return exitCode ?? -1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Runs two commands in order. The /register call must succeed before /execute runs aipFile
		/// with the commands in iniFile, and a failure in either step returns that step's exit
		/// code.
		/// </summary>
		public static int AdvancedInstaller(string aipFile, string iniFile, string advInstallerCom)
		{
			var command = new Command(advInstallerCom, @"/register YOUR_LICENSE_KEY");
			var o = command.Run();
			if (o.ExitCode != 0)
			{
				Console.WriteLine("error, done");
				return o.ExitCode ?? -1;
			}

			command = new Command(advInstallerCom, $@"/execute ""{aipFile}"" ""{iniFile}""");
			o = command.Run();
			if (o.ExitCode != 0)
			{
				Console.WriteLine("error, done");
				return o.ExitCode ?? -1;
			}

			return 0;
		}

		public static int SevenZExtract(string sourceFile, string destinationDir, string sevenZexe)
		{
			// The e command extracts files without their folder structure, and -o takes the output
			// directory with no space after it.
			var command = new Command(sevenZexe, $@"e ""{sourceFile}"" -o""{destinationDir}""");
			var o = command.Run();
			if (o.ExitCode != 0)
			{
				Console.WriteLine("7z error, done");
				return o.ExitCode ?? -1;
			}

			return 0;
		}

		/// <summary>
		/// Runs action up to maxTries times and returns on the first success. After each failure it
		/// logs the error, runs undo if one is given (logging and ignoring its errors), and sleeps.
		/// When all tries fail it logs the last exception and rethrows it only if throwError is
		/// true. With maxTries 0 nothing runs and it returns normally.
		/// </summary>
		public static void Retry(int maxTries, int sleepBetweenTriesInMs, bool throwError, Action action, Action undo = null)
		{
			Exception exOrNull = null;
			for (int i = 0; i < maxTries; i++)
			{
				try
				{
					if (i > 0)
					{
						Console.WriteLine($"   attempting retry: {i}");
					}
					action();
					if (i > 0)
					{
						Console.WriteLine($"   success on retry: {i}");
					}
				}
				catch (Exception ex)
				{
					exOrNull = ex;
					Console.WriteLine($"   error on retry: {i} {exOrNull.GetType().Name} {exOrNull.Message}");

					if (undo != null)
					{
						try
						{
							Console.WriteLine($"   running undo");
							undo();
						}
						catch (Exception undoEx)
						{
							Console.WriteLine($"   error on undo: {undoEx.GetType().Name} {undoEx.Message}");
						}
					}

					if (sleepBetweenTriesInMs > 0)
					{
						Thread.Sleep(sleepBetweenTriesInMs);
					}
					continue;
				}

				// Reached only when action did not throw, because the catch block always continues
				// the loop.
				return;
			}

			if (exOrNull != null)
			{
				Console.WriteLine($"   error on last retry: {exOrNull.GetType().Name} {exOrNull.Message}");
				if (throwError)
				{
					throw exOrNull;
				}
			}
		}

		public static List<string> GatherBinFiles(string path)
		{
			Console.WriteLine($"gathering bin files for '{path}'");

			// The search pattern matches directory names equal to bin. The EndsWith filter also
			// keeps only full paths whose last characters are bin, with case ignored.
			var dirs = Directory.GetDirectories(path, "bin", SearchOption.AllDirectories).ToList();
			dirs = dirs.Where(x => x.EndsWith("bin", StringComparison.OrdinalIgnoreCase)).ToList();

			Console.WriteLine("found bin dirs:");
			foreach (var dir in dirs)
			{
				Console.WriteLine($"   {dir}");
			}

			var files = new List<string>();
			foreach (var dir in dirs)
			{
				// Searches each bin directory recursively, so a bin nested inside another bin
				// contributes its files twice. The Distinct below removes those duplicates, and
				// the sort gives the list a stable order.
				files.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
			}

			files = files.Distinct().OrderBy(x => x).ToList();
			return files;
		}
	}
}
