/*
 * Carries the process id and thread id of a terminating thread to a ThreadTermination handler.
 * ResultCode is seeded by the raiser and is the only value it reads back afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbprocessThreadTermination is fired when a thread is being terminated.
public class CbprocessThreadTerminationEventArgs : EventArgs {
  internal string Charset = null;

  internal int _ProcessId;
  public int ProcessId {
    get { return _ProcessId; }
  }

  internal int _ThreadId;
  public int ThreadId {
    get { return _ThreadId; }
  }

  internal int _ResultCode;
  public int ResultCode {
    get { return _ResultCode; }
    set { _ResultCode = value; }
  }

  public CbprocessThreadTerminationEventArgs() { }
}

}
