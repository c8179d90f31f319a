/*
 * Carries the new thread's id, its process, and the process and thread that created it to a
 * ThreadCreation handler. All fields are read-only except ResultCode, which the raiser seeds
 * before the call and reads back afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbprocessThreadCreation is fired when a thread is being created.
public class CbprocessThreadCreationEventArgs : EventArgs {
  internal string Charset = null;

  internal int _ProcessId;
  public int ProcessId {
    get { return _ProcessId; }
  }

  internal int _ThreadId;
  public int ThreadId {
    get { return _ThreadId; }
  }

  internal int _CreatingProcessId;
  public int CreatingProcessId {
    get { return _CreatingProcessId; }
  }

  internal int _CreatingThreadId;
  public int CreatingThreadId {
    get { return _CreatingThreadId; }
  }

  internal int _ResultCode;
  public int ResultCode {
    get { return _ResultCode; }
    set { _ResultCode = value; }
  }

  public CbprocessThreadCreationEventArgs() { }
}

}
