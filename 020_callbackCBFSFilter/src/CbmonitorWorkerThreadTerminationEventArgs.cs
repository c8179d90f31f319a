using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an WorkerThreadTermination event of the Cbmonitor class.
  public class CbmonitorWorkerThreadTerminationEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    /// Creates a new instance of CbmonitorWorkerThreadTerminationEventArgs.
    public CbmonitorWorkerThreadTerminationEventArgs()
    {
    }
  }
}
