using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyIoctl event of the Cbmonitor class.
  public class CbmonitorNotifyIoctlEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    internal String _FileName;
    /// Name of the file.
    public String FileName
    {
      get {
        return _FileName;
      }
    }

    /// <summary>
    /// Raw control code as an int.
    /// </summary>
    internal int _IoControlCode;
    /// The I/O control code.
    public int IoControlCode
    {
      get {
        return _IoControlCode;
      }
    }

    /// <summary>
    /// A native address that stays IntPtr.Zero when no input buffer is supplied; check before
    /// reading.
    /// </summary>
    internal nint _InBuffer = System.IntPtr.Zero;
    /// The input buffer.
    public nint InBuffer
    {
      get {
        return _InBuffer;
      }
    }

    /// <summary>
    /// Capacity in bytes; only InBufferValidBytes of it hold data.
    /// </summary>
    internal int _InBufferLength;
    /// Length of the InBuffer in bytes.
    public int InBufferLength
    {
      get {
        return _InBufferLength;
      }
    }

    /// <summary>
    /// Read no further than this count, even if InBufferLength is larger.
    /// </summary>
    internal int _InBufferValidBytes;
    /// The number of valid (meaningful) bytes in the input buffer.
    public int InBufferValidBytes
    {
      get {
        return _InBufferValidBytes;
      }
    }

    /// <summary>
    /// A native address that stays IntPtr.Zero when no output buffer exists.
    /// </summary>
    internal nint _OutBuffer = System.IntPtr.Zero;
    /// The output buffer.
    public nint OutBuffer
    {
      get {
        return _OutBuffer;
      }
    }

    /// <summary>
    /// Capacity in bytes, not the amount of data returned.
    /// </summary>
    internal int _OutBufferLength;
    /// Length of the OutBuffer in bytes.
    public int OutBufferLength
    {
      get {
        return _OutBufferLength;
      }
    }

    /// <summary>
    /// Only this many bytes hold data; for example a length of 512 with 40 valid bytes leaves 472
    /// unused.
    /// </summary>
    internal int _OutBufferValidBytes;
    /// The number of valid (meaningful) bytes in the output buffer.
    public int OutBufferValidBytes
    {
      get {
        return _OutBufferValidBytes;
      }
    }

    /// <summary>
    /// The operation's status, separate from the handler's ResultCode.
    /// </summary>
    internal int _Status;
    /// The status code of the operation.
    public int Status
    {
      get {
        return _Status;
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

    /// Creates a new instance of CbmonitorNotifyIoctlEventArgs.
    public CbmonitorNotifyIoctlEventArgs()
    {
    }
  }
}
