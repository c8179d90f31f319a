/*
 * Declares token file cleanup with a parameterless Run and a Run taking a user name.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface ITokenFileCleanup
    {
        void Run();
        void Run(string username);
    }
}
