/*
 * Holds the payload of a process-change event: the arguments carry a list of entries, each with a
 * change type, process id, session id and process name.
 */
using System;
using System.Collections.Generic;
using System.Management;
using BrisaTec.ProfileUnity.Client.CmdService.Framework.Extensions;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    internal class ProcessChangedEventArgs : EventArgs
    {
        public ProcessChangedEventArgs(List<ProcessChange> processChanges)
        {
            ProcessChanges = processChanges;
        }

        public List<ProcessChange> ProcessChanges { get; }
    }

    internal class ProcessChange
    {
        public ProcessChangeType Type { get; set; }
        public int Id { get; set; }
        public int SessionId { get; set; }
        public string Name { get; set; }
    }
}
