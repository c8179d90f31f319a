/*
 * Declares installing printers from one PrinterInstall entry with a bool result, and a Help call
 * that returns a string.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.PrinterInstall
{
    internal interface IPrinterInstallModuleAction
    {
        bool InstallPrinters(Client.Common.Model.PrinterInstall printerInstalls);
        string Help();
    }
}
