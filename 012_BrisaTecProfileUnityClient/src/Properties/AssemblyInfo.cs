using System.Reflection;
using System.Runtime.CompilerServices;

// The error dialogs show the informational version in their title.
[assembly: AssemblyInformationalVersion("1.0.0")]

// The [Log] interception proxies the client's internal classes; the tests reach them too.
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
[assembly: InternalsVisibleTo("Tests")]
