/*
 * Loads user-defined scripts from a legacy configuration written in one of two layouts.
 * UserDefinedScriptReader first lets UserDefinedScriptReaderPre685 search the whole file text for
 * a PRE/POST select block and turn its include and logoff calls into scripts. Only when that
 * leaves Configuration.UserDefinedScripts empty does it run UserDefinedScriptRead685Plus, which
 * reads scriptstart_uds records from the lines. Both readers write straight into the shared
 * Configuration and replace its list rather than merging into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    class UserDefinedScriptReader : ModuleReaderBase
    {
        /// <summary>
        /// The raw text is kept alongside the lines because the older layout is found by markers
        /// that span several lines.
        /// </summary>
        private readonly string _configFileContents;

        public UserDefinedScriptReader(string[] configFileLines, string configFileContents, Client.Common.Model.Configuration configuration) : base(configFileLines, configuration)
        {
            _configFileContents = configFileContents;
        }

        public void Parse()
        {
            var pre685Reader = new UserDefinedScriptReaderPre685(_configFileContents, Configuration);
            pre685Reader.Parse();

            // Also true when the old block held only blank lines. When the PRE marker is absent,
            // the Pre685 reader returns without assigning anything, so this check reads the
            // existing list, which must not be null.
            if (Configuration.UserDefinedScripts.Count == 0)
            {
                var uds685Reader = new UserDefinedScriptRead685Plus(ConfigFileLines, Configuration);
                uds685Reader.Parse();
            }
        }
    }

    class UserDefinedScriptReaderPre685 : ModuleReaderBase
    {
        private readonly string _configFileContents;

        public UserDefinedScriptReaderPre685(string configFileContents, Client.Common.Model.Configuration configuration) : base(null, configuration)
        {
            _configFileContents = configFileContents;
        }

        public void Parse()
        {
            string preScript = null, postScript = null;

            // The markers contain CRLF breaks and exact indentation and are matched ordinally, so
            // the text must keep CRLF endings and this spacing. If the PRE marker is not found,
            // the configuration is left unchanged.
            int preStartPos = _configFileContents.IndexOf("select\r\n  case ($scriptstart_action = \"PRE\")", StringComparison.Ordinal);
            if (preStartPos == -1)
            {
                return;
            }

            int postStartPos = _configFileContents.IndexOf("gosub config\r\n    exit\r\n  case ($scriptstart_action = \"POST\")",
                StringComparison.Ordinal);

            // The pre block runs from the PRE marker to one character before the POST marker; for
            // example, PRE at 100 and POST at 300 give Substring(100, 199), which ends at 298. If
            // either later marker is absent, Substring receives a negative length and throws
            // ArgumentOutOfRangeException.
            int preEndPos = postStartPos - 1;
            int postEndPos = _configFileContents.IndexOf("exit\r\n  case 1\r\n    exit\r\nendselect", StringComparison.Ordinal);

            // Each substring still begins with its own marker, so Replace removes the marker
            // before Trim runs.
            preScript = _configFileContents.Substring(preStartPos, preEndPos - preStartPos).Replace("select\r\n  case ($scriptstart_action = \"PRE\")", "").Trim();
            postScript = _configFileContents.Substring(postStartPos, postEndPos - postStartPos).Replace("gosub config\r\n    exit\r\n  case ($scriptstart_action = \"POST\")", "").Trim();

            // Dropping empty entries and trimming each line removes blank lines and indentation,
            // so ProcessLines can test prefixes at the start of each line.
            var preLines = preScript.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
            var postLines = postScript.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();

            // The pre list replaces any earlier list and the post entries are appended to it, so
            // pre scripts always come first.
            Configuration.UserDefinedScripts = ProcessLines(preLines, true);
            ProcessLines(postLines, false).ForEach(userDefinedScript => Configuration.UserDefinedScripts.Add(userDefinedScript));
        }

        /// <summary>
        /// Builds one UserDefinedScript per line, in line order; pre says whether the line came
        /// from the PRE or the POST block, and that decides the logon or logoff timing.
        /// </summary>
        private List<UserDefinedScript> ProcessLines(IEnumerable<string> scriptLines, bool pre)
        {
            List<UserDefinedScript> userDefinedScripts = new List<UserDefinedScript>();

            foreach (string line in scriptLines)
            {
                var userDefinedScript = new UserDefinedScript();
                // The object is added before its prefix is tested, so a line that matches no
                // prefix still yields an entry with default values.
                userDefinedScripts.Add(userDefinedScript);

                if (line.StartsWith("scriptstart_include_batch"))
                {
                    // For example, scriptstart_include_batch("C:\a.cmd") loses the prefix, the
                    // trailing ), the trailing quote and the leading quote, leaving C:\a.cmd. The
                    // fixed token becomes a double quote only after trimming, so quotes encoded
                    // that way at the ends of the path are kept.
                    userDefinedScript.File = line.Replace("scriptstart_include_batch(", "")
                        .TrimEnd(')')
                        .TrimEnd('"')
                        .TrimStart('"')
                        .Replace("41527175-98F9-47A8-BDE7-A2663D473028", "\"");
                    userDefinedScript.Type = UserDefinedScriptType.BatchFile;
                    userDefinedScript.During = pre
                        ? UserDefinedScriptExecuteDuringType.PreLogon
                        : UserDefinedScriptExecuteDuringType.PostLogon;
                }
                else if (line.StartsWith("scriptstart_include_wsh"))
                {
                    userDefinedScript.File = line.Replace("scriptstart_include_wsh(", "")
                        .TrimEnd(')')
                        .TrimEnd('"')
                        .TrimStart('"')
                        .Replace("41527175-98F9-47A8-BDE7-A2663D473028", "\"");
                    userDefinedScript.Type = UserDefinedScriptType.WshFile;
                    userDefinedScript.During = pre
                        ? UserDefinedScriptExecuteDuringType.PreLogon
                        : UserDefinedScriptExecuteDuringType.PostLogon;
                }
                else if (line.StartsWith("scriptstart_include_exe"))
                {
                    userDefinedScript.File = line.Replace("scriptstart_include_exe(", "")
                        .TrimEnd(')')
                        .TrimEnd('"')
                        .TrimStart('"')
                        .Replace("41527175-98F9-47A8-BDE7-A2663D473028", "\"");
                    userDefinedScript.Type = UserDefinedScriptType.ExeFile;
                    userDefinedScript.During = pre
                        ? UserDefinedScriptExecuteDuringType.PreLogon
                        : UserDefinedScriptExecuteDuringType.PostLogon;
                }
                else if (line.StartsWith("scriptstart_include_powershell"))
                {
                    userDefinedScript.File = line.Replace("scriptstart_include_powershell(", "")
                        .TrimEnd(')')
                        .TrimEnd('"')
                        .TrimStart('"')
                        .Replace("41527175-98F9-47A8-BDE7-A2663D473028", "\"");
                    userDefinedScript.Type = UserDefinedScriptType.PowerShell;
                    userDefinedScript.During = pre
                        ? UserDefinedScriptExecuteDuringType.PreLogon
                        : UserDefinedScriptExecuteDuringType.PostLogon;
                }
                else if (line.StartsWith("scriptstart_include"))
                {
                    // The text is split on quote-comma-space-quote before the token is replaced,
                    // so encoded quotes cannot cause extra splits. For example,
                    // scriptstart_include("run.cmd", "1") gives run.cmd and 1, so RunInProcess is
                    // true; a call with a single argument makes tokens[1] throw
                    // IndexOutOfRangeException.
                    var tokens = line.Replace("scriptstart_include(", "")
                        .TrimEnd(')')
                        .TrimEnd('"')
                        .TrimStart('"')
                        .Split(new[] { "\", \"" }, StringSplitOptions.None);

                    userDefinedScript.File = tokens[0].Replace("41527175-98F9-47A8-BDE7-A2663D473028", "\"");
                    userDefinedScript.Type = UserDefinedScriptType.CommandScript;
                    userDefinedScript.During = pre
                        ? UserDefinedScriptExecuteDuringType.PreLogon
                        : UserDefinedScriptExecuteDuringType.PostLogon;
                    userDefinedScript.RunInProcess = tokens[1] == "1";
                }
                else if (line.StartsWith("scriptstart_pre_logoff") || line.StartsWith("scriptstart_post_logoff"))
                {
                    // The tokens are a type keyword, then the file, then, for INPROCESS only, a
                    // flag; for example, scriptstart_pre_logoff("PS1", "C:\x.ps1") becomes a
                    // PowerShell script for C:\x.ps1.
                    String[] tokens;
                    if (line.StartsWith("scriptstart_pre_logoff"))
                    {
                        tokens = line.Replace("scriptstart_pre_logoff(", "")
                            .TrimEnd(')')
                            .TrimEnd('"')
                            .TrimStart('"')
                            .Split(new[] { "\", \"" }, StringSplitOptions.None);
                    }
                    else
                    {
                        tokens = line.Replace("scriptstart_post_logoff(", "")
                            .TrimEnd(')')
                            .TrimEnd('"')
                            .TrimStart('"')
                            .Split(new[] { "\", \"" }, StringSplitOptions.None);
                    }

                    userDefinedScript.File = tokens[1].Replace("41527175-98F9-47A8-BDE7-A2663D473028", "\"");
                    // Timing comes from the block the line sat in, not from which of the two
                    // prefixes it used; the prefix only decides what text is removed.
                    userDefinedScript.During = pre
                        ? UserDefinedScriptExecuteDuringType.PreLogoff
                        : UserDefinedScriptExecuteDuringType.PostLogoff;

                    // An unknown keyword leaves Type at its default.
                    switch(tokens[0])
                    {
                        case "CMD":
                            userDefinedScript.Type = UserDefinedScriptType.BatchFile;
                            break;
                        case "INPROCESS":
                            userDefinedScript.Type = UserDefinedScriptType.CommandScript;
                            userDefinedScript.RunInProcess = tokens[2] == "1";
                            break;
                        case "WSH":
                            userDefinedScript.Type = UserDefinedScriptType.WshFile;
                            break;
                        case "EXE":
                            userDefinedScript.Type = UserDefinedScriptType.ExeFile;
                            break;
                        case "PS1":
                            userDefinedScript.Type = UserDefinedScriptType.PowerShell;
                            break;
                    }
                }
            }

            return userDefinedScripts;
        }
    }

    /// <summary>
    /// Reads four-column scriptstart_uds records (filter, timing, type, file), and AddToConfig
    /// replaces the configuration's UserDefinedScripts with them.
    /// </summary>
    class UserDefinedScriptRead685Plus : ModuleReaderSimpleBase<UserDefinedScript>
    {
        public UserDefinedScriptRead685Plus(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_uds", 4, configFileLines, configuration)
        {

        }

        protected override UserDefinedScript ArrayToObject(string[] array)
        {
            UserDefinedScript userDefinedScript = new UserDefinedScript();
            int i = -1;
            userDefinedScript.Filter = GetFilter(array[++i]);
            userDefinedScript.During = GetEnum<UserDefinedScriptExecuteDuringType>(array[++i]);
            userDefinedScript.Type = GetEnum<UserDefinedScriptType>(array[++i]);
            userDefinedScript.File = array[++i];

            return userDefinedScript;
        }

        protected override void AddToConfig(List<UserDefinedScript> items)
        {
            Configuration.UserDefinedScripts = items;
        }
    }
}
