using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.Logoff.Interface
{
    /// <summary>
    /// Interface IConfigurationManager: This contains all the settings that are now in App.Config.
    /// </summary>
    internal interface IConfigurationManager : IAppPathSettings,
        IS3Settings, IGoogleSettings, IAzureSettings
    {
        /// <summary>
        /// Gets a value indicating whether [silent].
        /// </summary>
        /// <value><c>true</c> if [silent]; otherwise, <c>false</c>.</value>
        bool Silent { get; }

        /// <summary>
        /// Gets a value indicating whether [shutdown].
        /// </summary>
        /// <value><c>true</c> if [shutdown]; otherwise, <c>false</c>.</value>
        bool Shutdown { get; }

        /// <summary>
        /// Gets a value indicating whether [restart].
        /// </summary>
        /// <value><c>true</c> if [restart]; otherwise, <c>false</c>.</value>
        bool Restart { get; }

        /// <summary>
        /// Gets the destination path.
        /// </summary>
        /// <value>The destination path.</value>
        string DestinationPathCalculated { get; }

        /// <summary>
        /// Gets the log level.
        /// </summary>
        /// <value>The log level.</value>
        string LogLevel { get; }

        /// <summary>
        /// Gets the log file path.
        /// </summary>
        /// <value>The log file path.</value>
        string LogFileNameAndPathCalculated { get; }
    }
}
