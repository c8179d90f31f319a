using System;

namespace callback.CBFSFilter {
/// <summary>
/// Raised when a key context is being released. It carries no handler decisions, only a result
/// code.
/// </summary>
public class CbregistryCleanupKeyContextEventArgs : EventArgs {
	internal string Charset;

	
	/// <summary>
	/// The handler should not use this pointer after the event returns.
	/// </summary>
	internal IntPtr _KeyContext = IntPtr.Zero;

	/// <summary>
	///  This parameter specifies the Key Context assigned to this key.
	/// </summary>
	public IntPtr KeyContext {
		get {
			return _KeyContext;
		}
	}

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

	public CbregistryCleanupKeyContextEventArgs() {
	}

} // CbregistryCleanupKeyContextEventArgs
} // callback.CBFSFilter
