/*
 * Holds the option values for one diagnostic run and fills them with defaults before any arguments
 * are applied. Print writes each value on its own line to the debug log, so a log shows the
 * settings a run used.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    internal class CommandLineArgs
    {
        /// <summary>
        /// Elevate starts true and every other flag starts false. Task starts as All and Report as
        /// Html. ReportPath is not set here, so it stays null until assigned.
        /// </summary>
        public CommandLineArgs()
        {
            Help = false;
            Elevate = true;
            ForceElevate = false;
            Category = null;
            Task = All;
            Wait = false;
            Report = Html;
            LaunchReport = false;
            JsonConsoleOutput = false;
            Silent = false;
            OutputFile = null;
        }

        public void Print(ILogManager logManager)
        {
            logManager.WriteDebug("   Help              =" + Help);
            logManager.WriteDebug("   Elevate           =" + Elevate);
            logManager.WriteDebug("   ForceElevate      =" + ForceElevate);
            logManager.WriteDebug("   Wait              =" + Wait);
            logManager.WriteDebug("   Category          =" + Category);
            logManager.WriteDebug("   Task              =" + Task);
            logManager.WriteDebug("   Report            =" + Report);
            // A null string concatenates as empty in C#, so an unset ReportPath or OutputFile logs
            // as nothing after the equals sign.
            logManager.WriteDebug("   ReportPath        =" + ReportPath);
            logManager.WriteDebug("   LaunchReport      =" + LaunchReport);
            logManager.WriteDebug("   JsonConsoleOutput =" + JsonConsoleOutput);
            logManager.WriteDebug("   Silent            =" + Silent);
            logManager.WriteDebug("   OutputFile        =" + OutputFile);
        }

        public bool Help { get; set; }
        public bool Elevate { get; set; }
        public bool ForceElevate { get; set; }
        public bool Wait { get; set; }
        public string Category { get; set; }
        public string Task { get; set; }
        public string Report { get; set; }
        public string ReportPath { get; set; }
        public bool LaunchReport { get; set; }
        public bool JsonConsoleOutput { get; set; }
        public bool Silent { get; set; }
        public string OutputFile { get; set; }

        /// <summary>
        /// These are the string values the constructor uses as defaults for Task and Report.
        /// </summary>
        public const string All = "All";
        public const string Html = "Html";
        public const string Json = "Json";
        public const string None = "None";
    }
}
