using BrisaTec.ProfileUnity.Client.OipLib.FileHandling.Azure;

namespace BrisaTec.ProfileUnity.Client.OipLib.FileHandling.Azure
{
    /// <summary>
    /// Azure blob file helper. Bound by the Logoff module; nothing calls a member of it.
    /// </summary>
    internal interface IAzureBlobHelper
    {
    }
}

namespace BrisaTec.ProfileUnity.Client.Common.OipLib.FileHandling.Azure
{
    internal class AzureBlobHelperExtended : IAzureBlobHelper
    {
    }
}
