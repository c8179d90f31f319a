/*
 * Carries the id and name of a terminating process to a ProcessTermination handler. Only
 * ResultCode is writable, and the raiser reads it back after the handler returns.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbprocessProcessTermination is fired when a process is being terminated.
public class CbprocessProcessTerminationEventArgs : EventArgs {
  internal string Charset = null;

  internal int _ProcessId;
  public int ProcessId {
    get { return _ProcessId; }
  }

  internal string _ProcessName;
  public string ProcessName {
    get { return _ProcessName; }
  }

  internal int _ResultCode;
  public int ResultCode {
    get { return _ResultCode; }
    set { _ResultCode = value; }
  }

  public CbprocessProcessTerminationEventArgs() { }
}

}
