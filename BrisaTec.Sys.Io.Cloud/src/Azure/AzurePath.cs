using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// Adds nothing to CloudPath; Azure paths are handled by the shared code.
    /// </summary>
    public class AzurePath : CloudPath
    {
    }
}
