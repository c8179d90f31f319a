using System;

namespace callback.CBFSFilter {
/// <summary>
/// Reports a failure with a numeric code and readable text. Handlers have nothing to return.
/// </summary>
public class CbregistryErrorEventArgs : EventArgs {
	internal string Charset;

	
	internal int _ErrorCode;

	/// <summary>
	///  A code describing the error that occurred.
	/// </summary>
	public int ErrorCode {
		get {
			return _ErrorCode;
		}
	}

	internal string _Description;

	/// <summary>
	///  A textual description of the error that occurred.
	/// </summary>
	public string Description {
		get {
			return _Description;
		}
	}

	public CbregistryErrorEventArgs() {
	}

} // CbregistryErrorEventArgs
} // callback.CBFSFilter
