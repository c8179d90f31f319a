using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an BeforeFilterAttachToVolume event of the Cbmonitor class.
  public class CbmonitorBeforeFilterAttachToVolumeEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    internal String _VolumeName;
    /// The name of the device where the filter will be attached.
    public String VolumeName
    {
      get {
        return _VolumeName;
      }
    }

    /// <summary>
    /// Starts false, so a volume is attached unless a handler sets this to true.
    /// </summary>
    internal bool _SkipVolume;
    /// Indicates if the volume should be skipped.
    public bool SkipVolume
    {
      get {
        return _SkipVolume;
      }
      // Writable so the handler can decide, per volume, whether the filter attaches.
      set {
        _SkipVolume = value;
      }
    }

    /// <summary>
    /// Starts at zero unless the handler assigns it.
    /// </summary>
    internal int _ResultCode;
    /// The result code set by the event handler.
    public int ResultCode
    {
      get {
        return _ResultCode;
      }
      set {
        _ResultCode = value;
      }
    }

    /// Creates a new instance of CbmonitorBeforeFilterAttachToVolumeEventArgs.
    public CbmonitorBeforeFilterAttachToVolumeEventArgs()
    {
    }
  }
}
