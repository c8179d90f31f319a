/*
 * Writes timestamped, level-filtered lines to the console and to a per-run log file, both held in
 * static state. Initialize must run first. It takes the path and level from the config file, falls
 * back to application settings when either is empty, creates the folder and an empty file, and
 * then writes a header. Every Write call goes through WriteMessage, which checks the level and
 * then appends one line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Startup35.Properties;

namespace BrisaTec.ProfileUnity.Client.Startup35
{
	internal static class Logger
	{
		private static string _logFile;

		/// <summary>
		/// MeetsLogLevel compares the numeric values Debug 0, Warning 1, Info 2 and Fatal 3. A
		/// configured Info therefore also suppresses Warning messages.
		/// </summary>
		private enum LogLevelType
		{
			Debug,
			Warning,
			Info,
			Fatal,
		}

		private static string LogLevel { get; set; }

		/// <summary>
		/// Builds startup_&lt;domain&gt;_&lt;machine&gt;_&lt;yyyyMMdd&gt;_&lt;HHmmss&gt;.log after
		/// stripping non-alphanumeric characters, so domain "AB-C" and machine "PC_1" become ABC
		/// and PC1. An empty logPath selects a fixed subfolder of the temp path.
		/// </summary>
		private static string LogFileNameAndPathCalculated(string logPath)
		{
			var now = DateTime.Now;
			var rawLogFileName = string.Format("startup_{0}_{1}_{2}_{3}.log",
				Regex.Replace(Environment.UserDomainName, @"[^A-Za-z0-9]+", ""),
				Regex.Replace(Environment.MachineName, @"[^A-Za-z0-9]+", ""), now.ToString("yyyyMMdd"),
				now.ToString("HHmmss"));
			if (!rawLogFileName.EndsWith(".log"))
			{
				rawLogFileName = rawLogFileName + ".log";
			}

			var logFile = Path.Combine(
				string.IsNullOrEmpty(logPath)
					? Path.Combine(Path.GetTempPath(), "ProfileUnity")
					: logPath.Trim(), rawLogFileName);

			return logFile;
		}

		public static void Initialize()
		{
			//read config file
			var configFileManager = new ConfigFileManager();
			var config = configFileManager.Load();
			var logPath = config?.LogPath;
			var logLevel = config?.LogLevel;

			if (string.IsNullOrEmpty(logPath))
			{
				logPath = Settings.Default.LogPath;
			}

			if (string.IsNullOrEmpty(logLevel))
			{
				logLevel = Settings.Default.LogLevel;
			}

			// This runs after the fallbacks, so a settings value may also contain variables such
			// as %TEMP%.
			logPath = Environment.ExpandEnvironmentVariables(logPath);

			LogLevel = logLevel;
			_logFile = LogFileNameAndPathCalculated(logPath);

			var logFolder = Path.GetDirectoryName(_logFile) ?? "";
			if (!Directory.Exists(logFolder))
			{
				Directory.CreateDirectory(logFolder);
			}

			// The name only resolves to the second, so a second run within the same second
			// replaces the earlier file.
			if (File.Exists(_logFile))
			{
				File.Delete(_logFile);
			}

			File.WriteAllText(_logFile, "");
			LogHeader();
		}

		public static void WriteDebug(string message)
		{
			WriteMessage(message, LogLevelType.Debug);
		}

		public static void WriteWarning(string message)
		{
			WriteMessage(message, LogLevelType.Warning);
		}

		public static void WriteInfo(string message)
		{
			WriteMessage(message, LogLevelType.Info);
		}

		public static void WriteFatal(string message)
		{
			WriteMessage(message, LogLevelType.Fatal);
		}

		public static void WriteFatal(Exception exception)
		{
			WriteMessage(exception.GetType().Name, LogLevelType.Fatal);
			WriteMessage(exception.Message, LogLevelType.Fatal);
			WriteMessage(exception.StackTrace, LogLevelType.Fatal);
		}

		/// <summary>
		/// The configured level is parsed on every call, and the parse is case-sensitive. A null,
		/// misspelled or lower-case value such as "info" falls back to Debug and lets everything
		/// through.
		/// </summary>
		private static bool MeetsLogLevel(LogLevelType logLevel)
		{
			var value = (int)logLevel;
			LogLevelType configLogLevelType;
			try
			{
				configLogLevelType = (LogLevelType)Enum.Parse(typeof(LogLevelType), LogLevel);
			}
			catch
			{
				configLogLevelType = LogLevelType.Debug;
			}

			var value2 = (int)configLogLevelType;
			return value >= value2;
		}

		/// <summary>
		/// _logFile is set only by Initialize, so a call made before it throws when appending. Each
		/// line ends in CRLF.
		/// </summary>
		private static void WriteMessage(string message, LogLevelType logLevel)
		{
			if (!MeetsLogLevel(logLevel))
			{
				return;
			}

			var now = DateTime.Now;
			var text = string.Format("{0} [{1}] {2} - {3}", now.ToString("yyyy-MM-dd HH:mm:ss"),
				Thread.CurrentThread.ManagedThreadId, logLevel.ToString().ToUpper(), message);
			Console.WriteLine(text);
			File.AppendAllText(_logFile, text + "\r\n");
		}

		/// <summary>
		/// The header is written at Info, so a configured level of Fatal omits it. First() requires
		/// an informational version attribute on the assembly.
		/// </summary>
		private static void LogHeader()
		{
			WriteInfo("********************************************************************");
			WriteInfo("********************************************************************");
			WriteInfo("Log Header");
			WriteInfo("Date:".PadRight(10, ' ') + " " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
			WriteInfo("User:".PadRight(10, ' ') + " " + Environment.UserName);
			WriteInfo("Domain:".PadRight(10, ' ') + " " + Environment.UserDomainName);
			WriteInfo("Machine:".PadRight(10, ' ') + " " + Environment.MachineName);
			var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			var isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
			WriteInfo($"{"UAC+Admin:".PadRight(10, ' ')} {isAdmin}");
			var version = Assembly.GetExecutingAssembly().GetCustomAttributes(true)
				.OfType<AssemblyInformationalVersionAttribute>() //get the product version
				.First().InformationalVersion;
			WriteInfo("Version:".PadRight(10, ' ') + " " + version);
		}
	}
}
