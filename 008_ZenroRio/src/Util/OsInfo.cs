using System;

namespace ProfileUnity.Public.Utility
{
    public static class OsInfo
    {
        public static string Name => Environment.OSVersion.Platform.ToString();

        public static string Version => Environment.OSVersion.Version.ToString();
    }
}
