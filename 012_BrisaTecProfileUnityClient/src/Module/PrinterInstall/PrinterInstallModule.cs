using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.PrinterInstall
{
    /// <summary>
    /// Installs the configured local printers at logon, each under its own filter.
    /// </summary>
    internal class PrinterInstallModule : IPrinterInstallModule
    {
        private readonly ILogManager _logManager;
        private readonly IFilterModule _filterModule;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPrinterInstallModuleAction _printerInstallModuleAction;

        public PrinterInstallModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler,
            IPrinterInstallModuleAction printerInstallModuleAction)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _printerInstallModuleAction = printerInstallModuleAction;
        }

        [Log]
        public virtual void Logon(IEnumerable<Client.Common.Model.PrinterInstall> printerInstalls)
        {
            foreach (var printerInstall in printerInstalls)
            {
                // Each item runs inside its own error handler, so an exception from one printer's
                // filter or install does not stop the remaining items.
                _moduleErrorHandler.Handle(Model.Module.PrinterInstalls, () =>
                {
                    if (!_filterModule.Process(printerInstall.Filter))
                    {
                        _logManager.WriteDebug("filter false, skipping " + printerInstall.PrinterName);
                        return;
                    }

                    // A false result is only logged, with the help text for the item's required
                    // fields; the item is not retried during this logon.
                    if (!_printerInstallModuleAction.InstallPrinters(printerInstall))
                    {
                        _logManager.WriteWarning("printer install failed: " + printerInstall + "\r\n" + _printerInstallModuleAction.Help());
                    }
                });
            }
        }
    }
}
