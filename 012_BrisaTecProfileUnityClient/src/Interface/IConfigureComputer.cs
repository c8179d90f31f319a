/*
 * Declares running computer configuration, listing configurations from an optional ini path that
 * defaults to null, and a no-op member.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Interface
{
    public interface IConfigureComputer
    {
        void Run();
        List<Configuration> GetConfigurations(string iniPath = null);
        void NoOp();
    }
}
