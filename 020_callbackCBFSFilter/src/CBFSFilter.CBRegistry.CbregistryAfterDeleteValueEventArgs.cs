/*
 * Event data for the moment after a registry value is deleted, shaped like the key-deletion data.
 * KeyContext is read-only and starts at IntPtr.Zero, while Status, Processed, StopFiltering and
 * ResultCode can all be set by a handler.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbregistryAfterDeleteValue is fired just after a value has been deleted.
public class CbregistryAfterDeleteValueEventArgs : EventArgs {
  internal string Charset = null;

  internal nint _KeyContext = System.IntPtr.Zero;
  public nint KeyContext {get { return _KeyContext; }}

  internal int _Status;
  public int Status {
    get { return _Status; }
    set { _Status = value; }
  }

  internal bool _Processed;
  public bool Processed {
    get { return _Processed; }
    set { _Processed = value; }
  }

  internal bool _StopFiltering;
  public bool StopFiltering {
    get { return _StopFiltering; }
    set { _StopFiltering = value; }
  }

  internal int _ResultCode;
  public int ResultCode {
    get { return _ResultCode; }
    set { _ResultCode = value; }
  }

  public CbregistryAfterDeleteValueEventArgs() { }
}

}
