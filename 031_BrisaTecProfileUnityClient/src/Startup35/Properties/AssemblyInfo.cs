using System.Reflection;

// Logger.LogHeader prints the product version from this attribute.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.0")]
