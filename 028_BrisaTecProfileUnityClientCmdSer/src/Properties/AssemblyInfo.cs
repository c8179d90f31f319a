using System.Runtime.CompilerServices;

// At LogLevel Debug the [Log] interception proxies the internal extras.
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
// The tests build the service's kernel as Program does and send it session events.
[assembly: InternalsVisibleTo("Tests")]
