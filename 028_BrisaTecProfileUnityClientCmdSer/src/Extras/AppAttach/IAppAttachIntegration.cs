/*
 * Declares the app attach hooks: a start call, handlers for user logon and logoff that each take
 * session data, and a busy check.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.CmdService.Service;
using BrisaTec.ProfileUnity.Client.Framework;

using Newtonsoft.Json;
using BrisaTec.ProfileUnity.Client.CmdService.Framework;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras.AppAttach
{
    interface IAppAttachIntegration
    {
        void Start();
        void UserLogin(SessionData sessionData);
        void UserLogoff(SessionData sessionData);
        bool InProgress();
    }
}
