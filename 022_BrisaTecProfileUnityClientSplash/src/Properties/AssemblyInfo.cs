using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("BrisaTec.ProfileUnity.Client.Splash")]
[assembly: AssemblyCompany("Renvetor Labs Inc.")]
[assembly: AssemblyProduct("BrisaTec.ProfileUnity.Client.Splash")]
[assembly: AssemblyVersion("6.9.5.9811")]
[assembly: AssemblyFileVersion("6.9.5.9811")]
// The splash shows the part before the first space or hyphen as its version.
[assembly: AssemblyInformationalVersion("6.9.5.9811")]

// At LogLevel Debug the [Log] interception proxies the internal classes.
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
