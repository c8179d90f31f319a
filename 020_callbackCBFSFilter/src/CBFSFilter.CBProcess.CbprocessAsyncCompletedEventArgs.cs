/*
 * Event data that holds an error code and a description; both are set inside the assembly and are
 * read-only to handlers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
public class CbprocessAsyncCompletedEventArgs : EventArgs {
  internal int _ErrorCode;
  public int ErrorCode {
    get { return _ErrorCode; } }

  internal string _Description;
  public string Description {
    get { return _Description; } }

  public CbprocessAsyncCompletedEventArgs() { }
}
}
