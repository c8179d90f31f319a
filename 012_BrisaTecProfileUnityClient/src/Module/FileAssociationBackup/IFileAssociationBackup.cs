/*
 * Declares logon, post-logon and logoff steps sharing a retain-user-associations flag; only Logon
 * also receives the caller's log manager and ini.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.FileAssociationBackup
{
    internal interface IFileAssociationBackup
    {
        void Logon(ILogManager callingLogManager, bool retainUserFileAssociations, string ini);
        void PostLogon(bool retainUserFileAssociations);
        void Logoff(bool retainUserFileAssociations);
    }
}
