using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbprocessWorkerThreadCreation is fired just after a new worker thread is created.
public class CbprocessWorkerThreadCreationEventArgs : EventArgs {
  internal string Charset = null;

  /// <summary>
  /// Copied back to the caller after the handler returns, even if the handler threw.
  /// </summary>
  internal int _ResultCode;
  public int ResultCode {
    get { return _ResultCode; }
    set { _ResultCode = value; }
  }

  public CbprocessWorkerThreadCreationEventArgs() { }
}

}
