/*
 * Carries details of a thread handle being opened or duplicated to a ThreadHandleOperation
 * handler, using the process handle event data plus ThreadId. DesiredAccess and ResultCode are the
 * handler's only writable values, and both are copied back after the call.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbprocessThreadHandleOperation is fired when a thread handle is being created or duplicated.
public class CbprocessThreadHandleOperationEventArgs : EventArgs {
  internal string Charset = null;

  internal bool _Duplication;
  public bool Duplication {
    get { return _Duplication; }
  }

  internal int _ProcessId;
  public int ProcessId {
    get { return _ProcessId; }
  }

  internal int _ThreadId;
  public int ThreadId {
    get { return _ThreadId; }
  }

  internal int _OriginatorProcessId;
  public int OriginatorProcessId {
    get { return _OriginatorProcessId; }
  }

  internal int _OriginatorThreadId;
  public int OriginatorThreadId {
    get { return _OriginatorThreadId; }
  }

  internal int _SourceProcessId;
  public int SourceProcessId {
    get { return _SourceProcessId; }
  }

  internal int _TargetProcessId;
  public int TargetProcessId {
    get { return _TargetProcessId; }
  }

  internal int _OriginalDesiredAccess;
  public int OriginalDesiredAccess {
    get { return _OriginalDesiredAccess; }
  }

  /// <summary>
  /// Seeded from the raiser's in/out value. OriginalDesiredAccess is read-only and keeps the
  /// incoming request, so a handler that narrows access here can still see what was asked for.
  /// </summary>
  internal int _DesiredAccess;
  public int DesiredAccess {
    get { return _DesiredAccess; }
    set { _DesiredAccess = value; }
  }

  internal int _ResultCode;
  public int ResultCode {
    get { return _ResultCode; }
    set { _ResultCode = value; }
  }

  public CbprocessThreadHandleOperationEventArgs() { }
}

}
