using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Printer
{
    /// <summary>
    /// Connects and disconnects the user's shared printers, captures ports and sets the default
    /// printer. Items marked for after logon run in PostLogon (post-flight); Refresh re-maps the
    /// printers of a session whose refresh token is set.
    /// </summary>
    internal class PrinterModule : IPrinterModule
    {
        private readonly ILogManager _logManager;
        private readonly IFilterModule _filterModule;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPostFlightManager _postFlightManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IPrinterModuleAction _printerModuleAction;
        private readonly IPrinterRefreshTokenManager _printerRefreshTokenManager;

        public PrinterModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler,
            IPostFlightManager postFlightManager, ISettingsManager settingsManager, IPrinterModuleAction printerModuleAction,
            IPrinterRefreshTokenManager printerRefreshTokenManager)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _postFlightManager = postFlightManager;
            _settingsManager = settingsManager;
            _printerModuleAction = printerModuleAction;
            _printerRefreshTokenManager = printerRefreshTokenManager;
        }

        [Log]
        public virtual void Logon(IList<Client.Common.Model.Printer> printers, bool optionRestartSpooler, bool optionReinstallPrinters, string ini)
        {
            // Errors go to the module error handler under the Printers module, not to the caller.
            _moduleErrorHandler.Handle(Model.Module.Printers, () =>
            {
                // Logon runs only the items not marked for after logon.
                Process(printers, false, optionRestartSpooler);

                // Post-flight is queued only when at least one after-logon item passes its filter
                // now. PostLogon filters again, so the results can differ.
                if (!_settingsManager.PrintersDisablePostflight && printers.Any(x => x.ProcessActionPostLogin && _filterModule.Process(x.Filter)))
                {
                    // RunOnce: the after-logon items run a single time, through PostLogon.
                    _postFlightManager.Add(Model.Module.Printers, PostFlightTiming.RunOnce, false, ini);
                }
            });
        }

        [Log]
        public virtual void PostLogon(IList<Client.Common.Model.Printer> printers, bool optionRestartSpooler, bool optionReinstallPrinters, string ini)
        {
            _moduleErrorHandler.Handle(Model.Module.Printers, () => Process(printers, true, optionRestartSpooler));
        }

        [Log]
        public virtual void Refresh(bool optionRestartSpooler, bool optionReinstallPrinters)
        {
            // The token exists only when a Process in this session added a printer and Logoff has
            // not yet deleted it.
            if (!_printerRefreshTokenManager.Exists())
            {
                _logManager.WriteDebug("no printer refresh token, nothing to refresh");
                return;
            }

            _printerModuleAction.PrinterRefreshTerminalServer(optionRestartSpooler, optionReinstallPrinters,
                _settingsManager.PrintersMaxAttemptsToAdd, _settingsManager.PrintersWaitBetweenRetriesInMs);
        }

        [Log]
        public virtual void Logoff()
        {
            // Deleting the token makes Refresh do nothing until a later logon adds a printer
            // again.
            _printerRefreshTokenManager.Delete();
        }

        private void Process(IList<Client.Common.Model.Printer> printers, bool postLogon, bool optionRestartSpooler)
        {
            string defaultPrinter = null;
            var mapped = false;
            // Items run in list order. A DisconnectAll after a Connect removes the printer just
            // connected.
            foreach (var printer in printers.Where(x => x.ProcessActionPostLogin == postLogon))
            {
                if (!_filterModule.Process(printer.Filter))
                {
                    _logManager.WriteDebug("filter false, skipping '" + printer.SharedPrinter + "'");
                    continue;
                }

                switch (printer.Action)
                {
                    case PrinterActionType.DisconnectAll:
                        _printerModuleAction.RemoveAllPrinters();
                        break;
                    // Disconnects by share name, or by port when the item has no share name.
                    case PrinterActionType.Disconnect:
                        if (!string.IsNullOrEmpty(printer.SharedPrinter))
                            _printerModuleAction.RemovePrinter(printer.SharedPrinter);
                        else
                            _printerModuleAction.RemovePrinter(printer.Port);
                        break;
                    case PrinterActionType.Connect:
                        // A printer that is already present is not added again and does not count
                        // as mapped, so it causes no refresh.
                        if (!string.IsNullOrEmpty(printer.SharedPrinter) && !_printerModuleAction.DoesPrinterExist(printer.SharedPrinter))
                        {
                            // |= keeps it true once any single add has succeeded.
                            mapped |= _printerModuleAction.AddPrinter(printer.SharedPrinter, _settingsManager.PrintersConnectTimeoutInMs,
                                _settingsManager.PrintersMaxAttemptsToAdd, _settingsManager.PrintersWaitBetweenRetriesInMs);
                        }

                        // The port is captured unless the item asks to keep a local printer and
                        // the port is already assigned.
                        if (printer.Port != PrinterPortType.None && !(printer.DoNotCapturePortIfLocalIsOnPort && _printerModuleAction.IsPrinterPortAssigned(printer.Port)))
                        {
                            _printerModuleAction.CapturePort(printer.SharedPrinter, printer.Port);
                        }

                        if (printer.SetAsDefault)
                        {
                            // A local default printer is kept when the item asks for that.
                            var current = _printerModuleAction.GetDefaultPrinter();
                            // A later qualifying item overwrites an earlier one, so the last one
                            // wins. The local default is kept when the current default is
                            // non-empty and not a UNC name.
                            if (!(printer.DoNotDefaultIfLocalIsDefault && !string.IsNullOrEmpty(current) && !_printerModuleAction.IsUnc(current)))
                            {
                                defaultPrinter = printer.SharedPrinter;
                            }
                        }
                        break;
                }
            }

            // The default is set once, after the loop, when every connect of this pass is done.
            if (defaultPrinter != null)
            {
                _printerModuleAction.SetDefaultPrinter(defaultPrinter);
            }

            // The token is written and the refresh runs only when at least one new connection
            // succeeded.
            if (mapped)
            {
                _printerRefreshTokenManager.Write();
                _printerModuleAction.PrinterRefresh(optionRestartSpooler, defaultPrinter);
            }

            _printerModuleAction.LogPrinters();
        }
    }
}
