using System;

namespace callback.CBFSFilter {
/// <summary>
/// Carries a key's last-write time before it is set. Properties with setters return the handler's
/// decisions; the rest are read-only to handlers.
/// </summary>
public class CbregistryBeforeSetKeyEventArgs : EventArgs {
	internal string Charset;

	
	/// <summary>
	/// Stays IntPtr.Zero unless filled in before the event is raised.
	/// </summary>
	internal IntPtr _KeyContext = IntPtr.Zero;

	public IntPtr KeyContext {
		get {
			return _KeyContext;
		}
	}

	/// <summary>
	/// Defaults to the FILETIME epoch, 1601-01-01 UTC, since FromFileTimeUtc(0) maps tick zero
	/// there, not to DateTime.MinValue.
	/// </summary>
	internal DateTime _LastWriteTime = DateTime.FromFileTimeUtc(0);

	/// <summary>
	///  The LastWriteTime parameter specifies the time of the last change made to the key.
	/// </summary>
	public DateTime LastWriteTime {
		get {
			return _LastWriteTime;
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

	internal bool _FireAfterEvent;

	/// <summary>
	///  This is an indicator to trigger a post-operation callback.
	/// </summary>
	public bool FireAfterEvent {
		get {
			return _FireAfterEvent;
		}
		set {
			_FireAfterEvent = value;
		}
	}

	internal bool _StopFiltering;

	/// <summary>
	///  Tells CBFS to stop temporarily routing additional callbacks.
	/// </summary>
	public bool StopFiltering {
		get {
			return _StopFiltering;
		}
		set {
			_StopFiltering = value;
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

	public CbregistryBeforeSetKeyEventArgs() {
	}

} // CbregistryBeforeSetKeyEventArgs
} // callback.CBFSFilter
