using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Properties
{
    /// <summary>
    /// The assemblies EmbeddedDllResolver can load from bytes; each is read from the file of that
    /// name beside this assembly instead of being embedded in it.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] Castle_Core => Read("Castle.Core.dll");
        internal static byte[] log4net => Read("log4net.dll");
        internal static byte[] Ninject => Read("Ninject.dll");
        internal static byte[] Ninject_Extensions_Interception => Read("Ninject.Extensions.Interception.dll");
        internal static byte[] Ninject_Extensions_Interception_DynamicProxy => Read("Ninject.Extensions.Interception.DynamicProxy.dll");
        internal static byte[] Ninject_Extensions_NamedScope => Read("Ninject.Extensions.NamedScope.dll");
        internal static byte[] SevenZipSharp => Read("SevenZipSharp.dll");
        internal static byte[] AutoMapper => Read("AutoMapper.dll");

        private static byte[] Read(string fileName)
        {
            return File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location), fileName));
        }
    }
}
