/*
 * Carries details of a process being created to a ProcessCreation handler. The fields are filled
 * inside the assembly before the handler runs. Only ResultCode can be changed by the handler, and
 * its value is copied back after the handler returns.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
// CbprocessProcessCreation is fired when a process is being created.
public class CbprocessProcessCreationEventArgs : EventArgs {
  internal string Charset = null;

  internal int _ProcessId;
  public int ProcessId {
    get { return _ProcessId; }
  }

  internal int _ParentProcessId;
  public int ParentProcessId {
    get { return _ParentProcessId; }
  }

  internal int _CreatingProcessId;
  public int CreatingProcessId {
    get { return _CreatingProcessId; }
  }

  internal int _CreatingThreadId;
  public int CreatingThreadId {
    get { return _CreatingThreadId; }
  }

  internal string _ProcessName;
  public string ProcessName {
    get { return _ProcessName; }
  }

  internal string _ImageFileName;
  public string ImageFileName {
    get { return _ImageFileName; }
  }

  internal bool _FileOpenNameAvailable;
  public bool FileOpenNameAvailable {
    get { return _FileOpenNameAvailable; }
  }

  internal string _CommandLine;
  public string CommandLine {
    get { return _CommandLine; }
  }

  /// <summary>
  /// Starts with the value the raiser passes in, and whatever the handler leaves here is what the
  /// raiser reads back.
  /// </summary>
  internal int _ResultCode;
  public int ResultCode {
    get { return _ResultCode; }
    set { _ResultCode = value; }
  }

  public CbprocessProcessCreationEventArgs() { }
}

}
