using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// Settings Manager
    /// </summary>
    /// <seealso cref="IAppPathSettings" />
    /// <seealso cref="IS3Settings" />
    internal class SettingsManager : Framework.Common.IAppPathSettings, IS3Settings, IGoogleSettings,
        IAzureSettings
    {
        #region Settings

        /// <inheritdoc />
        /// <summary>
        /// The ProfileUnity root path
        /// </summary>
        public string ProfileUnityRelativePath
        {
            // The setting is read on every get rather than cached, so a changed value in
            // Properties.Settings.Default is seen on the next access.
            get
            {
                // A null or empty setting falls back to the default, but a value of only spaces
                // counts as set and is returned unchanged. The result has no drive letter and no
                // leading backslash, so it stays relative to the system drive; on a C: system
                // drive the default names C:\Program Files\ProfileUnity.
                return !string.IsNullOrEmpty(Properties.Settings.Default.ProfileUnityRelativePath) ? Properties.Settings.Default.ProfileUnityRelativePath : @"Program Files\ProfileUnity";
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the endpoint suffix to use for AzureStack.
        /// </summary>
        public string AzureEndpointSuffix => null;

        /// <inheritdoc />
        /// <summary>
        /// Gets the endpoint protocol. Example: https
        /// </summary>
        public string AzureEndpointProtocol => null;

        /// <inheritdoc />
        /// <summary>
        /// Gets the maximum concurrency.
        /// </summary>
        public int AzureMaximumConcurrency => 16;

        /// <inheritdoc />
        /// <summary>
        /// Gets the initial transfer size in megabytes.
        /// </summary>
        public int AzureInitialTransferSizeMb => 1;

        /// <inheritdoc />
        /// <summary>
        /// Gets the maximum transfer size in megabytes.
        /// </summary>
        public int AzureMaximumTransferSizeMb => 1;

        /// <inheritdoc />
        /// <summary>
        /// Gets URL of the S3 service.
        /// </summary>
        /// <value>
        /// The service URL.
        /// </value>
        public string S3ServiceUrl => null;

        /// <inheritdoc />
        /// <summary>
        /// The S3 read write timeout in ms
        /// </summary>
        public string S3ReadWriteTimeoutMs => null;

        /// <inheritdoc />
        /// <summary>
        /// The s3 timeout in ms
        /// </summary>
        public string S3TimeoutMs => null;

        #endregion
    }
}
