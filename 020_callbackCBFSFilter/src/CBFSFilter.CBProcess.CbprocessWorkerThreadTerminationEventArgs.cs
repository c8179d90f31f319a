using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbprocessWorkerThreadTermination is fired just before a worker thread is terminated.
public class CbprocessWorkerThreadTerminationEventArgs : EventArgs {
  /// <summary>
  /// Carries no data; FireWorkerThreadTermination writes nothing back.
  /// </summary>
  internal string Charset = null;

  public CbprocessWorkerThreadTerminationEventArgs() { }
}

}
