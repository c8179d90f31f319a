/*
 * Declares printer handling at four points: logon, post-logon, refresh and logoff. Logon and
 * post-logon receive the printer list, spooler-restart and reinstall flags, and an ini string.
 * Refresh receives only the two flags. Logoff receives nothing.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Printer
{
    interface IPrinterModule
    {
        void Logon(IList<Client.Common.Model.Printer> printers, bool optionRestartSpooler, bool optionReinstallPrinters, string ini);
        void PostLogon(IList<Client.Common.Model.Printer> printers, bool optionRestartSpooler, bool optionReinstallPrinters, string ini);
        void Refresh(bool optionRestartSpooler, bool optionReinstallPrinters);
        void Logoff();
    }
}
