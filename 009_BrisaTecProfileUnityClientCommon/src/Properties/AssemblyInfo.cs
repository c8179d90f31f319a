using System.Runtime.CompilerServices;

// The [Log] interception proxies internal classes (Castle's dynamic assembly).
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
