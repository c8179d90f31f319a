/*
 * Declares wrapping module work in Handle, with a bool result for an Action and the function's
 * value for a Func, plus displaying errors and writing to the Windows event log;
 * LogSimpleToEventLog defaults the entry type to Error.
 */
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IModuleErrorHandler
    {
        bool Handle(Model.Module module, Action action);
        T Handle<T>(Model.Module module, Func<T> func);
        void DisplayErrors();
        void LogToEventLog(string messageToLog, string sourceTitle, EventLogEntryType entryType);
        void LogSimpleToEventLog(string messageToLog, EventLogEntryType entryType = EventLogEntryType.Error);
    }
}
