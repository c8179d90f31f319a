/*
 * Declares the command-line switches that UpdateLogon parses with CommandLine.Parser. No option is
 * required, so absent strings stay null and flags stay false, and callers check them. Size, format
 * and compression are kept as strings and converted later.
 */
using CommandLine;
using CommandLine.Text;

namespace BrivoTra
{
    internal class Options
    {
        [Option('s', "sid", Required = false, HelpText = "User's SID required in order to broadcast login information.")]
        public string UserSid { get; set; }

        [Option('u', "user", Required = false, HelpText = "Name of user who is logging on.")]
        public string UserName { get; set; }

        [Option('l', "logoff", Required = false, HelpText = "Send a log off message vs. log on.")]
        public bool Logoff { get; set; }

        /// <summary>
        /// When set, UpdateLogon overwrites UserName with the machine name and UserSid with
        /// S-1-5-18.
        /// </summary>
        [Option('m', "machinelevel", Required = false, HelpText = "The message indicates a machine level event. User SID information will be ignored.")]
        public bool MachineLevel { get; set; }

        /// <summary>
        /// Combined by OR with the MultiSession setting.
        /// </summary>
        [Option("multisession", Required = false, HelpText = "For VHD disks utilize a differencing disk to capture writes.")]
        public bool MultiSession { get; set; }

        [Option('v', "vhdpath", Required = false, HelpText = "Specify VHD path for user on the command line.")]
        public string VhdPath { get; set; }

        /// <summary>
        /// Converted with Convert.ToInt32 later, so a non-numeric value throws.
        /// </summary>
        [Option('q', "vhdsize", Required = false, HelpText = "Specify VHD size in GB")]
        public string VhdSize { get; set; }

        [Option('f', "vhdformat", Required = false, HelpText = "Specify VHD format 'Expandable' or 'Fixed'")]
        public string VhdFormat { get; set; }

        /// <summary>
        /// Parsed with bool.TryParse later; invalid text is logged and ignored.
        /// </summary>
        [Option('c', "vhdcompression", Required = false, HelpText = "Specify VHD compression 'True' or 'False'")]
        public string VhdCompression { get; set; }

        [ParserState]
        public IParserState LastParserState { get; set; }

        /// <summary>
        /// Builds help text that includes the errors recorded in LastParserState.
        /// </summary>
        [HelpOption]
        public string GetUsage()
        {
            return HelpText.AutoBuild(this, (current) => HelpText.DefaultParsingErrorsHandler(this, current));
        }
    }
}
