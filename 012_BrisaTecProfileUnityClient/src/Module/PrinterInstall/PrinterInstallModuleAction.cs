using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Module.PrinterInstall
{
    /// <summary>
    /// Installs one local printer through the spooler (PrinterUtil): the driver from its INF
    /// (pnputil), the local port when it is missing, then the printer queue itself.
    /// </summary>
    internal class PrinterInstallModuleAction : IPrinterInstallModuleAction
    {
        private readonly ILogManager _logManager;
        private readonly ICommandLineManager _commandLineManager;

        public PrinterInstallModuleAction(ILogManager logManager, ICommandLineManager commandLineManager)
        {
            _logManager = logManager;
            _commandLineManager = commandLineManager;
        }

        public bool InstallPrinters(Client.Common.Model.PrinterInstall printerInstalls)
        {
            // The name must match exactly, case included. A local printer already under that name
            // counts as success, so later logons skip the driver, port and AddPrinter steps.
            if (PrinterUtil.EnumPrinters(PrinterUtil.PrinterEnumFlags.PRINTER_ENUM_LOCAL, out _).Any(x => x.pPrinterName == printerInstalls.PrinterName))
            {
                _logManager.WriteDebug("printer '" + printerInstalls.PrinterName + "' already installed");
                return true;
            }

            if (!string.IsNullOrEmpty(printerInstalls.PrinterDriverInfPath))
            {
                // This runs before AddPrinter, which refers to the driver only by pDriverName. The
                // output is logged, not checked.
                _commandLineManager.RunAndLogOutput("pnputil.exe", "/add-driver \"" + printerInstalls.PrinterDriverInfPath + "\" /install");
            }

            // The port is added only when no existing port has exactly this name.
            if (!PrinterUtil.GetPorts().Any(x => x.pPortName == printerInstalls.PortName))
            {
                PrinterUtil.AddLocalPort(printerInstalls.PortName, "Local Port", _logManager);
            }

            var result = PrinterUtil.AddPrinter(new PrinterUtil.PRINTER_INFO_2
            {
                pPrinterName = printerInstalls.PrinterName,
                pPortName = printerInstalls.PortName,
                pDriverName = printerInstalls.PrinterDriver,
                pPrintProcessor = "winprint",
                pDatatype = "RAW"
            });
            _logManager.WriteDebug("AddPrinter '" + printerInstalls.PrinterName + "' result " + result);
            // Only a zero result counts as success.
            return result == 0;
        }

        public string Help()
        {
            return "A printer install item needs PrinterName, PortName and PrinterDriver; PrinterDriverInfPath installs the driver first.";
        }
    }
}
