/*
 * Declares printer installation at logon from a sequence of PrinterInstall entries.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.PrinterInstall
{
    internal interface IPrinterInstallModule
    {
        void Logon(IEnumerable<Client.Common.Model.PrinterInstall> printerInstalls);
    }
}
