/*
 * Holds an error code and its description; both are read-only publicly and can be assigned only
 * from inside this assembly.
 */
using System;

namespace callback.CBFSFilter
{
  public class CbmonitorAsyncCompletedEventArgs : System.EventArgs
  {
    internal int _ErrorCode;
    public int ErrorCode
    {
      get {
        return _ErrorCode;
      }
    }

    internal String _Description;
    public String Description
    {
      get {
        return _Description;
      }
    }

    /// <summary>
    /// ErrorCode starts at 0 and Description starts as null until internal code sets them.
    /// </summary>
    public CbmonitorAsyncCompletedEventArgs()
    {
    }
  } // class
}
