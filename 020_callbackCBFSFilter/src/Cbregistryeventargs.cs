using System;
using System.Runtime.Versioning;

namespace callback.CBFSFilter
{
    /* CbregistryAfterEnumerateKeyEventArgs carries the information of the AfterEnumerateKey event of a CBFSFilter object.*/
    public class CbregistryAfterEnumerateKeyEventArgs : EventArgs
    {
        /// <summary>
        /// The context is fixed for this event: only this assembly can set the field, and the
        /// public property has no setter, so a handler can read it but cannot replace it.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            // Zero means no context was attached when the key was opened or created, because a
            // context there may be arbitrary or zero.
            get {return _KeyContext;}
        }

        /// <summary>
        /// Charset is internal and has no public property, so handlers never see it.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// The status of the underlying operation. Zero is success, the same zero convention
        /// KeyHandle uses in the open events.
        /// </summary>
        internal int _Status;
        /* The operation status.*/
        public int Status
        {
            get {return _Status;}
            set {_Status = value;}
        }

        /// <summary>
        /// The index can only be read, so a handler cannot redirect the enumeration to a different
        /// subkey.
        /// </summary>
        internal int _Index;
        /* The index (zero-based) of an enumerated key.*/
        public int Index
        {
            get {return _Index;}
        }

        /// <summary>
        /// ValidFields can only be read. Check its flags before trusting a field, because fields
        /// whose flag is clear still hold their defaults (zero, null or the FILETIME epoch).
        /// </summary>
        internal int _ValidFields;
        /* A zero or a combination of enuKeyEnumInfo flags: specifies valid fields of this structure.*/
        public int ValidFields
        {
            get {return _ValidFields;}
        }

        /// <summary>
        /// The default is FromFileTimeUtc(0), which is the FILETIME epoch with Kind set to Utc, not
        /// DateTime.MinValue. A time that was never filled therefore compares as the earliest
        /// FILETIME value, not as default(DateTime).
        /// </summary>
        internal System.DateTime _LastWriteTime = System.DateTime.FromFileTimeUtc(0);
        /* The last write time of the subkey.*/
        public System.DateTime LastWriteTime
        {
            get {return _LastWriteTime;}
            // Keep the Kind as Utc when assigning. FromFileTimeUtc-based values are UTC, and a
            // local time would be out of step with the default.
            set {_LastWriteTime = value;}
        }

        /// <summary>
        /// Null until the field is filled, so test for null before using string members.
        /// </summary>
        internal string _Name;
        /* The name of the subkey.*/
        public string Name
        {
            get {return _Name;}
            set {_Name = value;}
        }

        internal string _ClassName;
        /* The user-defined class of the subkey.*/
        public string ClassName
        {
            get {return _ClassName;}
            set {_ClassName = value;}
        }

        /// <summary>
        /// The counts and lengths below are plain ints with no range check on set, so a handler can
        /// store a negative number and it is kept as given.
        /// </summary>
        internal int _SubKeys;
        /* The number of subkeys of the key.*/
        public int SubKeys
        {
            get {return _SubKeys;}
            set {_SubKeys = value;}
        }

        internal int _MaxNameLength;
        /* The length of the longest subkey name.*/
        public int MaxNameLength
        {
            get {return _MaxNameLength;}
            set {_MaxNameLength = value;}
        }

        internal int _MaxClassNameLength;
        /* The length of the longest class name.*/
        public int MaxClassNameLength
        {
            get {return _MaxClassNameLength;}
            set {_MaxClassNameLength = value;}
        }

        internal int _Values;
        /* The number of values.*/
        public int Values
        {
            get {return _Values;}
            set {_Values = value;}
        }

        internal int _MaxValueNameLength;
        /* The length of the longest value name.*/
        public int MaxValueNameLength
        {
            get {return _MaxValueNameLength;}
            set {_MaxValueNameLength = value;}
        }

        internal int _MaxValueDataSize;
        /* The length of the longest value data.*/
        public int MaxValueDataSize
        {
            get {return _MaxValueDataSize;}
            set {_MaxValueDataSize = value;}
        }

        /// <summary>
        /// The five virtualization flags all default to false and can each be set on its own;
        /// nothing here ties one to another.
        /// </summary>
        internal bool _VirtualizationCandidate;
        public bool VirtualizationCandidate
        {
            get {return _VirtualizationCandidate;}
            set {_VirtualizationCandidate = value;}
        }

        internal bool _VirtualizationEnabled;
        public bool VirtualizationEnabled
        {
            get {return _VirtualizationEnabled;}
            set {_VirtualizationEnabled = value;}
        }

        internal bool _VirtualTarget;
        public bool VirtualTarget
        {
            get {return _VirtualTarget;}
            set {_VirtualTarget = value;}
        }

        internal bool _VirtualStore;
        public bool VirtualStore
        {
            get {return _VirtualStore;}
            set {_VirtualStore = value;}
        }

        internal bool _VirtualSource;
        public bool VirtualSource
        {
            get {return _VirtualSource;}
            set {_VirtualSource = value;}
        }

        /// <summary>
        /// Defaults to false, so the normal processing runs unless a handler sets this.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false. ResultCode has no effect until this is set.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// ResultCode defaults to 0, so a handler that sets StopFiltering without setting a code
        /// ends the operation with the success value.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// Every field keeps its default, so the producer in this assembly must fill the internal
        /// fields before raising the event.
        /// </summary>
        public CbregistryAfterEnumerateKeyEventArgs()
        {}

    }

    /* CbregistryAfterEnumerateValueEventArgs carries the information of the AfterEnumerateValue event of a CBFSFilter object.*/
    public class CbregistryAfterEnumerateValueEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only for handlers, and set only through the internal field.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only, with no public accessor.
        /// </summary>
        internal string Charset;
        internal int _Status;
        /* The operation status.*/
        public int Status
        {
            get {return _Status;}
            set {_Status = value;}
        }

        /// <summary>
        /// Read-only. The position being enumerated cannot be changed from a handler.
        /// </summary>
        internal int _Index;
        /* The index of an enumerated value.*/
        public int Index
        {
            get {return _Index;}
        }

        /// <summary>
        /// Read-only. Fields whose flag is absent hold their defaults.
        /// </summary>
        internal int _ValidFields;
        /* A zero or a combination of enuValueEnumInfo flags: specifies valid fields of this structure.*/
        public int ValidFields
        {
            get {return _ValidFields;}
        }

        /// <summary>
        /// Null until the field is filled.
        /// </summary>
        internal string _ValueName;
        /* The name of this value.*/
        public string ValueName
        {
            get {return _ValueName;}
            set {_ValueName = value;}
        }

        /// <summary>
        /// Only the listed type numbers select IntegerValue or StringValue. Any other number is
        /// treated as binary data held at BinaryValue.
        /// </summary>
        internal int _ValueType;
        /*
		The type of this value.
                  0        REG_NONE               no value type
                  1        REG_SZ                 null-terminated string (UTF-16)
                  4        REG_DWORD              32-bit number
                  11       REG_QWORD              64-bit number
                  other    <other>                arbitrary binary data
		*/
        public int ValueType
        {
            get {return _ValueType;}
            set {_ValueType = value;}
        }

        /// <summary>
        /// A long holds both widths. For REG_DWORD only the low 32 bits are meaningful. For
        /// example, 0x1_0000_0005 stored with type 4 would not fit a 32-bit value.
        /// </summary>
        internal long _IntegerValue;
        /* The value of REG_DWORD and REG_QWORD values. Ignored for other value types.*/
        public long IntegerValue
        {
            get {return _IntegerValue;}
            set {_IntegerValue = value;}
        }

        /// <summary>
        /// Used only when ValueType is 1 (REG_SZ). For other types it is ignored and may stay null.
        /// </summary>
        internal string _StringValue;
        /* The value of REG_SZ values. Ignored for other value types.*/
        public string StringValue
        {
            get {return _StringValue;}
            set {_StringValue = value;}
        }

        /// <summary>
        /// The pointer is read-only, so a handler can write into the buffer it points to but cannot
        /// swap in another buffer. Zero means no buffer was supplied.
        /// </summary>
        internal IntPtr _BinaryValue = System.IntPtr.Zero;
        public IntPtr BinaryValue
        {
            get {return _BinaryValue;}
        }

        /// <summary>
        /// The capacity, in bytes, of the BinaryValue buffer. It is read-only because the buffer's
        /// owner fixed it.
        /// </summary>
        internal int _MaxBinaryValueSize;
        public int MaxBinaryValueSize
        {
            get {return _MaxBinaryValueSize;}
        }

        /// <summary>
        /// The number of bytes in use at BinaryValue. It is settable so a handler can report a new
        /// length after rewriting the data; keep it within MaxBinaryValueSize, because the buffer
        /// holds no more than that.
        /// </summary>
        internal int _BinaryValueSize;
        public int BinaryValueSize
        {
            get {return _BinaryValueSize;}
            set {_BinaryValueSize = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false. When it is left unset, ResultCode is not used.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// A default of 0 means success whenever StopFiltering is set without a code.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer must fill the internal fields; otherwise BinaryValue stays zero and the
        /// sizes stay 0.
        /// </summary>
        public CbregistryAfterEnumerateValueEventArgs()
        {}

    }

    /* CbregistryAfterOpenKeyEventArgs carries the information of the AfterOpenKey event of a CBFSFilter object.*/
    public class CbregistryAfterOpenKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only to handlers.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// The open result. KeyHandle is valid only when this is zero.
        /// </summary>
        internal int _Status;
        /* The operation status.*/
        public int Status
        {
            get {return _Status;}
            set {_Status = value;}
        }

        /// <summary>
        /// A long, so it holds handle values of either pointer width. Ignore it when Status is
        /// nonzero.
        /// </summary>
        internal long _KeyHandle;
        /* The opened key handle. Valid only if the Status parameter is successful (zero).*/
        public long KeyHandle
        {
            get {return _KeyHandle;}
            set {_KeyHandle = value;}
        }

        /// <summary>
        /// Settable, and zero is allowed. Whatever value is left here goes with each later
        /// operation on the opened key.
        /// </summary>
        internal IntPtr _KeyHandleContext = System.IntPtr.Zero;
        /* The per-key-handle context, that will be accepted in each following operation on the opened key. It can be arbitrary or zero if not needed.*/
        public IntPtr KeyHandleContext
        {
            get {return _KeyHandleContext;}
            set {_KeyHandleContext = value;}
        }

        /// <summary>
        /// Settable. It holds the resulting rights, the intersection described below, so a handler
        /// narrowing access writes the reduced mask here.
        /// </summary>
        internal int _GrantedAccess;
        /* The resulting access rights of the returned key: the intersection of filter drivers' permissions and underlying implementation permissions.*/
        public int GrantedAccess
        {
            get {return _GrantedAccess;}
            set {_GrantedAccess = value;}
        }

        /// <summary>
        /// There is no Processed flag on this event, only the stop pair.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// Fields start at zero or null until filled internally.
        /// </summary>
        public CbregistryAfterOpenKeyEventArgs()
        {}

    }

    /* CbregistryAfterQueryKeyEventArgs carries the information of the AfterQueryKey event of a CBFSFilter object.*/
    public class CbregistryAfterQueryKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only. The source given for this one is BeforeQueryKey rather than the create or
        /// open events.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context passed in BeforeQueryKey for the current key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        internal int _Status;
        /* The operation status.*/
        public int Status
        {
            get {return _Status;}
            set {_Status = value;}
        }

        /// <summary>
        /// Read-only. Check its flags before using the fields below.
        /// </summary>
        internal int _ValidFields;
        /* A zero or a combination of enuKeyInfo flags: specifies valid fields of this structure.*/
        public int ValidFields
        {
            get {return _ValidFields;}
        }

        /// <summary>
        /// The same FILETIME-epoch UTC default as the enumerate events, so an unfilled time never
        /// equals DateTime.MinValue.
        /// </summary>
        internal System.DateTime _LastWriteTime = System.DateTime.FromFileTimeUtc(0);
        /* The last write time of the key.*/
        public System.DateTime LastWriteTime
        {
            get {return _LastWriteTime;}
            set {_LastWriteTime = value;}
        }

        /// <summary>
        /// Null until filled.
        /// </summary>
        internal string _Name;
        /* The name of the key.*/
        public string Name
        {
            get {return _Name;}
            set {_Name = value;}
        }

        internal string _ClassName;
        /* The class of the key.*/
        public string ClassName
        {
            get {return _ClassName;}
            set {_ClassName = value;}
        }

        /// <summary>
        /// The counts are unchecked ints and any value set is returned as is.
        /// </summary>
        internal int _SubKeys;
        /* The number of subkeys of the key.*/
        public int SubKeys
        {
            get {return _SubKeys;}
            set {_SubKeys = value;}
        }

        internal int _MaxNameLength;
        /* The length of the longest subkey name.*/
        public int MaxNameLength
        {
            get {return _MaxNameLength;}
            set {_MaxNameLength = value;}
        }

        internal int _MaxClassNameLength;
        /* The length of the longest class name.*/
        public int MaxClassNameLength
        {
            get {return _MaxClassNameLength;}
            set {_MaxClassNameLength = value;}
        }

        internal int _Values;
        /* The number of values.*/
        public int Values
        {
            get {return _Values;}
            set {_Values = value;}
        }

        internal int _MaxValueNameLength;
        /* The length of the longest value name.*/
        public int MaxValueNameLength
        {
            get {return _MaxValueNameLength;}
            set {_MaxValueNameLength = value;}
        }

        internal int _MaxValueDataSize;
        /* The length of the longest value data.*/
        public int MaxValueDataSize
        {
            get {return _MaxValueDataSize;}
            set {_MaxValueDataSize = value;}
        }

        /// <summary>
        /// These flags default to false and are independent.
        /// </summary>
        internal bool _VirtualizationCandidate;
        public bool VirtualizationCandidate
        {
            get {return _VirtualizationCandidate;}
            set {_VirtualizationCandidate = value;}
        }

        internal bool _VirtualizationEnabled;
        public bool VirtualizationEnabled
        {
            get {return _VirtualizationEnabled;}
            set {_VirtualizationEnabled = value;}
        }

        internal bool _VirtualTarget;
        public bool VirtualTarget
        {
            get {return _VirtualTarget;}
            set {_VirtualTarget = value;}
        }

        internal bool _VirtualStore;
        public bool VirtualStore
        {
            get {return _VirtualStore;}
            set {_VirtualStore = value;}
        }

        internal bool _VirtualSource;
        public bool VirtualSource
        {
            get {return _VirtualSource;}
            set {_VirtualSource = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the internal fields.
        /// </summary>
        public CbregistryAfterQueryKeyEventArgs()
        {}

    }

    /* CbregistryAfterQueryValueEventArgs carries the information of the AfterQueryValue event of a CBFSFilter object.*/
    public class CbregistryAfterQueryValueEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        internal int _Status;
        /* The operation status.*/
        public int Status
        {
            get {return _Status;}
            set {_Status = value;}
        }

        /// <summary>
        /// Read-only, so the value being queried cannot be renamed here.
        /// </summary>
        internal string _ValueName;
        /* The name of the value.*/
        public string ValueName
        {
            get {return _ValueName;}
        }

        /// <summary>
        /// Read-only. Unflagged fields keep their defaults.
        /// </summary>
        internal int _ValidFields;
        /* A zero or a combination of enuValueInfo flags: specifies valid fields of this structure.*/
        public int ValidFields
        {
            get {return _ValidFields;}
        }

        /// <summary>
        /// Types other than 0, 1, 4 and 11 are carried in BinaryValue.
        /// </summary>
        internal int _ValueType;
        /*
		The type of the value.
                  0        REG_NONE               no value type
                  1        REG_SZ                 null-terminated string (UTF-16)
                  4        REG_DWORD              32-bit number
                  11       REG_QWORD              64-bit number
                  other    <other>                arbitrary binary data
		*/
        public int ValueType
        {
            get {return _ValueType;}
            set {_ValueType = value;}
        }

        /// <summary>
        /// It is a long for both 32-bit and 64-bit types, so for REG_DWORD keep the value within 32
        /// bits.
        /// </summary>
        internal long _IntegerValue;
        /* The value for REG_DWORD and REG_QWORD values.*/
        public long IntegerValue
        {
            get {return _IntegerValue;}
            set {_IntegerValue = value;}
        }

        /// <summary>
        /// Read only when the type is REG_SZ.
        /// </summary>
        internal string _StringValue;
        /* The value of REG_SZ values.*/
        public string StringValue
        {
            get {return _StringValue;}
            set {_StringValue = value;}
        }

        /// <summary>
        /// A read-only pointer. The buffer belongs to the caller, and zero means none.
        /// </summary>
        internal IntPtr _BinaryValue = System.IntPtr.Zero;
        public IntPtr BinaryValue
        {
            get {return _BinaryValue;}
        }

        /// <summary>
        /// Capacity in bytes, fixed by the buffer owner.
        /// </summary>
        internal int _MaxBinaryValueSize;
        public int MaxBinaryValueSize
        {
            get {return _MaxBinaryValueSize;}
        }

        /// <summary>
        /// Keep it no larger than MaxBinaryValueSize.
        /// </summary>
        internal int _BinaryValueSize;
        /* The size of the data returned in the Data buffer.*/
        public int BinaryValueSize
        {
            get {return _BinaryValueSize;}
            set {_BinaryValueSize = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// All fields start at defaults.
        /// </summary>
        public CbregistryAfterQueryValueEventArgs()
        {}

    }

    /* CbregistryAfterRenameKeyEventArgs carries the information of the AfterRenameKey event of a CBFSFilter object.*/
    public class CbregistryAfterRenameKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// The result of the rename. It is settable, so a handler can report a different outcome.
        /// </summary>
        internal int _Status;
        /* The operation status.*/
        public int Status
        {
            get {return _Status;}
            set {_Status = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should not do further actions.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryAfterRenameKeyEventArgs()
        {}

    }

    /* CbregistryAfterSetKeyEventArgs carries the information of the AfterSetKey event of a CBFSFilter object.*/
    public class CbregistryAfterSetKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// The result of the set operation, which a handler may change.
        /// </summary>
        internal int _Status;
        /* The operation status.*/
        public int Status
        {
            get {return _Status;}
            set {_Status = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should not do further actions.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryAfterSetKeyEventArgs()
        {}

    }

    /* CbregistryAfterSetValueEventArgs carries the information of the AfterSetValue event of a CBFSFilter object.*/
    public class CbregistryAfterSetValueEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// The result of the set-value operation, which can be changed by a handler.
        /// </summary>
        internal int _Status;
        /* The operation status.*/
        public int Status
        {
            get {return _Status;}
            set {_Status = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should not do further actions.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryAfterSetValueEventArgs()
        {}

    }

    /* CbregistryBeforeCloseKeyEventArgs carries the information of the BeforeCloseKey event of a CBFSFilter object.*/
    public class CbregistryBeforeCloseKeyEventArgs : EventArgs
    {
        /// <summary>
        /// This is the last event that carries this context, because the context lasts until the
        /// key is closed.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// There is no Processed or FireAfterEvent on close; stopping is the only control offered.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeCloseKeyEventArgs()
        {}

    }

    /* CbregistryBeforeCreateKeyEventArgs carries the information of the BeforeCreateKey event of a CBFSFilter object.*/
    public class CbregistryBeforeCreateKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// Read-only, so the target path cannot be redirected through this property.
        /// </summary>
        internal string _FullName;
        /* The name of the key. 'Name' is an absolute key path starting with \Registry. This parameter is never empty.*/
        public string FullName
        {
            get {return _FullName;}
        }

        /// <summary>
        /// Read-only. The requested rights are fixed, and only GrantedAccess can narrow the result.
        /// </summary>
        internal int _DesiredAccess;
        /* The requested operation rights.*/
        public int DesiredAccess
        {
            get {return _DesiredAccess;}
        }

        /// <summary>
        /// Both input and output. Leaving it untouched passes the original handle through.
        /// </summary>
        internal long _KeyHandle;
        /* On input handle to the opened key. On output, the changed opened key handle. Valid only if the Status parameter is successful (zero).*/
        public long KeyHandle
        {
            get {return _KeyHandle;}
            set {_KeyHandle = value;}
        }

        /// <summary>
        /// Zero is allowed when no per-handle state is needed.
        /// </summary>
        internal IntPtr _KeyHandleContext = System.IntPtr.Zero;
        /* On input the per-key-handle context. On output, the changed per-key-handle context, that will be accepted in each following operation on the opened key. It can be arbitrary or zero if not needed.*/
        public IntPtr KeyHandleContext
        {
            get {return _KeyHandleContext;}
            set {_KeyHandleContext = value;}
        }

        /// <summary>
        /// This one is a long while the same field in the open events is an int, so code shared
        /// between the two must convert explicitly.
        /// </summary>
        internal long _GrantedAccess;
        /* On input the access rights granted by the underlying implementation. On output the resulting access rights of the returned key: the intersection of filter drivers' permissions and underlying implementation permissions.*/
        public long GrantedAccess
        {
            get {return _GrantedAccess;}
            set {_GrantedAccess = value;}
        }

        /// <summary>
        /// Settable only here and in BeforeOpenKey; every later event exposes it read-only.
        /// Whatever is stored here is what later handlers receive.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context assigned to the created key. It will be accepted in following operations on the key until closure of the key. It can be arbitrary or zero if not needed.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
            set {_KeyContext = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeCreateKeyEventArgs()
        {}

    }

    /* CbregistryBeforeDeleteKeyEventArgs carries the information of the BeforeDeleteKey event of a CBFSFilter object.*/
    public class CbregistryBeforeDeleteKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false, so no AfterDeleteKey event is raised unless a handler asks for one.
        /// </summary>
        internal bool _FireAfterEvent;
        /* Instructs CBFS to fire AfterDeleteKey event.*/
        public bool FireAfterEvent
        {
            get {return _FireAfterEvent;}
            set {_FireAfterEvent = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeDeleteKeyEventArgs()
        {}

    }

    /* CbregistryBeforeDeleteValueEventArgs carries the information of the BeforeDeleteValue event of a CBFSFilter object.*/
    public class CbregistryBeforeDeleteValueEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// Read-only. The name of the value to delete is fixed.
        /// </summary>
        internal string _ValueName;
        /* The name of the value.*/
        public string ValueName
        {
            get {return _ValueName;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false, so AfterDeleteValue is not raised unless this is set.
        /// </summary>
        internal bool _FireAfterEvent;
        /* Instructs CBFS to fire AfterDeleteValue event.*/
        public bool FireAfterEvent
        {
            get {return _FireAfterEvent;}
            set {_FireAfterEvent = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeDeleteValueEventArgs()
        {}

    }

    /* CbregistryBeforeEnumerateKeyEventArgs carries the information of the BeforeEnumerateKey event of a CBFSFilter object.*/
    public class CbregistryBeforeEnumerateKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// Read-only and zero-based.
        /// </summary>
        internal int _Index;
        /* The index (zero-based) of the subkey to retrieve information about.*/
        public int Index
        {
            get {return _Index;}
        }

        /// <summary>
        /// Read-only. It is the set of fields the caller asked for, which a handler cannot widen.
        /// </summary>
        internal int _RequestedFields;
        /* A zero or a combination of enuKeyEnumInfo flags: specifies which information about the key the operation should return.*/
        public int RequestedFields
        {
            get {return _RequestedFields;}
        }

        /// <summary>
        /// Settable output. The default is the FILETIME epoch in UTC, not DateTime.MinValue.
        /// </summary>
        internal System.DateTime _LastWriteTime = System.DateTime.FromFileTimeUtc(0);
        /* On input the last write time of the subkey as returned by the underlying implementation. On output the last write time of the subkey to return to the caller.*/
        public System.DateTime LastWriteTime
        {
            get {return _LastWriteTime;}
            set {_LastWriteTime = value;}
        }

        /// <summary>
        /// Output back to the caller, so the subkey name a handler writes here is the name the
        /// caller sees.
        /// </summary>
        internal string _Name;
        /* On input the name of the subkey as returned by the underlying implementation. On output the name of the subkey to return to the caller.*/
        public string Name
        {
            get {return _Name;}
            set {_Name = value;}
        }

        /// <summary>
        /// Empty, not null, when classes are unsupported, as the comment below states.
        /// </summary>
        internal string _ClassName;
        /* On input the user-defined class of the subkey as returned by the underlying implementation. If the underlying implementation does not support classes, this parameter will be empty. On output the user-defined class of the subkey to return to the caller.*/
        public string ClassName
        {
            get {return _ClassName;}
            set {_ClassName = value;}
        }

        /// <summary>
        /// The counts are unchecked ints that are returned exactly as set.
        /// </summary>
        internal int _SubKeys;
        /* On input the number of subkeys of the key as returned by the underlying implementation. On output the number of subkeys of the key to return to the caller.*/
        public int SubKeys
        {
            get {return _SubKeys;}
            set {_SubKeys = value;}
        }

        internal int _MaxNameLength;
        /* On input the length of the longest subkey name as returned by the underlying implementation. On output the length of the longest subkey name to return to the caller.*/
        public int MaxNameLength
        {
            get {return _MaxNameLength;}
            set {_MaxNameLength = value;}
        }

        internal int _MaxClassNameLength;
        /* On input the length of the longest class name as returned by the underlying implementation. On output the length of the longest class name to return to the caller.*/
        public int MaxClassNameLength
        {
            get {return _MaxClassNameLength;}
            set {_MaxClassNameLength = value;}
        }

        internal int _Values;
        /* On input the number of values contained in the key as returned by the underlying implementation. On output the number of values contained in the key to return to the caller.*/
        public int Values
        {
            get {return _Values;}
            set {_Values = value;}
        }

        internal int _MaxValueNameLength;
        /* On input the length of the longest value name as returned by the underlying implementation. On output the length of the longest value name to return to the caller.*/
        public int MaxValueNameLength
        {
            get {return _MaxValueNameLength;}
            set {_MaxValueNameLength = value;}
        }

        internal int _MaxValueDataSize;
        /* On input the length of the longest data buffer of values as returned by the underlying implementation. On output the length of the longest data buffer of values to return to the caller.*/
        public int MaxValueDataSize
        {
            get {return _MaxValueDataSize;}
            set {_MaxValueDataSize = value;}
        }

        /// <summary>
        /// These flags default to false and are independent.
        /// </summary>
        internal bool _VirtualizationCandidate;
        public bool VirtualizationCandidate
        {
            get {return _VirtualizationCandidate;}
            set {_VirtualizationCandidate = value;}
        }

        internal bool _VirtualizationEnabled;
        public bool VirtualizationEnabled
        {
            get {return _VirtualizationEnabled;}
            set {_VirtualizationEnabled = value;}
        }

        internal bool _VirtualTarget;
        public bool VirtualTarget
        {
            get {return _VirtualTarget;}
            set {_VirtualTarget = value;}
        }

        internal bool _VirtualStore;
        public bool VirtualStore
        {
            get {return _VirtualStore;}
            set {_VirtualStore = value;}
        }

        internal bool _VirtualSource;
        public bool VirtualSource
        {
            get {return _VirtualSource;}
            set {_VirtualSource = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false. Set it to receive AfterEnumerateKey for this call.
        /// </summary>
        internal bool _FireAfterEvent;
        /* Instructs CBFS to fire AfterEnumerateKey event.*/
        public bool FireAfterEvent
        {
            get {return _FireAfterEvent;}
            set {_FireAfterEvent = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeEnumerateKeyEventArgs()
        {}

    }

    /* CbregistryBeforeEnumerateValueEventArgs carries the information of the BeforeEnumerateValue event of a CBFSFilter object.*/
    public class CbregistryBeforeEnumerateValueEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// Read-only.
        /// </summary>
        internal int _Index;
        /* The index of the value to return information about.*/
        public int Index
        {
            get {return _Index;}
        }

        /// <summary>
        /// Read-only. Fields not requested may stay at their defaults.
        /// </summary>
        internal int _RequestedFields;
        /* A zero or a combination of enuValueEnumInfo flags: specifies which information about the value the operation should return.*/
        public int RequestedFields
        {
            get {return _RequestedFields;}
        }

        /// <summary>
        /// Output name for the caller.
        /// </summary>
        internal string _ValueName;
        /* On input the name of the value as returned by the underlying implementation. On output the name of the value to return to the caller.*/
        public string ValueName
        {
            get {return _ValueName;}
            set {_ValueName = value;}
        }

        /// <summary>
        /// Changing the type also changes which of IntegerValue, StringValue or BinaryValue the
        /// caller reads.
        /// </summary>
        internal int _ValueType;
        /*
		On input the type of the value as returned by the underlying implementation. On output the type of the value to return to the caller.
                  0        REG_NONE               no value type
                  1        REG_SZ                 null-terminated string (UTF-16)
                  4        REG_DWORD              32-bit number
                  11       REG_QWORD              64-bit number
                  other    <other>                arbitrary binary data
		*/
        public int ValueType
        {
            get {return _ValueType;}
            set {_ValueType = value;}
        }

        /// <summary>
        /// A long covering both widths. Keep REG_DWORD data within 32 bits.
        /// </summary>
        internal long _IntegerValue;
        /* On input the value of REG_DWORD and REG_QWORD values as returned by the underlying implementation. On output the value of REG_DWORD and REG_QWORD values to return to the caller.*/
        public long IntegerValue
        {
            get {return _IntegerValue;}
            set {_IntegerValue = value;}
        }

        /// <summary>
        /// Used only for REG_SZ.
        /// </summary>
        internal string _StringValue;
        /* On input the value of REG_SZ values as returned by the underlying implementation. On output the value of REG_SZ values to return to the caller.*/
        public string StringValue
        {
            get {return _StringValue;}
            set {_StringValue = value;}
        }

        /// <summary>
        /// A read-only pointer. Write within MaxBinaryValueSize bytes; zero means there is no
        /// buffer.
        /// </summary>
        internal IntPtr _BinaryValue = System.IntPtr.Zero;
        public IntPtr BinaryValue
        {
            get {return _BinaryValue;}
        }

        /// <summary>
        /// Read-only capacity.
        /// </summary>
        internal int _MaxBinaryValueSize;
        /* The maximum size of the data buffer.*/
        public int MaxBinaryValueSize
        {
            get {return _MaxBinaryValueSize;}
        }

        /// <summary>
        /// Keep this no larger than MaxBinaryValueSize after rewriting the data.
        /// </summary>
        internal int _BinaryValueSize;
        /* On input the size of the data returned in the Data buffer. On output the size of the data to return to the caller.*/
        public int BinaryValueSize
        {
            get {return _BinaryValueSize;}
            set {_BinaryValueSize = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false. Set it to receive AfterEnumerateValue.
        /// </summary>
        internal bool _FireAfterEvent;
        /* Instructs CBFS to fire AfterEnumerateValue event.*/
        public bool FireAfterEvent
        {
            get {return _FireAfterEvent;}
            set {_FireAfterEvent = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeEnumerateValueEventArgs()
        {}

    }

    /* CbregistryBeforeOpenKeyEventArgs carries the information of the BeforeOpenKey event of a CBFSFilter object.*/
    public class CbregistryBeforeOpenKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// Read-only absolute path, never empty.
        /// </summary>
        internal string _FullName;
        /* The name of the key to open. 'Name' is an absolute key path starting with \Registry. This parameter is never empty.*/
        public string FullName
        {
            get {return _FullName;}
        }

        /// <summary>
        /// Read-only. Narrow the result through GrantedAccess instead.
        /// </summary>
        internal int _DesiredAccess;
        /* The requested operation rights.*/
        public int DesiredAccess
        {
            get {return _DesiredAccess;}
        }

        /// <summary>
        /// Both input and output. Leave it unchanged to keep the original handle.
        /// </summary>
        internal long _KeyHandle;
        /* On input handle to the opened key. On output, the changed opened key handle. Valid only if the Status parameter is successful (zero).*/
        public long KeyHandle
        {
            get {return _KeyHandle;}
            set {_KeyHandle = value;}
        }

        /// <summary>
        /// Zero is allowed.
        /// </summary>
        internal IntPtr _KeyHandleContext = System.IntPtr.Zero;
        /* On input the per-key-handle context. On output, the changed per-key-handle context, that will be accepted in each following operation on the opened key. It can be arbitrary or zero if not needed.*/
        public IntPtr KeyHandleContext
        {
            get {return _KeyHandleContext;}
            set {_KeyHandleContext = value;}
        }

        /// <summary>
        /// An int here, unlike the long in BeforeCreateKey.
        /// </summary>
        internal int _GrantedAccess;
        /* On input the access rights granted by the underlying implementation. On output the resulting access rights of the returned key: the intersection of filter drivers' permissions and underlying implementation permissions.*/
        public int GrantedAccess
        {
            get {return _GrantedAccess;}
            set {_GrantedAccess = value;}
        }

        /// <summary>
        /// Settable here, and read-only in all later events for this key.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context assigned to the opened key. It will be accepted in following operations on the key until closure of the key. It can be arbitrary or zero if not needed.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
            set {_KeyContext = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeOpenKeyEventArgs()
        {}

    }

    /* CbregistryBeforeQueryKeyEventArgs carries the information of the BeforeQueryKey event of a CBFSFilter object.*/
    public class CbregistryBeforeQueryKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// Read-only. It lists which fields the caller asked for.
        /// </summary>
        internal int _RequestedFields;
        public int RequestedFields
        {
            get {return _RequestedFields;}
        }

        /// <summary>
        /// The default is the FILETIME epoch in UTC.
        /// </summary>
        internal System.DateTime _LastWriteTime = System.DateTime.FromFileTimeUtc(0);
        /* On input the last write time of the key as returned by the underlying implementation. On output the last write time of the key to return to the caller.*/
        public System.DateTime LastWriteTime
        {
            get {return _LastWriteTime;}
            set {_LastWriteTime = value;}
        }

        internal string _Name;
        /* On input the name of the key as returned by the underlying implementation. On output the name of the key to return to the caller.*/
        public string Name
        {
            get {return _Name;}
            set {_Name = value;}
        }

        internal string _ClassName;
        /* On input the class of the key as returned by the underlying implementation. On output the class of the key.*/
        public string ClassName
        {
            get {return _ClassName;}
            set {_ClassName = value;}
        }

        /// <summary>
        /// The counts are unchecked ints.
        /// </summary>
        internal int _SubKeys;
        /* On input the number of subkeys of the key as returned by the underlying implementation. On output the number of subkeys of the key to return to the caller.*/
        public int SubKeys
        {
            get {return _SubKeys;}
            set {_SubKeys = value;}
        }

        internal int _MaxNameLength;
        /* On input the length of the longest subkey name as returned by the underlying implementation. On output the length of the longest subkey name to return to the caller.*/
        public int MaxNameLength
        {
            get {return _MaxNameLength;}
            set {_MaxNameLength = value;}
        }

        internal int _MaxClassNameLength;
        /* On input the length of the longest class name as returned by the underlying implementation. On output the length of the longest class name to return to the caller.*/
        public int MaxClassNameLength
        {
            get {return _MaxClassNameLength;}
            set {_MaxClassNameLength = value;}
        }

        internal int _Values;
        /* On input the number of values contained in the key as returned by the underlying implementation. On output the number of values contained in the key to return to the caller.*/
        public int Values
        {
            get {return _Values;}
            set {_Values = value;}
        }

        internal int _MaxValueNameLength;
        /* On input the length of the longest value name as returned by the underlying implementation. On output the length of the longest value name to return to the caller.*/
        public int MaxValueNameLength
        {
            get {return _MaxValueNameLength;}
            set {_MaxValueNameLength = value;}
        }

        internal int _MaxValueDataSize;
        /* On input the length of the longest data buffer of values as returned by the underlying implementation. On output the length of the longest data buffer of values to return to the caller.*/
        public int MaxValueDataSize
        {
            get {return _MaxValueDataSize;}
            set {_MaxValueDataSize = value;}
        }

        /// <summary>
        /// These flags default to false and are independent.
        /// </summary>
        internal bool _VirtualizationCandidate;
        public bool VirtualizationCandidate
        {
            get {return _VirtualizationCandidate;}
            set {_VirtualizationCandidate = value;}
        }

        internal bool _VirtualizationEnabled;
        public bool VirtualizationEnabled
        {
            get {return _VirtualizationEnabled;}
            set {_VirtualizationEnabled = value;}
        }

        internal bool _VirtualTarget;
        public bool VirtualTarget
        {
            get {return _VirtualTarget;}
            set {_VirtualTarget = value;}
        }

        internal bool _VirtualStore;
        public bool VirtualStore
        {
            get {return _VirtualStore;}
            set {_VirtualStore = value;}
        }

        internal bool _VirtualSource;
        public bool VirtualSource
        {
            get {return _VirtualSource;}
            set {_VirtualSource = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false. Set it to receive AfterQueryKey.
        /// </summary>
        internal bool _FireAfterEvent;
        /* Instructs CBFS to fire AfterQueryKey event.*/
        public bool FireAfterEvent
        {
            get {return _FireAfterEvent;}
            set {_FireAfterEvent = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeQueryKeyEventArgs()
        {}

    }

    /* CbregistryBeforeQueryValueEventArgs carries the information of the BeforeQueryValue event of a CBFSFilter object.*/
    public class CbregistryBeforeQueryValueEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// Read-only name of the value being queried.
        /// </summary>
        internal string _ValueName;
        public string ValueName
        {
            get {return _ValueName;}
        }

        /// <summary>
        /// Read-only.
        /// </summary>
        internal int _RequestedFields;
        public int RequestedFields
        {
            get {return _RequestedFields;}
        }

        /// <summary>
        /// The type chosen here decides which value property the caller reads.
        /// </summary>
        internal int _ValueType;
        /*
		On input the type of the value as returned by the underlying implementation. On output the type of the value to return to the caller.
                  0        REG_NONE               no value type
                  1        REG_SZ                 null-terminated string (UTF-16)
                  4        REG_DWORD              32-bit number
                  11       REG_QWORD              64-bit number
                  other    <other>                arbitrary binary data
		*/
        public int ValueType
        {
            get {return _ValueType;}
            set {_ValueType = value;}
        }

        /// <summary>
        /// A long for both widths. Keep REG_DWORD data within 32 bits.
        /// </summary>
        internal long _IntegerValue;
        /* On input the value for REG_DWORD and REG_QWORD values as returned by the underlying implementation. On output the value for REG_DWORD and REG_QWORD values to return to the caller.*/
        public long IntegerValue
        {
            get {return _IntegerValue;}
            set {_IntegerValue = value;}
        }

        /// <summary>
        /// Used only for REG_SZ.
        /// </summary>
        internal string _StringValue;
        /* On input the value of REG_SZ values as returned by the underlying implementation. On output the value of REG_SZ values to return to the caller.*/
        public string StringValue
        {
            get {return _StringValue;}
            set {_StringValue = value;}
        }

        /// <summary>
        /// A read-only pointer to the caller's buffer. Zero means there is no buffer.
        /// </summary>
        internal IntPtr _BinaryValue = System.IntPtr.Zero;
        public IntPtr BinaryValue
        {
            get {return _BinaryValue;}
        }

        /// <summary>
        /// Read-only capacity in bytes.
        /// </summary>
        internal int _MaxBinaryValueSize;
        public int MaxBinaryValueSize
        {
            get {return _MaxBinaryValueSize;}
        }

        /// <summary>
        /// Keep this no larger than MaxBinaryValueSize.
        /// </summary>
        internal int _BinaryValueSize;
        /* On input the size of the data returned in the Data buffer. On output the size of the data to return to the caller.*/
        public int BinaryValueSize
        {
            get {return _BinaryValueSize;}
            set {_BinaryValueSize = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should do nothing.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false. Set it to receive AfterQueryValue.
        /// </summary>
        internal bool _FireAfterEvent;
        /* Instructs CBFS to fire AfterQueryValue event.*/
        public bool FireAfterEvent
        {
            get {return _FireAfterEvent;}
            set {_FireAfterEvent = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeQueryValueEventArgs()
        {}

    }

    /* CbregistryBeforeRenameKeyEventArgs carries the information of the BeforeRenameKey event of a CBFSFilter object.*/
    public class CbregistryBeforeRenameKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only.
        /// </summary>
        internal IntPtr _KeyContext = System.IntPtr.Zero;
        /* The per-key context created in BeforeCreateKey/BeforeOpenKey and currently associated with a given key.*/
        public IntPtr KeyContext
        {
            get {return _KeyContext;}
        }

        /// <summary>
        /// Internal only.
        /// </summary>
        internal string Charset;
        /// <summary>
        /// Read-only, so a handler cannot change the target name, only stop or handle the rename.
        /// </summary>
        internal string _NewName;
        /* The new name of the key. This parameter is never empty.*/
        public string NewName
        {
            get {return _NewName;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _Processed;
        /* Tells CBFS that the callback has already processed the data and CBFS should not do further actions.*/
        public bool Processed
        {
            get {return _Processed;}
            set {_Processed = value;}
        }

        /// <summary>
        /// Defaults to false. Set it to receive AfterRenameKey.
        /// </summary>
        internal bool _FireAfterEvent;
        /* Instructs CBFS to fire AfterRenameKey event.*/
        public bool FireAfterEvent
        {
            get {return _FireAfterEvent;}
            set {_FireAfterEvent = value;}
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        internal bool _StopFiltering;
        /* Instructs CBFS to stop further event processing and return the result specified by ResultCode.*/
        public bool StopFiltering
        {
            get {return _StopFiltering;}
            set {_StopFiltering = value;}
        }

        /// <summary>
        /// Defaults to 0, which is success.
        /// </summary>
        internal int _ResultCode;
        /*
		If StopFiltering is set, the operation will finish with the specified status code.
                  0        success
                  -1       error
                  STATUS_ACCESS_DENIED
                           block the malicious call
                  <other>  standard system registry operation error code
                Note that this parameter will be ignored if no StopFiltering parameter is set.*/
        public int ResultCode
        {
            get {return _ResultCode;}
            set {_ResultCode = value;}
        }

        /// <summary>
        /// The producer fills the fields.
        /// </summary>
        public CbregistryBeforeRenameKeyEventArgs()
        {}

    }

}
