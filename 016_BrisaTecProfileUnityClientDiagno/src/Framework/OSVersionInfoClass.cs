using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Info.OS
{
    /// <summary>
    /// The bitness of the operating system and of this process (only the diagnostic program reads it).
    /// </summary>
    public static class OSVersionInfoClass
    {
        public static int ProcessorBits => Environment.Is64BitOperatingSystem ? 64 : 32;

        public static int ProgramBits => IntPtr.Size * 8;
    }
}
