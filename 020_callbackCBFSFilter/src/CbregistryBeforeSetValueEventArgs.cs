using System;

namespace callback.CBFSFilter {
/// <summary>
/// Describes a value about to be written. Only the field matching ValueType is meaningful:
/// IntegerValue, StringValue, or BinaryValue with BinaryValueSize.
/// </summary>
public class CbregistryBeforeSetValueEventArgs : EventArgs {
	internal string Charset;

	
	internal IntPtr _KeyContext = IntPtr.Zero;

	public IntPtr KeyContext {
		get {
			return _KeyContext;
		}
	}

	internal string _ValueName;

	/// <summary>
	///  This parameter specifies the value's name.
	/// </summary>
	public string ValueName {
		get {
			return _ValueName;
		}
	}

	internal int _ValueType;

	/// <summary>
	///  This parameter specifies the value's type.
	/// </summary>
	public int ValueType {
		get {
			return _ValueType;
		}
	}

	/// <summary>
	/// Stored as a 64-bit long so both 32-bit and 64-bit integer values fit.
	/// </summary>
	internal long _IntegerValue;

	/// <summary>
	///  If the value to be set is an integer, this parameter will contain the value to be set.
	/// </summary>
	public long IntegerValue {
		get {
			return _IntegerValue;
		}
	}

	/// <summary>
	/// Left null when the value is not a string type.
	/// </summary>
	internal string _StringValue;

	/// <summary>
	///  If the value to be set is a string (REG_EXPAND_SZ or REG_SZ), this parameter will contain the value to be set.
	/// </summary>
	public string StringValue {
		get {
			return _StringValue;
		}
	}

	/// <summary>
	/// Handlers see only the pointer, so at most BinaryValueSize bytes may be read from it.
	/// </summary>
	internal IntPtr _BinaryValue = IntPtr.Zero;

	/// <summary>
	///  If the value to be set is binary, this parameter will contain the value to be set.
	/// </summary>
	public IntPtr BinaryValue {
		get {
			return _BinaryValue;
		}
	}

	/// <summary>
	/// Byte count for BinaryValue. Reading past it runs outside the buffer.
	/// </summary>
	internal int _BinaryValueSize;

	/// <summary>
	///  If the value to be set is binary, this parameter will specify the size of the BinaryValue buffer.
	/// </summary>
	public int BinaryValueSize {
		get {
			return _BinaryValueSize;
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

	/// <summary>
	/// Plain int so a native status code can be returned without conversion.
	/// </summary>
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

	public CbregistryBeforeSetValueEventArgs() {
	}

} // CbregistryBeforeSetValueEventArgs
} // callback.CBFSFilter
