/*
 * Declares a single parameterless Run entry point for client optimization work.
 */
using BrisaTec.ProfileUnity.Client.Framework;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface IClientOptimization
    {
        void Run();
    }
}
