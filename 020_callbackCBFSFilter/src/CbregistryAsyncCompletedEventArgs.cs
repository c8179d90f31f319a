using System;

namespace callback.CBFSFilter {
/// <summary>
/// Reports the outcome of an asynchronous operation.
/// </summary>
public class CbregistryAsyncCompletedEventArgs : EventArgs {
	/// <summary>
	/// Read together with Description. Both describe the same failure.
	/// </summary>
	internal int _ErrorCode;

	/// <summary>
	///  If an error occurred, this parameter will contain an error code.
	/// </summary>
	public int ErrorCode {
		get {
			return _ErrorCode;
		}
	}

	internal string _Description;

	/// <summary>
	///  If an error occurred, this parameter will contain a textual description of that error.
	/// </summary>
	public string Description {
		get {
			return _Description;
		}
	}

	public CbregistryAsyncCompletedEventArgs() {
	}

} // CbregistryAsyncCompletedEventArgs
} // callback.CBFSFilter
