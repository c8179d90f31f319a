/*
 * Declares the printer operations a module uses: refresh, add, remove, port capture,
 * default-printer get and set, and existence and UNC checks.
 */
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Printer
{
    interface IPrinterModuleAction
    {
        /// <summary>
        /// Both delay and timeout values in this interface are in milliseconds, as the parameter
        /// names show.
        /// </summary>
        void PrinterRefreshTerminalServer(bool optionRestartSpooler, bool optionReinstallPrinters, int maxAttemptsToAdd, int waitBetweenRetriesInMs);
        /// <summary>
        /// defaultPrinter is optional and is null when omitted.
        /// </summary>
        void PrinterRefresh(bool optionRestartSpooler, string defaultPrinter = null);
        /// <summary>
        /// Takes a connect timeout, a maximum number of attempts and a wait between retries, and
        /// returns a bool result.
        /// </summary>
        bool AddPrinter(string printer, int connectTimeoutInMs, int maxAttemptsToAdd, int waitBetweenRetriesInMs);
        void CapturePort(string printer, PrinterPortType port);
        /// <summary>
        /// Overloaded: removing by printer name returns a bool, while removing by PrinterPortType
        /// returns nothing.
        /// </summary>
        bool RemovePrinter(string printer);
        void RemovePrinter(PrinterPortType port);
        void RemoveAllPrinters();
        string GetDefaultPrinter();
        bool SetDefaultPrinter(string printer);
        bool IsUnc(string printer);
        bool IsPrinterPortAssigned(PrinterPortType port);
        bool DoesPrinterExist(string printer);
        void LogPrinters();
    }
}
