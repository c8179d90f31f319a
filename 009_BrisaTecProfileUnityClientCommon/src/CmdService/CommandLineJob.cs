using BrisaTec.ProfileUnity.Client.Common.CmdService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace BrisaTec.ProfileUnity.Client.Common.CmdService
{
    /// <summary>
    /// Job definition for one user: what to run (exe and args), when to run it (interval or process
    /// start, plus an optional delay), and the file it was loaded from.
    /// </summary>
    public class CommandLineJob
    {
        public CommandLineJob()
        {
            CommandLineExe = new List<string>();
            CommandLineArgs = new List<string>();
        }

        /// <summary>
        /// Leaves UserName and DomainName null, so User throws on a job built this way unless they
        /// are set later.
        /// </summary>
        public CommandLineJob(EventType eventType, int? delayInSeconds)
        {
            EventType = eventType;
            DelayInSeconds = delayInSeconds;
            CommandLineExe = new List<string>();
            CommandLineArgs = new List<string>();
        }

        public CommandLineJob(
            string userName = "",
            string domainName = "",
            EventType eventType = EventType.Interval,
            string processName = null, 
            int? intervalInSeconds = null,
            int? delayInSeconds = null,
            List<string> commandLineExe = null,
            List<string> commandLineArgs = null)
        {
            UserName = userName;
            DomainName = domainName;
            EventType = eventType;
            ProcessName = processName;
            IntervalInSeconds = intervalInSeconds;
            DelayInSeconds = delayInSeconds;
            CommandLineExe = commandLineExe ?? new List<string>();
            CommandLineArgs = commandLineArgs ?? new List<string>();
        }

        public string User
        {
            get
            {
                if (!string.IsNullOrEmpty(DomainName))
                {
                    return (DomainName + "\\" + UserName).ToLowerInvariant();
                }
                return UserName.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Two jobs are the same when they belong to the same user and domain and either carry the
        /// same "/uid:" argument or, failing that, have identical exe and args.
        /// </summary>
        public bool IsSameUserDomainUid(CommandLineJob commandLineJob)
        {
            return GetUserDomainUid(commandLineJob) == GetUserDomainUid(this);
        }

        /// <summary>
        /// Arguments are joined with no separator, so ["/uid:5", " /x"] becomes "/uid:5 /x". The
        /// uid runs up to the next " /" or to the end: here "/uid:5". With a uid, exe and the other
        /// args are ignored. Without one, the key is user + domain + exe + args. Comparison is
        /// case-sensitive.
        /// </summary>
        internal static string GetUserDomainUid(CommandLineJob commandLineJob)
        {
            var userDomain = commandLineJob.UserName + commandLineJob.DomainName;
            var exeString = "";
            exeString = commandLineJob.CommandLineExe.Aggregate(exeString, (current, s) => current + s);
            var argsString = "";
            argsString = commandLineJob.CommandLineArgs.Aggregate(argsString, (current, s) => current + s);
            var uidString = "";
            if (argsString != null && argsString.Contains("/uid:"))
            {
                var uidStartIndex = argsString.IndexOf("/uid:", StringComparison.Ordinal);
                // The search starts one character past the uid start, so the " /" that ends the
                // uid is never found inside "/uid:" itself.
                var nextArgsIndex = argsString.IndexOf(" /", uidStartIndex + 1, StringComparison.Ordinal);
                if (nextArgsIndex > 0)
                {
                    uidString = argsString.Substring(uidStartIndex, nextArgsIndex - uidStartIndex);
                }
                else
                {
                    uidString = argsString.Substring(uidStartIndex);
                }
                return userDomain + uidString;
            }

            return userDomain + exeString + argsString;
        }

        public string UserName { get; set; }
        public string DomainName { get; set; }
        public string Sid { get; set; }

        public bool IsSameUserDomainExeArgs(CommandLineJob commandLineJob)
        {
            return GetUserDomainExeArgs(commandLineJob) == GetUserDomainExeArgs(this);
        }

        /// <summary>
        /// Joins user, domain, exe and args with no separators. Different splits can therefore
        /// collide; for example user "ab" with domain "c" matches user "a" with domain "bc".
        /// </summary>
        internal static string GetUserDomainExeArgs(CommandLineJob commandLineJob)
        {
            var userDomain = commandLineJob.UserName + commandLineJob.DomainName;
            var exeString = "";
            exeString = commandLineJob.CommandLineExe.Aggregate(exeString, (current, s) => current + s);
            var argsString = "";
            argsString = commandLineJob.CommandLineArgs.Aggregate(argsString, (current, s) => current + s);
            return userDomain + exeString + argsString;
        }

        /// <summary>
        /// Returns the "/uid:..." segment exactly as GetUserDomainUid extracts it, or an empty
        /// string when there is none.
        /// </summary>
        public string Uid()
        {
            var argsString = "";
            argsString = CommandLineArgs.Aggregate(argsString, (current, s) => current + s);
            var uidString = "";
            if (argsString != null && argsString.Contains("/uid:"))
            {
                var uidStartIndex = argsString.IndexOf("/uid:", StringComparison.Ordinal);
                var nextArgsIndex = argsString.IndexOf(" /", uidStartIndex + 1, StringComparison.Ordinal);
                if (nextArgsIndex > 0)
                {
                    uidString = argsString.Substring(uidStartIndex, nextArgsIndex - uidStartIndex);
                }
                else
                {
                    uidString = argsString.Substring(uidStartIndex);
                }
                return uidString;
            }

            return "";
        }

        public EventType EventType { get; set; }
        public string ProcessName { get; set; }
        public int? IntervalInSeconds { get; set; }
        public int? DelayInSeconds { get; set; }
        public List<string> CommandLineExe { get; set; }
        public List<string> CommandLineArgs { get; set; }
        /// <summary>
        /// These settable properties are not filled by the constructors; the loader sets SourceFile
        /// after reading a file.
        /// </summary>
        public JobType JobType { get; set; }
        public string MountPath { get; set; }
        public string ParentPath { get; set; }
        public string ChildPath { get; set; }
        public string CloudPath { get; set; }
        public string SourceFile { get; set; }
    }
}
