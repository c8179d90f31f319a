/*
 * Declares reading configuration lists by path, a cached read, and caching a path with an
 * initial-logon flag.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client
{
    public interface IConfigManager
    {
        List<ConfigurationInfo> GetConfigurations(string path);
        List<ConfigurationInfo> GetCachedConfigurations(string path);
        void Cache(string path, bool initialLogon);
    }
}
