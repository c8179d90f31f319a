/*
 * Data holder for the output text, error text and unsigned exit code of a run; the setters are
 * internal, so only code in this assembly fills them in.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Diagnostic
{
    public class ProcessResult
    {
        public string Output { get; internal set; }
        public string Error { get; internal set; }
        public uint ExitCode { get; internal set; }
    }
}
