using System.Runtime.CompilerServices;

// The logging proxies (DynamicProxyV2Module, Castle DynamicProxy) wrap the internal bound classes
// too (LbrV2FileManager, LouCompressionManager, ...); Castle builds them in this assembly.
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]
