using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an AfterFilterDetachFromVolume event of the Cbmonitor class.
  public class CbmonitorAfterFilterDetachFromVolumeEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    /// <summary>
    /// Internal so the library can fill it before raising the event; handlers can only read it
    /// through VolumeName.
    /// </summary>
    internal String _VolumeName;
    /// The name of the device where the filter has been detached.
    public String VolumeName
    {
      get {
        return _VolumeName;
      }
    }

    /// <summary>
    /// The one writable value on this object; it starts at zero unless the handler assigns it.
    /// </summary>
    internal int _ResultCode;
    /// The result code set by the event handler.
    public int ResultCode
    {
      get {
        return _ResultCode;
      }
      // Handlers report their outcome here; the library reads it back after the handler returns.
      set {
        _ResultCode = value;
      }
    }

    /// Creates a new instance of CbmonitorAfterFilterDetachFromVolumeEventArgs.
    public CbmonitorAfterFilterDetachFromVolumeEventArgs()
    {
    }
  }
}
