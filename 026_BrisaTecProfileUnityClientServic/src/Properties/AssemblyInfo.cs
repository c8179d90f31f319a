using System.Runtime.CompilerServices;

// At LogLevel Debug the [Log] interception proxies the internal ClientService.
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
