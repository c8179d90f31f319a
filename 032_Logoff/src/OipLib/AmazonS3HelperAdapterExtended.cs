using BrisaTec.ProfileUnity.Client.Framework.OipLib.FileHandling.Amazon;

namespace BrisaTec.ProfileUnity.Client.Framework.OipLib.FileHandling.Amazon
{
    /// <summary>
    /// Amazon S3 file helper. Bound by the Logoff module; nothing calls a member of it.
    /// </summary>
    internal interface IAmazonS3HelperAdapter
    {
    }

    /// <summary>
    /// S3 file helper. Bound by the Logoff module; nothing calls a member of it.
    /// </summary>
    internal interface IS3HelperAdapter
    {
    }
}

namespace BrisaTec.ProfileUnity.Client.Common.OipLib.FileHandling.AmazonS3
{
    internal class AmazonS3HelperAdapterExtended : IAmazonS3HelperAdapter
    {
    }
}

namespace BrisaTec.ProfileUnity.Client.Framework.OipLib.FileHandling.Google
{
    /// <summary>
    /// Google Cloud Storage through its S3-compatible interface.
    /// </summary>
    internal class S3HelperAdapter : Amazon.IS3HelperAdapter
    {
    }
}
