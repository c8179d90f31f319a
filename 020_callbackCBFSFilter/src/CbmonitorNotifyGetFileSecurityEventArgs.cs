using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyGetFileSecurity event of the Cbmonitor class.
  public class CbmonitorNotifyGetFileSecurityEventArgs : System.EventArgs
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
    /// Raw SECURITY_INFORMATION flags as an int.
    /// </summary>
    internal int _SecurityInformation;
    /// The SECURITY_INFORMATION value that identifies the requested security data.
    public int SecurityInformation
    {
      get {
        return _SecurityInformation;
      }
    }

    /// <summary>
    /// Native pointer that stays IntPtr.Zero when no descriptor buffer is supplied.
    /// </summary>
    internal nint _SecurityDescriptor = System.IntPtr.Zero;
    /// A pointer to the security descriptor buffer.
    public nint SecurityDescriptor
    {
      get {
        return _SecurityDescriptor;
      }
    }

    /// <summary>
    /// Size in bytes of the memory at SecurityDescriptor; do not read past it.
    /// </summary>
    internal int _Length;
    /// The length of the SecurityDescriptor buffer.
    public int Length
    {
      get {
        return _Length;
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

    /// Creates a new instance of CbmonitorNotifyGetFileSecurityEventArgs.
    public CbmonitorNotifyGetFileSecurityEventArgs()
    {
    }
  }
}
