using System.Reflection;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Reflection
{
    /// <summary>
    /// EntryLocation is null when there is no managed entry assembly, for example when the code is
    /// loaded from unmanaged code.
    /// </summary>
    public class AssemblyLocationProvider : IAssemblyLocationProvider
    {
        /// <summary>The Framework assembly's file.</summary>
        public string ExecutingLocation => Assembly.GetExecutingAssembly().Location;

        /// <summary>The running program's exe.</summary>
        public string EntryLocation => Assembly.GetEntryAssembly()?.Location;
    }
}
