namespace BrisaTec.ProfileUnity.Client.Configure.Files
{
    /// <summary>
    /// Reads and writes the log level and log path of one kind of config file. Set, SetLogLevel
    /// and SetLogPath translate the values into the file's own terms; a missing file is left alone.
    /// </summary>
    internal interface ILoggingConfig
    {
        void Get(string file, out string logLevel, out string logPath);
        void Set(string file, string logLevel, string logPath);
        void SetLogLevel(string file, string logLevel);
        void SetLogPath(string file, string logPath);
    }

    internal interface IBrisatecXml : ILoggingConfig
    {
    }

    internal interface IClientExeConfig : ILoggingConfig
    {
    }

    internal interface ICommonConfig : ILoggingConfig
    {
    }

    internal interface ILog4NetExeConfig : ILoggingConfig
    {
    }
}
