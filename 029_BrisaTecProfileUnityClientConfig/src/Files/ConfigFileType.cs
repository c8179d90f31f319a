namespace BrisaTec.ProfileUnity.Client.Configure.Files
{
    /// <summary>
    /// The kinds of config file a ConfigFile entry's Type names, spelled as in the .exe.config.
    /// </summary>
    internal enum ConfigFileType
    {
        BrisaTecXml,
        ClientExeConfig,
        CommonConfig,
        Log4NetExeConfig
    }
}
