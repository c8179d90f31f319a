/*
 * Declares a Load call and a handler that takes each process change and returns a flag.
 */
using BrisaTec.ProfileUnity.Client.CmdService.Framework;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    interface IProcessTracker
    {
        bool OnProcessChanged(ProcessChange processChange);
        void Load();
    }
}
