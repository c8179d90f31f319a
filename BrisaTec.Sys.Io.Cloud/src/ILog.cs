using System.IO;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// The logger the file systems write to; the host supplies it (007's Logging.Log).
    /// </summary>
    public interface ILog
    {
        TextWriter DebugWriter { get; }

        TextWriter ErrorWriter { get; }

        void Debug(object obj);

        void Error(object obj);
    }
}
