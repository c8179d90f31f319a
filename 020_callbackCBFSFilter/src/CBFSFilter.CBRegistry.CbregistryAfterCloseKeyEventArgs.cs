using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbregistryAfterCloseKey is fired just after a call to close a key completes.
public class CbregistryAfterCloseKeyEventArgs : EventArgs {
  internal string Charset = null;

  /// <summary>
  /// Starts at IntPtr.Zero until set; it has no public setter, so handlers can only read it.
  /// </summary>
  internal nint _KeyContext = System.IntPtr.Zero;
  public nint KeyContext {get { return _KeyContext; }}

  internal int _ResultCode;
  public int ResultCode {
    get { return _ResultCode; }
    set { _ResultCode = value; }
  }

  public CbregistryAfterCloseKeyEventArgs() { }
}

}
