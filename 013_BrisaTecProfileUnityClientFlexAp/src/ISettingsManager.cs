using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    /// <summary>
    /// The FlexApp tool's switches and log settings, served by one object together with the shared
    /// path and cloud settings interfaces.
    /// </summary>
    internal interface ISettingsManager : IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        bool Help { get; }
        bool List { get; }
        bool Install { get; }
        bool DaveJitCutInstall { get; }
        bool Uninstall { get; }
        bool ClearCache { get; }
        bool ClearShadowCache { get; }
        string File { get; }
        string Package { get; }
        string Packages { get; }
        string Json { get; }
        string Hash { get; }
        bool JitCut { get; }
        bool Clean { get; }
        int SessionId { get; }
        string LogPath { get; }
        string LogName { get; }
        string LogLevel { get; }
        string LogFileNameAndPathCalculated { get; }
    }
}
