using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.Splash.Interface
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

        /// <summary>
        /// Gets the name of the script.
        /// </summary>
        /// <value>The name of the script.</value>
        string ScriptName { get; }

        /// <summary>
        /// Gets the logo image location.
        /// </summary>
        /// <value>The logo image location.</value>
        string LogoImageLocation { get; }

        /// <summary>
        /// Gets the size mode for logo image.
        /// </summary>
        /// <value>The size mode for logo image.</value>
        string LogoSizeMode { get; }

        /// <summary>
        /// Gets the foreground color for logo image.
        /// </summary>
        /// <value>The foreground color for logo image.</value>
        string LogoForeColor { get; }

        /// <summary>
        /// Gets the background color for logo image.
        /// </summary>
        /// <value>The background color for logo image.</value>
        string LogoBackColor { get; }

        /// <summary>
        /// Gets the foreground color for splash form.
        /// </summary>
        /// <value>The foreground color for splash form.</value>
        string SplashForeColor { get; }

        /// <summary>
        /// Gets the background color for splash form.
        /// </summary>
        /// <value>The background color for splash form.</value>
        string SplashBackColor { get; }
    }
}
