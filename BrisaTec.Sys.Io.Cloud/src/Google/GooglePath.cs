using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// The same path handling as every cloud store, with nothing specific to Google.
    /// </summary>
    public class GooglePath : CloudPath
    {
    }
}
