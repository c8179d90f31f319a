using System.Runtime.CompilerServices;

// At LogLevel Debug the [Log] interception proxies the internal Main class.
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
