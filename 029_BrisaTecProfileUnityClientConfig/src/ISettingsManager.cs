using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Configure.CustomAppConfig;

namespace BrisaTec.ProfileUnity.Client.Configure
{
    internal interface ISettingsManager
    {
        string LogLevelToSet { get; }
        string LogPathToSet { get; }
        string SetLogPathForUserType { get; }
        string LogLevel { get; }
        IEnumerable<ConfigFile> ConfigFiles { get; }
        string LogFileNameAndPathCalculated { get; }
    }
}
