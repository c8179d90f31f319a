/*
 * Carries details of a process handle being opened or duplicated to a ProcessHandleOperation
 * handler, and Duplication tells the two cases apart. DesiredAccess and ResultCode are the only
 * values a handler can change, and both are copied back after it returns.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbprocessProcessHandleOperation is fired when a process handle is being created or duplicated.
public class CbprocessProcessHandleOperationEventArgs : EventArgs {
  internal string Charset = null;

  internal bool _Duplication;
  public bool Duplication {
    get { return _Duplication; }
  }

  internal int _ProcessId;
  public int ProcessId {
    get { return _ProcessId; }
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
  /// Starts as the value the raiser passes in and may be edited by the handler.
  /// OriginalDesiredAccess has no setter, so the incoming request stays visible after an edit.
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

  public CbprocessProcessHandleOperationEventArgs() { }
}

}
