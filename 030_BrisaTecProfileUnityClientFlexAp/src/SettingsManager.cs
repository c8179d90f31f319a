using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.FlexApp.Systray
{
    /// <summary>
    /// The path and cloud settings the tray's container registers, with the same values as the
    /// FlexApp tool's.
    /// </summary>
    public class SettingsManager : IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        public string ProfileUnityRelativePath => @"Program Files\ProfileUnity";

        public string AzureEndpointSuffix => null;

        public string AzureEndpointProtocol => null;

        public int AzureMaximumConcurrency => 16;

        public int AzureInitialTransferSizeMb => 1;

        public int AzureMaximumTransferSizeMb => 1;

        public string S3ServiceUrl => null;

        public string S3ReadWriteTimeoutMs => null;

        public string S3TimeoutMs => null;
    }
}
