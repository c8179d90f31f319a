/*
 * Declares Windows option handling. Logon takes the option list and an ini string. Post-logon and
 * logoff take the Configuration, and logoff also takes a log manager. UpdateOptions takes all
 * three.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.WindowsOptions
{
    interface IWindowsOptionsModule
    {
        void Logon(IList<WindowsOption> windowsOptions, string ini);
        void PostLogon(Configuration configuration);
        void Logoff(Configuration configuration, ILogManager logManager);
        void UpdateOptions(IList<WindowsOption> windowsOptions, Configuration configuration, ILogManager logManager);
    }
}
