/*
 * Declares one logon call that takes an ini file path, an ini name and a string of modules to run.
 */
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client
{
    internal interface IAsyncModuleManager
    {
        void Logon(string iniFileNameAndPath, string iniName, string modulesToRun);
    }
}
