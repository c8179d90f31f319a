using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyQueryFileInfo event of the Cbmonitor class.
  public class CbmonitorNotifyQueryFileInfoEventArgs : System.EventArgs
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
    /// The information class decides the layout of Buffer.
    /// </summary>
    internal int _FileInformationClass;
    /// The class of file information to query.
    public int FileInformationClass
    {
      get {
        return _FileInformationClass;
      }
    }

    /// <summary>
    /// Native pointer that stays IntPtr.Zero when no buffer is supplied.
    /// </summary>
    internal nint _Buffer = System.IntPtr.Zero;
    /// The buffer for the file information.
    public nint Buffer
    {
      get {
        return _Buffer;
      }
    }

    /// <summary>
    /// Capacity in bytes; ValidBytes says how much holds data.
    /// </summary>
    internal int _BufferLength;
    /// The length, in bytes, of the Buffer.
    public int BufferLength
    {
      get {
        return _BufferLength;
      }
    }

    /// <summary>
    /// Read no further than this count; for example a length of 100 with 24 valid bytes leaves 76
    /// unused.
    /// </summary>
    internal int _ValidBytes;
    /// The number of valid bytes in the Buffer.
    public int ValidBytes
    {
      get {
        return _ValidBytes;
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

    /// Creates a new instance of CbmonitorNotifyQueryFileInfoEventArgs.
    public CbmonitorNotifyQueryFileInfoEventArgs()
    {
    }
  }
}
