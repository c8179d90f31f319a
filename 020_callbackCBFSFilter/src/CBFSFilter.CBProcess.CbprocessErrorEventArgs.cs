using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{

// CbprocessError is fired when an unhandled exception occurs during an event.
public class CbprocessErrorEventArgs : EventArgs {
  /// <summary>
  /// Charset is filled by FireError but left null when the error is raised through
  /// ReportEventError.
  /// </summary>
  internal string Charset = null;

  internal int _ErrorCode;
  public int ErrorCode {
    get { return _ErrorCode; }
  }

  internal string _Description;
  public string Description {
    get { return _Description; }
  }

  public CbprocessErrorEventArgs() { }
}

}
