using System;

namespace callback.CBFSFilter {
/// <summary>
/// Raised on each worker thread start. Only a result code flows back.
/// </summary>
public class CbregistryWorkerThreadCreationEventArgs : EventArgs {
	internal string Charset;

	
	internal int _ResultCode;

	/// <summary>
	///  Tells CBFS to process this request based on previously set options.
	/// </summary>
	public int ResultCode {
		get {
			return _ResultCode;
		}
		set {
			_ResultCode = value;
		}
	}

	public CbregistryWorkerThreadCreationEventArgs() {
	}

} // CbregistryWorkerThreadCreationEventArgs
} // callback.CBFSFilter
