/*
 * Declares logon work plus a logoff split into pre and post steps.
 */
namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    internal interface IMiscWork
    {
        void Logon(bool ignoreVhdFlexdiskSkipLogic);
        void LogoffPre(bool iniHasReleventRules);
        void LogoffPost();
    }
}
