namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    internal class UserUtility : IUserUtility
    {
        public string GetUsernameBySessionId(int sessionId)
        {
            return UserUtilityNativeMethods.GetUsernameBySessionId(sessionId, true);
        }
    }
}
