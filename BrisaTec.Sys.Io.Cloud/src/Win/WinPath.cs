using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Win
{
    /// <summary>
    /// All path handling is inherited from CloudPath.
    /// </summary>
    public class WinPath : CloudPath, IWinPath
    {
    }
}
