using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyFilterAttachToVolume event of the Cbmonitor class.
  public class CbmonitorNotifyFilterAttachToVolumeEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    /// <summary>
    /// Filled by the library; handlers can only read it.
    /// </summary>
    internal String _VolumeName;
    /// The name of the device where the filter is attached.
    public String VolumeName
    {
      get {
        return _VolumeName;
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

    /// Creates a new instance of CbmonitorNotifyFilterAttachToVolumeEventArgs.
    public CbmonitorNotifyFilterAttachToVolumeEventArgs()
    {
    }
  }
}
