/*
 * Declares an up-to-date check and a setter, both keyed by a file prefix.
 */
using BrisaTec.ProfileUnity.Client.Common;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface ILastBootTracker
    {
        bool IsUpToDate(string filePrefix);

        void Set(string filePrefix);
    }
}
