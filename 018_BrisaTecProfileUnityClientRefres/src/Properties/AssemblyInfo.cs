using System.Runtime.CompilerServices;

// At LogLevel Debug the [Log] interception proxies the internal RefreshUiElements class.
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
