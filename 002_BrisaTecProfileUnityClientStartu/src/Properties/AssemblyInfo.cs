using System.Reflection;
using System.Runtime.CompilerServices;

// Program.ApplyBuildVersionToSettingsWhenDefault and the Add/Remove Programs entry read the product version here.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.0")]
// At LogLevel Debug the [Log] interception proxies the internal managers.
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
// The tests build the program's kernel and settings in their own process.
[assembly: InternalsVisibleTo("Tests")]
