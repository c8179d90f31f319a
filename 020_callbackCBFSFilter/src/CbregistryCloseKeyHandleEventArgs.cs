using System;

namespace callback.CBFSFilter {
/// <summary>
/// Raised when a key handle is closed. It carries both the key-level and the handle-level context.
/// </summary>
public class CbregistryCloseKeyHandleEventArgs : EventArgs {
	internal string Charset;

	
	internal IntPtr _KeyContext = IntPtr.Zero;

	/// <summary>
	///  This parameter contains the Key Context assigned to this key.
	/// </summary>
	public IntPtr KeyContext {
		get {
			return _KeyContext;
		}
	}

	/// <summary>
	/// Held as a 64-bit long so it can carry a handle value on either process bitness.
	/// </summary>
	internal long _KeyHandle;

	/// <summary>
	///  This parameter contains the handle of the opened key.
	/// </summary>
	public long KeyHandle {
		get {
			return _KeyHandle;
		}
	}

	internal IntPtr _KeyHandleContext = IntPtr.Zero;

	/// <summary>
	///  This parameter contains the Key Handle context assigned to this handle.
	/// </summary>
	public IntPtr KeyHandleContext {
		get {
			return _KeyHandleContext;
		}
	}

	/// <summary>
	/// Read-only here. Handlers can observe it but cannot replace it.
	/// </summary>
	internal int _Error;

	/// <summary>
	///  This is a reference parameter to indicate that a system level error has occurred.
	/// </summary>
	public int Error {
		get {
			return _Error;
		}
	}

	internal bool _Processed;

	/// <summary>
	///  This is a reference parameter to indicate the processing status of this callback.
	/// </summary>
	public bool Processed {
		get {
			return _Processed;
		}
		set {
			_Processed = value;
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

	public CbregistryCloseKeyHandleEventArgs() {
	}

} // CbregistryCloseKeyHandleEventArgs
} // callback.CBFSFilter
