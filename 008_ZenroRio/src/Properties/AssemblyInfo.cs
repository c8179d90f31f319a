using System.Reflection;

[assembly: AssemblyTitle("ZenroRio")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.0")]
