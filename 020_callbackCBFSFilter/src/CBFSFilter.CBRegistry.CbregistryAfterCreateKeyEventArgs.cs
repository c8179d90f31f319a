/*
 * Event data for the moment after a registry key is created. KeyContext is read-only, while
 * Status, KeyHandle, KeyHandleContext, GrantedAccess, StopFiltering and ResultCode all have
 * setters a handler can use. The nint fields start at IntPtr.Zero unless assigned.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbregistryAfterCreateKey is fired just after a new key has been created.
public class CbregistryAfterCreateKeyEventArgs : EventArgs {
  internal string Charset = null;

  internal nint _KeyContext = System.IntPtr.Zero;
  public nint KeyContext {get { return _KeyContext; }}

  internal int _Status;
  public int Status {
    get { return _Status; }
    set { _Status = value; }
  }

  internal long _KeyHandle;
  public long KeyHandle {
    get { return _KeyHandle; }
    set { _KeyHandle = value; }
  }

  /// <summary>
  /// Unlike KeyContext, this has a setter, so a handler can store its own value for the handle
  /// here.
  /// </summary>
  internal nint _KeyHandleContext = System.IntPtr.Zero;
  public nint KeyHandleContext {
    get { return _KeyHandleContext; }
    set { _KeyHandleContext = value; }
  }

  internal int _GrantedAccess;
  public int GrantedAccess {
    get { return _GrantedAccess; }
    set { _GrantedAccess = value; }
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

  public CbregistryAfterCreateKeyEventArgs() { }
}

}
