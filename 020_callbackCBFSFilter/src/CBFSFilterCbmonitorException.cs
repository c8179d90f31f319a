using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// <summary>
  /// Exception class for CbfsFilter.cbmonitor.
  /// </summary>
  public class CBFSFilterCbmonitorException : CBFSFilterException
  {
    /// <summary>
    /// Simple constructor.
    /// </summary>
    public CBFSFilterCbmonitorException() : base() {}
    /// <summary>
    /// Message-only constructor.
    /// </summary>
    public CBFSFilterCbmonitorException(String msg) : base(msg) {}
    /// <summary>
    /// Message and inner-exception constructor.
    /// </summary>
    public CBFSFilterCbmonitorException(String msg, Exception e) : base(msg, e) {}
    /// <summary>
    /// Constructor wrapping an internal error instance.
    /// </summary>
    internal CBFSFilterCbmonitorException(cbf200__P._ci e) : base(e) {}
  }
}
