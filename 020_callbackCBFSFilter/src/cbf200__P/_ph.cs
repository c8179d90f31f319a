/*
 * Bridges managed code to one native filter object. The constructor creates that object through
 * P/Invoke and passes it a static callback plus a GCHandle to this instance. Property accessors
 * and method wrappers then forward the native handle with a numeric property or method id. Native
 * code calls back into _xL, which recovers this instance from the GCHandle, decodes the
 * pointer-sized argument slots for the event id, calls the matching Fire method on the owning
 * component, and copies changed values back into the same slots. Native failures come back as
 * thrown _ci values built from the last-error code and text, while handler exceptions are stored
 * as the event error whose code _xL returns. Most strings cross as UTF-16 on Windows and ANSI
 * elsewhere, as chosen by IsNonWindows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;

namespace cbf200__P
{
	/// <summary>
	/// Owns the native object handle and a GCHandle to itself. _Ti releases both together, and the
	/// disposed flag guards the release so it happens at most once.
	/// </summary>
	internal unsafe class _ph: IDisposable
	{
		/// <summary>
		/// Every DllImport below uses this one native library, except the three dependency imports
		/// near the end.
		/// </summary>
		private const string LibraryName = "cbfsfilter20";
		
		/// <summary>
		/// Allocated in the constructor and handed to native code as the instance pointer. _xL
		/// turns it back into this object, and _Ti frees it.
		/// </summary>
		private GCHandle selfHandle;
		/// <summary>
		/// Receives every Fire call made by _xL. When it is null, _xL returns 0 without dispatching
		/// anything.
		/// </summary>
		private _5E component;
		/// <summary>
		/// Set by _Ti so that a later call neither destroys the native object again nor frees
		/// selfHandle a second time.
		/// </summary>
		private bool disposed = false;
		/// <summary>
		/// The four collection fields are built in the constructor from this instance and are
		/// returned unchanged by _1B, _Vj, _GN and _Mf.
		/// </summary>
		private _VB firstCollection;
		private _Ym secondCollection;
		private _dO thirdCollection;
		private _bB fourthCollection;

		/// <summary>
		/// Returns the native handle, or zero on failure. p0 is the callback and p1 the GCHandle
		/// pointer. p3 is 0 off Windows and 1 on Windows in the constructor's call.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Create")]
		private static extern IntPtr CreateObject(_5k p0, IntPtr p1, string p2, int p3);

		/// <summary>
		/// Called from _Ti only while the handle is non-zero; its result is ignored.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Destroy")]
		private static extern int DestroyObject(IntPtr p0);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_CheckIndex")]
		private static extern int CheckIndex(IntPtr p0, int p1, int p2);

		/// <summary>
		/// Several declarations bind the same Get export with different return types. Int, bool and
		/// string-pointer values come back as the return value, while 64-bit values are written
		/// through p4. p1 is the property id and p2 the index for indexed properties.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Get")]
		private unsafe static extern int GetInt(IntPtr p0, int p1, int p2, int p3, long * p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Get")]
		private unsafe static extern int GetIntAlt(IntPtr p0, int p1, int p2, int p3, long * p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Get")]
		private unsafe static extern int GetIntAlt2(IntPtr p0, int p1, int p2, int p3, long * p4);

		/// <summary>
		/// The pointer-sized return value is ignored by every caller, because the 64-bit property
		/// value arrives through p4 instead.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Get")]
		private unsafe static extern IntPtr GetLong(IntPtr p0, int p1, int p2, int p3, long * p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Get")]
		private unsafe static extern bool GetBool(IntPtr p0, int p1, int p2, int p3, long * p4);

		/// <summary>
		/// Returns a pointer to a native ANSI string. Callers convert it at once with
		/// Marshal.PtrToStringAnsi.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Get")]
		private unsafe static extern IntPtr GetStringAnsi(IntPtr p0, int p1, int p2, int p3, long * p4);

		/// <summary>
		/// Same export bound with CharSet.Unicode. Windows callers pair it with the property id
		/// plus 10000 and read the result with Marshal.PtrToStringUni.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CBFSFilter_CBFilter_Get")]
		private unsafe static extern IntPtr GetStringUnicode(IntPtr p0, int p1, int p2, int p3, long * p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Get")]
		private unsafe static extern IntPtr GetBuffer(IntPtr p0, int p1, int p2, int * p3, long * p4);

		/// <summary>
		/// The Set bindings share one export and return a status: 0 on success, otherwise an error
		/// code that callers turn into _ci together with LastErrorText.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Set")]
		private static extern int SetInt(IntPtr p0, int p1, int p2, int p3, int p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Set")]
		private static extern int SetIntAlt(IntPtr p0, int p1, int p2, int p3, int p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Set")]
		private static extern int SetIntAlt2(IntPtr p0, int p1, int p2, int p3, int p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Set")]
		private static extern int SetObject(IntPtr p0, int p1, int p2, Object p3, int p4);

		/// <summary>
		/// The 64-bit value is passed by reference, so it is marshalled as a pointer to the
		/// caller's copy.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Set")]
		private static extern int SetLong(IntPtr p0, int p1, int p2, ref long p3, int p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Set")]
		private static extern int SetBool(IntPtr p0, int p1, int p2, bool p3, int p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Set")]
		private static extern int SetStringAnsi(IntPtr p0, int p1, int p2, string p3, int p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CBFSFilter_CBFilter_Set")]
		private static extern int SetStringUnicode(IntPtr p0, int p1, int p2, string p3, int p4);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Set")]
		private static extern int SetPointer(IntPtr p0, int p1, int p2, IntPtr p3, int p4);

		/// <summary>
		/// Runs method p1 with p2 input arguments in the p3 slot array. Results come back in the
		/// slots after the inputs, p4 holds per-slot sizes (zeroed by every caller here), and p5
		/// receives a 64-bit result when it is not null.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_Do")]
		private unsafe static extern int DoMethod(IntPtr p0, int p1, int p2, IntPtr * p3, int * p4, long * p5);

		/// <summary>
		/// Used only by EventString, which picks this ANSI binding or the Unicode one below from
		/// its option argument.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_EvtStr")]
		private static extern IntPtr EvtStrAnsi(IntPtr p0, int p1, string p2, int p3);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "CBFSFilter_EvtStr")]
		private static extern IntPtr EvtStrUnicode(IntPtr p0, int p1, string p2, int p3);

		/// <summary>
		/// The last error belongs to the native object and reflects its most recent call. Getters
		/// read it after each Get because the Get return value carries data, not a status.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_GetLastErrorCode")]
		private static extern int GetLastErrorCode(IntPtr p0);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_GetLastError")]
		private static extern IntPtr GetLastError(IntPtr p0);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint="CBFSFilter_CBFilter_SetLastErrorAndCode")]
		private static extern int SetLastErrorAndCode(IntPtr p0, int p1, string p2);

		/// <summary>
		/// The event error is a separate slot from the last error: _tI writes it, _9H reads it, and
		/// _xL returns its code to native code at the end of every callback.
		/// </summary>
		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_GetEventErrorCode")]
		private static extern int GetEventErrorCode(IntPtr p0);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CBFSFilter_CBFilter_GetEventError")]
		private static extern IntPtr GetEventError(IntPtr p0);

		[DllImport(LibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint="CBFSFilter_CBFilter_SetEventErrorAndCode")]
		private static extern int SetEventErrorAndCode(IntPtr p0, int p1, string p2);


		/// <summary>
		/// These three imports come from the crypto, ssl and zlib libraries and are called only
		/// from LoadUnixDependencies. Calling any export makes the runtime load the library that
		/// holds it.
		/// </summary>
		[DllImport("crypto", EntryPoint = "X509_TRUST_cleanup")]
		protected static extern void _7b();
		[DllImport("ssl", EntryPoint = "SSL_load_error_strings")]
		protected static extern void _6K();
		[DllImport("libz", EntryPoint = "inflateEnd")]
		protected static extern int _oO(IntPtr u1);

		/// <summary>
		/// Runs once before the type is first used. Any failure, including one of the three
		/// libraries not being found, is swallowed so the type still initializes.
		/// </summary>
		static _ph()
		{
			try
			{
				LoadUnixDependencies();
			}
			catch
			{
			}
		}

		private static void LoadUnixDependencies()
		{
			// Acts only on Mono, detected by the presence of the Mono.Runtime type, when it runs
			// on Unix or macOS. Elsewhere nothing is loaded here.
			if ((Type.GetType("Mono.Runtime") != null) && (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX))
			{
				// inflateEnd is called with a null stream only to get zlib loaded. It returns an
				// error status for a null stream, and that status is discarded.
				_oO(System.IntPtr.Zero);
				_7b();
				_6K();
			}
		}

		/// <summary>
		/// Option 1 marshals text as ANSI and option 2 as UTF-16. Any other value throws _ci with
		/// code -1 before any native call is made.
		/// </summary>
		private static IntPtr EventString(IntPtr target, int id, string text, int option)
		{
			switch (option)
			{
			case 1:
				return EvtStrAnsi(target, id, text, option);
			case 2:
				return EvtStrUnicode(target, id, text, option);
			default:
				throw new _ci(-1, "Fatal error: invalid EvtStr option.");
			}
		}

		/// <summary>
		/// Copies text into a native buffer without adding a terminator and returns the length in
		/// the unit native code counts: bytes off Windows, UTF-16 chars on Windows. Null or empty
		/// text, or a zero buffer, writes nothing and returns 0.
		/// </summary>
		private static unsafe int WriteStringToBuffer(string text, System.IntPtr buffer, int capacity) {
			if (string.IsNullOrEmpty(text) || buffer == IntPtr.Zero) {
				return 0;
			}
			// Off Windows, capacity is a byte count. For example, "héllo" encodes to 6 UTF-8 bytes
			// and returns 6. If the encoded bytes exceed capacity, Encoding.GetBytes throws
			// ArgumentException.
			if (IsNonWindows()) {
				fixed (char *chars = text) {
					return System.Text.Encoding.UTF8.GetBytes(chars, text.Length, (byte *) buffer.ToPointer(), capacity);
				}
			}
			// On Windows, capacity counts chars, so lengths are compared directly. "abc" with
			// capacity 3 writes 6 bytes into a 6-byte window and returns 3; with capacity 2 it
			// throws before anything is written.
			if (text.Length > capacity) {
				throw new ArgumentException("Cannot marshal string, too large for destination buffer.");
			}
			fixed (char *chars = text) {
				System.Text.Encoding.Unicode.GetBytes(chars, text.Length, (byte *) buffer.ToPointer(), capacity * 2);
				return text.Length;
			}
		}

		/// <summary>
		/// Null until IsNonWindows first runs; after that it holds the cached platform test.
		/// </summary>
		private static bool? nonWindows = null;
		/// <summary>
		/// Computes the platform check on the first call and caches it; every later call returns
		/// the cached value without asking RuntimeInformation again.
		/// </summary>
		private static bool IsNonWindows()
		{
			if (!nonWindows.HasValue)
				nonWindows = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
			return nonWindows.Value;
		}

		/// <summary>
		/// Converts a DateTime to a UTC file time for native memory. Instead of letting
		/// ToFileTimeUtc throw for moments before 1601 UTC, it returns 0 for them.
		/// </summary>
		private static long ToFileTime(DateTime value) {
			if (value.Kind == DateTimeKind.Local || value.Year < 1601) {
				// A Local value is judged after conversion to UTC. 1601-01-01 00:30 local at UTC+1
				// becomes 1600-12-31 23:30 UTC and yields 0. An Unspecified or Utc
				// DateTime.MinValue (year 1) also yields 0, and 1601-01-01 00:00 UTC yields 0 as
				// the actual file time.
				if (value.Kind != DateTimeKind.Local || value.ToUniversalTime().Year < 1601)
					return 0;
			}
			return value.ToFileTimeUtc();
		}

		/// <summary>
		/// Reads the object's last error text as ANSI on every platform, unlike most string
		/// properties here.
		/// </summary>
		private string LastErrorText(IntPtr target)
		{
			return (String.Copy(Marshal.PtrToStringAnsi(GetLastError(target))));
		}

		private int LastErrorCodeValue(IntPtr target)
		{
			return GetLastErrorCode(target);
		}

		/// <summary>
		/// Reads the event error text, also as ANSI on every platform.
		/// </summary>
		private string EventErrorText(IntPtr target)
		{
			return (String.Copy(Marshal.PtrToStringAnsi(GetEventError(target))));
		}

		private int EventErrorCodeValue(IntPtr target)
		{
			return (GetEventErrorCode(target));
		}


		/// <summary>
		/// Stores error as the native object's event error. Null clears it with code 0 and no text.
		/// _xL relies on this to report handler failures, and the code stored here is what _xL
		/// later returns.
		/// </summary>
		public void _tI(_ci error)
		{
			if (error == null)
				SetEventErrorAndCode(handle, 0, null);
			else
				SetEventErrorAndCode(handle, error._cg(), error._YB());
		}

		/// <summary>
		/// Clears the stored event error before throwing, so a later check does not raise the same
		/// error a second time.
		/// </summary>
		void ThrowEventError() {
			_ci error = _9H();
			if (error != null) {
				_tI(null);
				throw error;
			}
		}

		/// <summary>
		/// Returns null when the native object is gone or the stored code is 0; otherwise it builds
		/// a _ci from the stored code and text.
		/// </summary>
		protected _ci _9H() {
			if (handle == IntPtr.Zero)
				return null;
			int code = EventErrorCodeValue(handle);
			if (code != 0)
				return new _ci(code, EventErrorText(handle));
			return null;
		}

		/// <summary>
		/// Plain managed flag, true by default. Within this class only _Dh reads it.
		/// </summary>
		public void _vA(bool value) {
			optionFlag = value;
		}

		public bool _Dh() {
			return optionFlag;
		}

		/// <summary>
		/// Native object pointer. It is zero if creation has not happened and after _Ti. Property
		/// accessors and method wrappers check it before calling native code.
		/// </summary>
		IntPtr handle = System.IntPtr.Zero;
		/// <summary>
		/// Built once from _xL and kept in this field for the object's lifetime; it is the same
		/// instance handed to CreateObject.
		/// </summary>
		_5k eventCallback = new _5k(_xL);
		private bool optionFlag = true;

		/// <summary>
		/// Streams keyed by an int id for the stream requests 500 to 506 in _xL. _GF reads the id
		/// from native memory and _tL looks it up.
		/// </summary>
		Dictionary<int, Stream > streams = new Dictionary<int, Stream >();
		/// <summary>
		/// owner must be of type _5E, otherwise the cast throws before anything native is created.
		/// The GCHandle has to exist first because its pointer is passed to CreateObject, and a
		/// zero handle throws _ci with code -1.
		/// </summary>
		public _ph(object owner, object context, string setting)
		{
			component = (_5E)owner;
			selfHandle = GCHandle.Alloc((object) this);
			handle = CreateObject(eventCallback, GCHandle.ToIntPtr(selfHandle), null, (IsNonWindows() ? 0 : 1));
			if (handle == IntPtr.Zero)
				throw new _ci(-1, "Fatal error: cannot create internal object.");
			// Property 249 is set from setting as ANSI right after creation. This call's status is
			// not checked, unlike the accessors below.
			SetStringAnsi(handle, 249, 0, setting, 0);
			// The collections are built last, so each one receives an instance whose native handle
			// is already valid.
			firstCollection = new _VB(this);
			secondCollection = new _Ym(this);
			thirdCollection = new _dO(this);
			fourthCollection = new _bB(this);
		}

		/// <summary>
		/// The finalizer releases with disposing false; _Ti follows the same steps for both values.
		/// </summary>
		~_ph()
		{
			_Ti(false);
		}

		#pragma warning disable 1591
		/// <summary>
		/// Releases the native object and the GCHandle now and suppresses the finalizer, since
		/// nothing is left for it to release.
		/// </summary>
		public void Dispose() 
		{
			_Ti(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The lock serializes the release. The flag prevents a second DestroyObject and a second
		/// GCHandle.Free, which would throw InvalidOperationException on an already freed handle.
		/// </summary>
		public void _Ti(bool disposing)
		{
			if (disposed == false)
			{
				lock (this)
				{
					if (handle != System.IntPtr.Zero)
						DestroyObject(handle);
					// Zeroing the handle makes later property getters return defaults, setters do
					// nothing, and method wrappers skip the native call.
					handle = System.IntPtr.Zero;
					selfHandle.Free();
				}
			}
			disposed = true;
		}

		/// <summary>
		/// Native code passes the stream id as a 32-bit int stored at pointer, not as the slot
		/// value itself.
		/// </summary>
		internal Stream _GF(IntPtr pointer) {
			return _tL(Marshal.ReadInt32(pointer));
		}

		/// <summary>
		/// An unknown id returns null instead of throwing, because TryGetValue leaves stream null
		/// when the key is absent.
		/// </summary>
		internal Stream _tL(int id) {
			Stream stream = null;
			streams.TryGetValue(id, out stream);
			return stream;
		}

		/// <summary>
		/// Called by native code for every event and stream request. instance is the GCHandle
		/// pointer from the constructor, args holds one pointer-sized slot per argument, and sizes
		/// holds lengths for slots that point at buffers. Values a handler may change are wrapped
		/// in one-element arrays and copied back to their slots after the Fire call, where native
		/// code reads them.
		/// </summary>
		static internal unsafe int _xL(IntPtr instance, int eventId, int count, IntPtr *args, int *sizes) {
			_ph filter = (_ph) ((GCHandle) instance).Target;
			// Returns 0 without dispatching when the handle's target or its component is null.
			if ((filter == null) || (filter.component == null))
				return 0;
			// Keeps the managed thread tied to the OS thread while handlers run. EndThreadAffinity
			// runs in the finally below on every path; an exception is stored as the event error.
			Thread.BeginThreadAffinity();
			try {
			// Ids 500 to 506 are stream requests and 1 to 88 are filter events. Any other id
			// matches no case and goes straight to the return below.
			switch (eventId) {
				// Read request. args[0] points at the stream id, args[1] at the native buffer, and
				// sizes[1] holds its capacity. sizes[1] is overwritten with the bytes actually
				// read, while the copy always moves the whole managed buffer, so only the first
				// sizes[1] bytes carry data. Example: capacity 4096 with 100 bytes left in the
				// stream sets sizes[1] to 100.
				case 500:
					Stream readStream = filter._GF(args[0]);
					byte[] readBuffer = new byte[sizes[1]];
					sizes[1] = readStream.Read(readBuffer, 0, readBuffer.Length);
					Marshal.Copy(readBuffer, 0, args[1], readBuffer.Length);
					break;
				// Write request. sizes[1] bytes are copied out of args[1] and written to the
				// stream, then sizes[1] is set to that same count, since Stream.Write either
				// writes everything or throws.
				case 501:
					Stream writeStream = filter._GF(args[0]);
					byte[] writeBuffer = new byte[sizes[1]];
					Marshal.Copy(args[1], writeBuffer, 0, sizes[1]);
					writeStream.Write(writeBuffer, 0, writeBuffer.Length);
					sizes[1] = writeBuffer.Length;
					break;
				// Seek request. args[1] points at a 64-bit offset and args[2] at a 32-bit origin
				// cast to SeekOrigin (0 Begin, 1 Current, 2 End). The new position is written back
				// at args[1] as a pointer-sized value.
				case 502:
					Stream seekStream = filter._GF(args[0]);
					long seekOffset = Marshal.ReadInt64(args[1]);
					SeekOrigin seekOrigin = (SeekOrigin) Marshal.ReadInt32(args[2]);
					Marshal.WriteIntPtr(args[1], (IntPtr) seekStream.Seek(seekOffset, seekOrigin));
					break;
				// Flush request for the stream whose id is stored at args[0].
				case 503:
					Stream flushStream = filter._GF(args[0]);
					flushStream.Flush();
					break;
				// Close request. An id with no registered stream is ignored here.
				case 504:
					Stream closeStream = filter._GF(args[0]);
					if (closeStream != null)
						closeStream.Close();
					break;
				// Length request. The stream length is written at args[1] as a pointer-sized
				// value.
				case 506:
					Stream lengthStream = filter._GF(args[0]);
					Marshal.WriteIntPtr(args[1], (IntPtr) lengthStream.Length);
					break;
				// File names are decoded as ANSI off Windows and UTF-16 on Windows, a rule every
				// event below follows. Booleans arrive as zero or non-zero slots. After
				// FireAfterCanFileBeDeleted, the result code, context, descriptor and descriptor
				// type in args[2] to args[5] are copied back, while the name and IsCanceled stay
				// inputs.
				case 1:
					string afterCanFileBeDeletedFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					bool afterCanFileBeDeletedIsCanceled = (args[1] != IntPtr.Zero);
					int[] afterCanFileBeDeletedResultCode = new int[]{(int) args[2]};
					IntPtr[] afterCanFileBeDeletedFileContext = new IntPtr[]{args[3]};
					IntPtr[] afterCanFileBeDeletedFileDescriptor = new IntPtr[]{args[4]};
					int[] afterCanFileBeDeletedFileDescriptorType = new int[]{(int) args[5]};
					filter.component.FireAfterCanFileBeDeleted(afterCanFileBeDeletedFileName, afterCanFileBeDeletedIsCanceled, afterCanFileBeDeletedResultCode, afterCanFileBeDeletedFileContext, afterCanFileBeDeletedFileDescriptor, afterCanFileBeDeletedFileDescriptorType);
					args[2] = (IntPtr) afterCanFileBeDeletedResultCode[0];
					args[3] = afterCanFileBeDeletedFileContext[0];
					args[4] = afterCanFileBeDeletedFileDescriptor[0];
					args[5] = (IntPtr) afterCanFileBeDeletedFileDescriptorType[0];
					break;
				// Context and descriptor in args[1] and args[2] and the result code in args[3] go
				// to FireAfterCleanupFile in one-element arrays and are written back to the same
				// slots.
				case 2:
					string afterCleanupFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					IntPtr[] afterCleanupFileFileContext = new IntPtr[]{args[1]};
					IntPtr[] afterCleanupFileFileDescriptor = new IntPtr[]{args[2]};
					int[] afterCleanupFileResultCode = new int[]{(int) args[3]};
					filter.component.FireAfterCleanupFile(afterCleanupFileFileName, afterCleanupFileFileContext, afterCleanupFileFileDescriptor, afterCleanupFileResultCode);
					args[1] = afterCleanupFileFileContext[0];
					args[2] = afterCleanupFileFileDescriptor[0];
					args[3] = (IntPtr) afterCleanupFileResultCode[0];
					break;
				// FileContext is passed by value here, so only the result code in args[2] is
				// written back.
				case 3:
					string afterCloseEnumerationFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					IntPtr afterCloseEnumerationFileContext = args[1];
					int[] afterCloseEnumerationResultCode = new int[]{(int) args[2]};
					filter.component.FireAfterCloseEnumeration(afterCloseEnumerationFileName, afterCloseEnumerationFileContext, afterCloseEnumerationResultCode);
					args[2] = (IntPtr) afterCloseEnumerationResultCode[0];
					break;
				// Same layout as cleanup: context, descriptor and result code in args[1] to
				// args[3] all round-trip through FireAfterCloseFile.
				case 4:
					string afterCloseFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					IntPtr[] afterCloseFileFileContext = new IntPtr[]{args[1]};
					IntPtr[] afterCloseFileFileDescriptor = new IntPtr[]{args[2]};
					int[] afterCloseFileResultCode = new int[]{(int) args[3]};
					filter.component.FireAfterCloseFile(afterCloseFileFileName, afterCloseFileFileContext, afterCloseFileFileDescriptor, afterCloseFileResultCode);
					args[1] = afterCloseFileFileContext[0];
					args[2] = afterCloseFileFileDescriptor[0];
					args[3] = (IntPtr) afterCloseFileResultCode[0];
					break;
				// Slots 1 to 5 hold access, disposition, options, share mode and attributes; they
				// are narrowed to int and are inputs only. Result code, context, handle and
				// descriptor type in args[6] to args[9] are written back after
				// FireAfterCreateFile.
				case 5:
					string afterCreateFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int afterCreateFileDesiredAccess = (int) args[1];
					int afterCreateFileCreateDisposition = (int) args[2];
					int afterCreateFileCreateOptions = (int) args[3];
					int afterCreateFileShareAccess = (int) args[4];
					int afterCreateFileFileAttributes = (int) args[5];
					int[] afterCreateFileResultCode = new int[]{(int) args[6]};
					IntPtr[] afterCreateFileFileContext = new IntPtr[]{args[7]};
					IntPtr[] afterCreateFileFileHandle = new IntPtr[]{args[8]};
					int[] afterCreateFileFileDescriptorType = new int[]{(int) args[9]};
					filter.component.FireAfterCreateFile(afterCreateFileFileName, afterCreateFileDesiredAccess, afterCreateFileCreateDisposition, afterCreateFileCreateOptions, afterCreateFileShareAccess, afterCreateFileFileAttributes, afterCreateFileResultCode, afterCreateFileFileContext, afterCreateFileFileHandle, afterCreateFileFileDescriptorType);
					args[6] = (IntPtr) afterCreateFileResultCode[0];
					args[7] = afterCreateFileFileContext[0];
					args[8] = afterCreateFileFileHandle[0];
					args[9] = (IntPtr) afterCreateFileFileDescriptorType[0];
					break;
				// Two names are decoded: the existing name from args[0] and the new link name from
				// args[1]. Only args[2] to args[5] are written back.
				case 6:
					string afterCreateHardLinkFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					string afterCreateHardLinkNewFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]));
					int[] afterCreateHardLinkResultCode = new int[]{(int) args[2]};
					IntPtr[] afterCreateHardLinkFileContext = new IntPtr[]{args[3]};
					IntPtr[] afterCreateHardLinkFileDescriptor = new IntPtr[]{args[4]};
					int[] afterCreateHardLinkFileDescriptorType = new int[]{(int) args[5]};
					filter.component.FireAfterCreateHardLink(afterCreateHardLinkFileName, afterCreateHardLinkNewFileName, afterCreateHardLinkResultCode, afterCreateHardLinkFileContext, afterCreateHardLinkFileDescriptor, afterCreateHardLinkFileDescriptorType);
					args[2] = (IntPtr) afterCreateHardLinkResultCode[0];
					args[3] = afterCreateHardLinkFileContext[0];
					args[4] = afterCreateHardLinkFileDescriptor[0];
					args[5] = (IntPtr) afterCreateHardLinkFileDescriptorType[0];
					break;
				// Context, descriptor and result code in args[1] to args[3] round-trip through
				// FireAfterDeleteFile.
				case 7:
					string afterDeleteFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					IntPtr[] afterDeleteFileFileContext = new IntPtr[]{args[1]};
					IntPtr[] afterDeleteFileFileDescriptor = new IntPtr[]{args[2]};
					int[] afterDeleteFileResultCode = new int[]{(int) args[3]};
					filter.component.FireAfterDeleteFile(afterDeleteFileFileName, afterDeleteFileFileContext, afterDeleteFileFileDescriptor, afterDeleteFileResultCode);
					args[1] = afterDeleteFileFileContext[0];
					args[2] = afterDeleteFileFileDescriptor[0];
					args[3] = (IntPtr) afterDeleteFileResultCode[0];
					break;
				// The four times and three 64-bit sizes in slots 2 to 8 sit behind pointers. Each
				// is read with ReadInt64, offered to the handler, and written back to the same
				// memory. Times go through FromFileTimeUtc and back through ToFileTime, so a time
				// moved before 1601 is stored as 0. Slots 9 to 15 are replaced directly, with
				// HasDfs stored as 1 or 0.
				case 8:
					string afterEnumerateDirectoryFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					string afterEnumerateDirectoryFileNameFromBuffer = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]));
					DateTime[] afterEnumerateDirectoryCreationTime = new DateTime[]{DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[2]))};
					DateTime[] afterEnumerateDirectoryLastAccessTime = new DateTime[]{DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[3]))};
					DateTime[] afterEnumerateDirectoryLastWriteTime = new DateTime[]{DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[4]))};
					DateTime[] afterEnumerateDirectoryChangeTime = new DateTime[]{DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[5]))};
					long[] afterEnumerateDirectoryEndOfFile = new long[]{Marshal.ReadInt64(args[6])};
					long[] afterEnumerateDirectoryAllocationSize = new long[]{Marshal.ReadInt64(args[7])};
					long[] afterEnumerateDirectoryFileIndex = new long[]{Marshal.ReadInt64(args[8])};
					int[] afterEnumerateDirectoryFileAttributes = new int[]{(int) args[9]};
					int[] afterEnumerateDirectoryReparseTag = new int[]{(int) args[10]};
					IntPtr[] afterEnumerateDirectoryFileContext = new IntPtr[]{args[11]};
					IntPtr[] afterEnumerateDirectoryFileNameOffset = new IntPtr[]{args[12]};
					IntPtr[] afterEnumerateDirectoryFileNameLength = new IntPtr[]{args[13]};
					bool[] afterEnumerateDirectoryHasDfs = new bool[]{args[14] != IntPtr.Zero};
					int[] afterEnumerateDirectoryResultCode = new int[]{(int) args[15]};
					filter.component.FireAfterEnumerateDirectory(afterEnumerateDirectoryFileName, afterEnumerateDirectoryFileNameFromBuffer, afterEnumerateDirectoryCreationTime, afterEnumerateDirectoryLastAccessTime, afterEnumerateDirectoryLastWriteTime, afterEnumerateDirectoryChangeTime, afterEnumerateDirectoryEndOfFile, afterEnumerateDirectoryAllocationSize, afterEnumerateDirectoryFileIndex, afterEnumerateDirectoryFileAttributes, afterEnumerateDirectoryReparseTag, afterEnumerateDirectoryFileContext, afterEnumerateDirectoryFileNameOffset, afterEnumerateDirectoryFileNameLength, afterEnumerateDirectoryHasDfs, afterEnumerateDirectoryResultCode);
					// Times are converted back before writing. A handler that leaves a value
					// untouched writes back the same file time, because FromFileTimeUtc and
					// ToFileTimeUtc are inverses from 1601 onward.
					Marshal.WriteInt64(args[2], ToFileTime(afterEnumerateDirectoryCreationTime[0]));
					Marshal.WriteInt64(args[3], ToFileTime(afterEnumerateDirectoryLastAccessTime[0]));
					Marshal.WriteInt64(args[4], ToFileTime(afterEnumerateDirectoryLastWriteTime[0]));
					Marshal.WriteInt64(args[5], ToFileTime(afterEnumerateDirectoryChangeTime[0]));
					Marshal.WriteInt64(args[6], afterEnumerateDirectoryEndOfFile[0]);
					Marshal.WriteInt64(args[7], afterEnumerateDirectoryAllocationSize[0]);
					Marshal.WriteInt64(args[8], afterEnumerateDirectoryFileIndex[0]);
					args[9] = (IntPtr) afterEnumerateDirectoryFileAttributes[0];
					args[10] = (IntPtr) afterEnumerateDirectoryReparseTag[0];
					args[11] = afterEnumerateDirectoryFileContext[0];
					args[12] = afterEnumerateDirectoryFileNameOffset[0];
					args[13] = afterEnumerateDirectoryFileNameLength[0];
					args[14] = (afterEnumerateDirectoryHasDfs[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[15] = (IntPtr) afterEnumerateDirectoryResultCode[0];
					break;
				// Only the device name in args[0] and the result code in args[1] are passed; the
				// result code round-trips.
				case 9:
					string afterFilterAttachToVolumeDeviceName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] afterFilterAttachToVolumeResultCode = new int[]{(int) args[1]};
					filter.component.FireAfterFilterAttachToVolume(afterFilterAttachToVolumeDeviceName, afterFilterAttachToVolumeResultCode);
					args[1] = (IntPtr) afterFilterAttachToVolumeResultCode[0];
					break;
				// Same shape as attach: only the result code in args[1] is written back after
				// FireAfterFilterDetachFromVolume.
				case 10:
					string afterFilterDetachFromVolumeDeviceName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] afterFilterDetachFromVolumeResultCode = new int[]{(int) args[1]};
					filter.component.FireAfterFilterDetachFromVolume(afterFilterDetachFromVolumeDeviceName, afterFilterDetachFromVolumeResultCode);
					args[1] = (IntPtr) afterFilterDetachFromVolumeResultCode[0];
					break;
				// Input and output buffers are passed as raw pointers with their sizes for the
				// handler to read or fill. Context, descriptor and result code in args[7] to
				// args[9] are narrowed to int and written back as int values.
				case 11:
					string afterFsctlFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int afterFsctlControlCode = (int) args[1];
					IntPtr afterFsctlInputBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int afterFsctlInputBufferSize = (int) args[3];
					int afterFsctlOutputBufferSize = (int) args[4];
					IntPtr afterFsctlOutputBuffer = (args[5] == IntPtr.Zero ? IntPtr.Zero : args[5]);
					int afterFsctlOutputBufferSizeReturned = (int) args[6];
					int[] afterFsctlFileContext = new int[]{(int) args[7]};
					int[] afterFsctlFileDescriptor = new int[]{(int) args[8]};
					int[] afterFsctlResultCode = new int[]{(int) args[9]};
					filter.component.FireAfterFsctl(afterFsctlFileName, afterFsctlControlCode, afterFsctlInputBuffer, afterFsctlInputBufferSize, afterFsctlOutputBufferSize, afterFsctlOutputBuffer, afterFsctlOutputBufferSizeReturned, afterFsctlFileContext, afterFsctlFileDescriptor, afterFsctlResultCode);
					args[7] = (IntPtr) afterFsctlFileContext[0];
					args[8] = (IntPtr) afterFsctlFileDescriptor[0];
					args[9] = (IntPtr) afterFsctlResultCode[0];
					break;
				// The descriptor buffer pointer and its length are inputs. LengthReturned in
				// args[4] is written back together with the result code, context, descriptor and
				// type in args[5] to args[8].
				case 12:
					string afterGetFileSecurityFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int afterGetFileSecuritySecurityInformation = (int) args[1];
					IntPtr afterGetFileSecuritySecurityDescriptorBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int afterGetFileSecuritySecurityDescriptorBufferLength = (int) args[3];
					int[] afterGetFileSecuritySecurityDescriptorBufferLengthReturned = new int[]{(int) args[4]};
					int[] afterGetFileSecurityResultCode = new int[]{(int) args[5]};
					IntPtr[] afterGetFileSecurityFileContext = new IntPtr[]{args[6]};
					IntPtr[] afterGetFileSecurityFileDescriptor = new IntPtr[]{args[7]};
					int[] afterGetFileSecurityFileDescriptorType = new int[]{(int) args[8]};
					filter.component.FireAfterGetFileSecurity(afterGetFileSecurityFileName, afterGetFileSecuritySecurityInformation, afterGetFileSecuritySecurityDescriptorBuffer, afterGetFileSecuritySecurityDescriptorBufferLength, afterGetFileSecuritySecurityDescriptorBufferLengthReturned, afterGetFileSecurityResultCode, afterGetFileSecurityFileContext, afterGetFileSecurityFileDescriptor, afterGetFileSecurityFileDescriptorType);
					args[4] = (IntPtr) afterGetFileSecuritySecurityDescriptorBufferLengthReturned[0];
					args[5] = (IntPtr) afterGetFileSecurityResultCode[0];
					args[6] = afterGetFileSecurityFileContext[0];
					args[7] = afterGetFileSecurityFileDescriptor[0];
					args[8] = (IntPtr) afterGetFileSecurityFileDescriptorType[0];
					break;
				// FileSize and AllocationSize live in native 64-bit memory at args[1] and args[2]
				// and are rewritten in place. The remaining values in args[3] to args[6] replace
				// their slot values.
				case 13:
					string afterGetFileSizesFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long[] afterGetFileSizesFileSize = new long[]{Marshal.ReadInt64(args[1])};
					long[] afterGetFileSizesAllocationSize = new long[]{Marshal.ReadInt64(args[2])};
					int[] afterGetFileSizesResultCode = new int[]{(int) args[3]};
					IntPtr[] afterGetFileSizesFileContext = new IntPtr[]{args[4]};
					IntPtr[] afterGetFileSizesFileDescriptor = new IntPtr[]{args[5]};
					int[] afterGetFileSizesFileDescriptorType = new int[]{(int) args[6]};
					filter.component.FireAfterGetFileSizes(afterGetFileSizesFileName, afterGetFileSizesFileSize, afterGetFileSizesAllocationSize, afterGetFileSizesResultCode, afterGetFileSizesFileContext, afterGetFileSizesFileDescriptor, afterGetFileSizesFileDescriptorType);
					Marshal.WriteInt64(args[1], afterGetFileSizesFileSize[0]);
					Marshal.WriteInt64(args[2], afterGetFileSizesAllocationSize[0]);
					args[3] = (IntPtr) afterGetFileSizesResultCode[0];
					args[4] = afterGetFileSizesFileContext[0];
					args[5] = afterGetFileSizesFileDescriptor[0];
					args[6] = (IntPtr) afterGetFileSizesFileDescriptorType[0];
					break;
				// Same layout as the fsctl event: buffers and sizes are inputs, and the int
				// context, descriptor and result code in args[7] to args[9] are written back.
				case 14:
					string afterIoctlFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int afterIoctlControlCode = (int) args[1];
					IntPtr afterIoctlInputBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int afterIoctlInputBufferSize = (int) args[3];
					int afterIoctlOutputBufferSize = (int) args[4];
					IntPtr afterIoctlOutputBuffer = (args[5] == IntPtr.Zero ? IntPtr.Zero : args[5]);
					int afterIoctlOutputBufferSizeReturned = (int) args[6];
					int[] afterIoctlFileContext = new int[]{(int) args[7]};
					int[] afterIoctlFileDescriptor = new int[]{(int) args[8]};
					int[] afterIoctlResultCode = new int[]{(int) args[9]};
					filter.component.FireAfterIoctl(afterIoctlFileName, afterIoctlControlCode, afterIoctlInputBuffer, afterIoctlInputBufferSize, afterIoctlOutputBufferSize, afterIoctlOutputBuffer, afterIoctlOutputBufferSizeReturned, afterIoctlFileContext, afterIoctlFileDescriptor, afterIoctlResultCode);
					args[7] = (IntPtr) afterIoctlFileContext[0];
					args[8] = (IntPtr) afterIoctlFileDescriptor[0];
					args[9] = (IntPtr) afterIoctlResultCode[0];
					break;
				// Offset, length and key are read through 64-bit pointers at args[1] to args[3]
				// and are inputs only, as are the exclusive and fail-immediately flags. args[6] to
				// args[9] round-trip.
				case 15:
					string afterLockFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long afterLockByteOffset = Marshal.ReadInt64(args[1]);
					long afterLockLength = Marshal.ReadInt64(args[2]);
					long afterLockKey = Marshal.ReadInt64(args[3]);
					bool afterLockExclusiveLock = (args[4] != IntPtr.Zero);
					bool afterLockFailImmediately = (args[5] != IntPtr.Zero);
					int[] afterLockResultCode = new int[]{(int) args[6]};
					IntPtr[] afterLockFileContext = new IntPtr[]{args[7]};
					IntPtr[] afterLockFileDescriptor = new IntPtr[]{args[8]};
					int[] afterLockFileDescriptorType = new int[]{(int) args[9]};
					filter.component.FireAfterLock(afterLockFileName, afterLockByteOffset, afterLockLength, afterLockKey, afterLockExclusiveLock, afterLockFailImmediately, afterLockResultCode, afterLockFileContext, afterLockFileDescriptor, afterLockFileDescriptorType);
					args[6] = (IntPtr) afterLockResultCode[0];
					args[7] = afterLockFileContext[0];
					args[8] = afterLockFileDescriptor[0];
					args[9] = (IntPtr) afterLockFileDescriptorType[0];
					break;
				// Same layout as the create event: the five creation parameters in args[1] to
				// args[5] are inputs, and args[6] to args[9] are written back.
				case 16:
					string afterOpenFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int afterOpenFileDesiredAccess = (int) args[1];
					int afterOpenFileCreateDisposition = (int) args[2];
					int afterOpenFileCreateOptions = (int) args[3];
					int afterOpenFileShareAccess = (int) args[4];
					int afterOpenFileFileAttributes = (int) args[5];
					int[] afterOpenFileResultCode = new int[]{(int) args[6]};
					IntPtr[] afterOpenFileFileContext = new IntPtr[]{args[7]};
					IntPtr[] afterOpenFileFileHandle = new IntPtr[]{args[8]};
					int[] afterOpenFileFileDescriptorType = new int[]{(int) args[9]};
					filter.component.FireAfterOpenFile(afterOpenFileFileName, afterOpenFileDesiredAccess, afterOpenFileCreateDisposition, afterOpenFileCreateOptions, afterOpenFileShareAccess, afterOpenFileFileAttributes, afterOpenFileResultCode, afterOpenFileFileContext, afterOpenFileFileHandle, afterOpenFileFileDescriptorType);
					args[6] = (IntPtr) afterOpenFileResultCode[0];
					args[7] = afterOpenFileFileContext[0];
					args[8] = afterOpenFileFileHandle[0];
					args[9] = (IntPtr) afterOpenFileFileDescriptorType[0];
					break;
				// FileInformationClass, buffer and size are inputs. BufferSizeReturned in args[4]
				// round-trips along with args[5] to args[8].
				case 17:
					string afterQueryFileInfoFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int afterQueryFileInfoFileInformationClass = (int) args[1];
					IntPtr afterQueryFileInfoBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int afterQueryFileInfoBufferSize = (int) args[3];
					int[] afterQueryFileInfoBufferSizeReturned = new int[]{(int) args[4]};
					int[] afterQueryFileInfoResultCode = new int[]{(int) args[5]};
					IntPtr[] afterQueryFileInfoFileContext = new IntPtr[]{args[6]};
					IntPtr[] afterQueryFileInfoFileDescriptor = new IntPtr[]{args[7]};
					int[] afterQueryFileInfoFileDescriptorType = new int[]{(int) args[8]};
					filter.component.FireAfterQueryFileInfo(afterQueryFileInfoFileName, afterQueryFileInfoFileInformationClass, afterQueryFileInfoBuffer, afterQueryFileInfoBufferSize, afterQueryFileInfoBufferSizeReturned, afterQueryFileInfoResultCode, afterQueryFileInfoFileContext, afterQueryFileInfoFileDescriptor, afterQueryFileInfoFileDescriptorType);
					args[4] = (IntPtr) afterQueryFileInfoBufferSizeReturned[0];
					args[5] = (IntPtr) afterQueryFileInfoResultCode[0];
					args[6] = afterQueryFileInfoFileContext[0];
					args[7] = afterQueryFileInfoFileDescriptor[0];
					args[8] = (IntPtr) afterQueryFileInfoFileDescriptorType[0];
					break;
				// The offset behind args[1], the buffer and the byte counts are inputs, and so is
				// ResultCode in args[5] for this event. The int context and descriptor in args[6]
				// and args[7] and the extra context, descriptor and type in args[8] to args[10]
				// are written back.
				case 18:
					string afterReadFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long afterReadFileOffset = Marshal.ReadInt64(args[1]);
					IntPtr afterReadFileBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int afterReadFileBytesToRead = (int) args[3];
					int afterReadFileBytesRead = (int) args[4];
					int afterReadFileResultCode = (int) args[5];
					int[] afterReadFileFileContext = new int[]{(int) args[6]};
					int[] afterReadFileFileDescriptor = new int[]{(int) args[7]};
					IntPtr[] afterReadFileExtraFileContext = new IntPtr[]{args[8]};
					IntPtr[] afterReadFileExtraFileDescriptor = new IntPtr[]{args[9]};
					int[] afterReadFileExtraFileDescriptorType = new int[]{(int) args[10]};
					filter.component.FireAfterReadFile(afterReadFileFileName, afterReadFileOffset, afterReadFileBuffer, afterReadFileBytesToRead, afterReadFileBytesRead, afterReadFileResultCode, afterReadFileFileContext, afterReadFileFileDescriptor, afterReadFileExtraFileContext, afterReadFileExtraFileDescriptor, afterReadFileExtraFileDescriptorType);
					args[6] = (IntPtr) afterReadFileFileContext[0];
					args[7] = (IntPtr) afterReadFileFileDescriptor[0];
					args[8] = afterReadFileExtraFileContext[0];
					args[9] = afterReadFileExtraFileDescriptor[0];
					args[10] = (IntPtr) afterReadFileExtraFileDescriptorType[0];
					break;
				// Old and new names come from args[0] and args[1]. Result code, context,
				// descriptor and type in args[2] to args[5] round-trip.
				case 19:
					string afterRenameOrMoveFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					string afterRenameOrMoveNewFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]));
					int[] afterRenameOrMoveResultCode = new int[]{(int) args[2]};
					IntPtr[] afterRenameOrMoveFileContext = new IntPtr[]{args[3]};
					IntPtr[] afterRenameOrMoveFileDescriptor = new IntPtr[]{args[4]};
					int[] afterRenameOrMoveFileDescriptorType = new int[]{(int) args[5]};
					filter.component.FireAfterRenameOrMoveFile(afterRenameOrMoveFileName, afterRenameOrMoveNewFileName, afterRenameOrMoveResultCode, afterRenameOrMoveFileContext, afterRenameOrMoveFileDescriptor, afterRenameOrMoveFileDescriptorType);
					args[2] = (IntPtr) afterRenameOrMoveResultCode[0];
					args[3] = afterRenameOrMoveFileContext[0];
					args[4] = afterRenameOrMoveFileDescriptor[0];
					args[5] = (IntPtr) afterRenameOrMoveFileDescriptorType[0];
					break;
				// The requested allocation size is read through the pointer at args[1] and is
				// input only. args[2] to args[5] are written back.
				case 20:
					string afterSetAllocationSizeFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long afterSetAllocationSizeAllocationSize = Marshal.ReadInt64(args[1]);
					int[] afterSetAllocationSizeResultCode = new int[]{(int) args[2]};
					IntPtr[] afterSetAllocationSizeFileContext = new IntPtr[]{args[3]};
					IntPtr[] afterSetAllocationSizeFileDescriptor = new IntPtr[]{args[4]};
					int[] afterSetAllocationSizeFileDescriptorType = new int[]{(int) args[5]};
					filter.component.FireAfterSetAllocationSize(afterSetAllocationSizeFileName, afterSetAllocationSizeAllocationSize, afterSetAllocationSizeResultCode, afterSetAllocationSizeFileContext, afterSetAllocationSizeFileDescriptor, afterSetAllocationSizeFileDescriptorType);
					args[2] = (IntPtr) afterSetAllocationSizeResultCode[0];
					args[3] = afterSetAllocationSizeFileContext[0];
					args[4] = afterSetAllocationSizeFileDescriptor[0];
					args[5] = (IntPtr) afterSetAllocationSizeFileDescriptorType[0];
					break;
				// The four times read through args[1] to args[4] are inputs only here and are not
				// written back. Result code, context, descriptor and type in args[6] to args[9]
				// round-trip.
				case 21:
					string afterSetFileAttributesFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					DateTime afterSetFileAttributesCreationTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[1]));
					DateTime afterSetFileAttributesLastAccessTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[2]));
					DateTime afterSetFileAttributesLastWriteTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[3]));
					DateTime afterSetFileAttributesChangeTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[4]));
					int afterSetFileAttributesFileAttributes = (int) args[5];
					int[] afterSetFileAttributesResultCode = new int[]{(int) args[6]};
					IntPtr[] afterSetFileAttributesFileContext = new IntPtr[]{args[7]};
					IntPtr[] afterSetFileAttributesFileDescriptor = new IntPtr[]{args[8]};
					int[] afterSetFileAttributesFileDescriptorType = new int[]{(int) args[9]};
					filter.component.FireAfterSetFileAttributes(afterSetFileAttributesFileName, afterSetFileAttributesCreationTime, afterSetFileAttributesLastAccessTime, afterSetFileAttributesLastWriteTime, afterSetFileAttributesChangeTime, afterSetFileAttributesFileAttributes, afterSetFileAttributesResultCode, afterSetFileAttributesFileContext, afterSetFileAttributesFileDescriptor, afterSetFileAttributesFileDescriptorType);
					args[6] = (IntPtr) afterSetFileAttributesResultCode[0];
					args[7] = afterSetFileAttributesFileContext[0];
					args[8] = afterSetFileAttributesFileDescriptor[0];
					args[9] = (IntPtr) afterSetFileAttributesFileDescriptorType[0];
					break;
				// Information class, buffer, size and ExtraValue are inputs. args[5] to args[8]
				// are written back after FireAfterSetFileInfo.
				case 22:
					string afterSetFileInfoFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int afterSetFileInfoFileInformationClass = (int) args[1];
					IntPtr afterSetFileInfoFileInformation = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int afterSetFileInfoBufferSize = (int) args[3];
					int afterSetFileInfoExtraValue = (int) args[4];
					int[] afterSetFileInfoResultCode = new int[]{(int) args[5]};
					IntPtr[] afterSetFileInfoFileContext = new IntPtr[]{args[6]};
					IntPtr[] afterSetFileInfoFileDescriptor = new IntPtr[]{args[7]};
					int[] afterSetFileInfoFileDescriptorType = new int[]{(int) args[8]};
					filter.component.FireAfterSetFileInfo(afterSetFileInfoFileName, afterSetFileInfoFileInformationClass, afterSetFileInfoFileInformation, afterSetFileInfoBufferSize, afterSetFileInfoExtraValue, afterSetFileInfoResultCode, afterSetFileInfoFileContext, afterSetFileInfoFileDescriptor, afterSetFileInfoFileDescriptorType);
					args[5] = (IntPtr) afterSetFileInfoResultCode[0];
					args[6] = afterSetFileInfoFileContext[0];
					args[7] = afterSetFileInfoFileDescriptor[0];
					args[8] = (IntPtr) afterSetFileInfoFileDescriptorType[0];
					break;
				// Security information, descriptor pointer and length are inputs. args[4] to
				// args[7] round-trip.
				case 23:
					string afterSetFileSecurityFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int afterSetFileSecuritySecurityInformation = (int) args[1];
					IntPtr afterSetFileSecuritySecurityDescriptor = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int afterSetFileSecuritySecurityDescriptorLength = (int) args[3];
					int[] afterSetFileSecurityResultCode = new int[]{(int) args[4]};
					IntPtr[] afterSetFileSecurityFileContext = new IntPtr[]{args[5]};
					IntPtr[] afterSetFileSecurityFileDescriptor = new IntPtr[]{args[6]};
					int[] afterSetFileSecurityFileDescriptorType = new int[]{(int) args[7]};
					filter.component.FireAfterSetFileSecurity(afterSetFileSecurityFileName, afterSetFileSecuritySecurityInformation, afterSetFileSecuritySecurityDescriptor, afterSetFileSecuritySecurityDescriptorLength, afterSetFileSecurityResultCode, afterSetFileSecurityFileContext, afterSetFileSecurityFileDescriptor, afterSetFileSecurityFileDescriptorType);
					args[4] = (IntPtr) afterSetFileSecurityResultCode[0];
					args[5] = afterSetFileSecurityFileContext[0];
					args[6] = afterSetFileSecurityFileDescriptor[0];
					args[7] = (IntPtr) afterSetFileSecurityFileDescriptorType[0];
					break;
				// The new size read through args[1] is input only. args[2] to args[5] are written
				// back.
				case 24:
					string afterSetFileSizeFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long afterSetFileSizeFileSize = Marshal.ReadInt64(args[1]);
					int[] afterSetFileSizeResultCode = new int[]{(int) args[2]};
					IntPtr[] afterSetFileSizeFileContext = new IntPtr[]{args[3]};
					IntPtr[] afterSetFileSizeFileDescriptor = new IntPtr[]{args[4]};
					int[] afterSetFileSizeFileDescriptorType = new int[]{(int) args[5]};
					filter.component.FireAfterSetFileSize(afterSetFileSizeFileName, afterSetFileSizeFileSize, afterSetFileSizeResultCode, afterSetFileSizeFileContext, afterSetFileSizeFileDescriptor, afterSetFileSizeFileDescriptorType);
					args[2] = (IntPtr) afterSetFileSizeResultCode[0];
					args[3] = afterSetFileSizeFileContext[0];
					args[4] = afterSetFileSizeFileDescriptor[0];
					args[5] = (IntPtr) afterSetFileSizeFileDescriptorType[0];
					break;
				// Only the name is an input. Result code, context, descriptor and type in args[1]
				// to args[4] round-trip.
				case 25:
					string afterUnlockAllFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] afterUnlockAllResultCode = new int[]{(int) args[1]};
					IntPtr[] afterUnlockAllFileContext = new IntPtr[]{args[2]};
					IntPtr[] afterUnlockAllFileDescriptor = new IntPtr[]{args[3]};
					int[] afterUnlockAllFileDescriptorType = new int[]{(int) args[4]};
					filter.component.FireAfterUnlockAll(afterUnlockAllFileName, afterUnlockAllResultCode, afterUnlockAllFileContext, afterUnlockAllFileDescriptor, afterUnlockAllFileDescriptorType);
					args[1] = (IntPtr) afterUnlockAllResultCode[0];
					args[2] = afterUnlockAllFileContext[0];
					args[3] = afterUnlockAllFileDescriptor[0];
					args[4] = (IntPtr) afterUnlockAllFileDescriptorType[0];
					break;
				// The key read through args[1] is input only. args[2] to args[5] are written back.
				case 26:
					string afterUnlockAllByKeyFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long afterUnlockAllByKeyKey = Marshal.ReadInt64(args[1]);
					int[] afterUnlockAllByKeyResultCode = new int[]{(int) args[2]};
					IntPtr[] afterUnlockAllByKeyFileContext = new IntPtr[]{args[3]};
					IntPtr[] afterUnlockAllByKeyFileDescriptor = new IntPtr[]{args[4]};
					int[] afterUnlockAllByKeyFileDescriptorType = new int[]{(int) args[5]};
					filter.component.FireAfterUnlockAllByKey(afterUnlockAllByKeyFileName, afterUnlockAllByKeyKey, afterUnlockAllByKeyResultCode, afterUnlockAllByKeyFileContext, afterUnlockAllByKeyFileDescriptor, afterUnlockAllByKeyFileDescriptorType);
					args[2] = (IntPtr) afterUnlockAllByKeyResultCode[0];
					args[3] = afterUnlockAllByKeyFileContext[0];
					args[4] = afterUnlockAllByKeyFileDescriptor[0];
					args[5] = (IntPtr) afterUnlockAllByKeyFileDescriptorType[0];
					break;
				// Offset, length and key behind args[1] to args[3] are inputs. args[4] to args[7]
				// round-trip.
				case 27:
					string afterUnlockSingleFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long afterUnlockSingleByteOffset = Marshal.ReadInt64(args[1]);
					long afterUnlockSingleLength = Marshal.ReadInt64(args[2]);
					long afterUnlockSingleKey = Marshal.ReadInt64(args[3]);
					int[] afterUnlockSingleResultCode = new int[]{(int) args[4]};
					IntPtr[] afterUnlockSingleFileContext = new IntPtr[]{args[5]};
					IntPtr[] afterUnlockSingleFileDescriptor = new IntPtr[]{args[6]};
					int[] afterUnlockSingleFileDescriptorType = new int[]{(int) args[7]};
					filter.component.FireAfterUnlockSingle(afterUnlockSingleFileName, afterUnlockSingleByteOffset, afterUnlockSingleLength, afterUnlockSingleKey, afterUnlockSingleResultCode, afterUnlockSingleFileContext, afterUnlockSingleFileDescriptor, afterUnlockSingleFileDescriptorType);
					args[4] = (IntPtr) afterUnlockSingleResultCode[0];
					args[5] = afterUnlockSingleFileContext[0];
					args[6] = afterUnlockSingleFileDescriptor[0];
					args[7] = (IntPtr) afterUnlockSingleFileDescriptorType[0];
					break;
				// Mirrors the after-read event. ResultCode in args[5] is an input, the int context
				// and descriptor in args[6] and args[7] round-trip, and so do args[8] to args[10].
				case 28:
					string afterWriteFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long afterWriteFileOffset = Marshal.ReadInt64(args[1]);
					IntPtr afterWriteFileBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int afterWriteFileBytesToWrite = (int) args[3];
					int afterWriteFileBytesWritten = (int) args[4];
					int afterWriteFileResultCode = (int) args[5];
					int[] afterWriteFileFileContext = new int[]{(int) args[6]};
					int[] afterWriteFileFileDescriptor = new int[]{(int) args[7]};
					IntPtr[] afterWriteFileExtraFileContext = new IntPtr[]{args[8]};
					IntPtr[] afterWriteFileExtraFileDescriptor = new IntPtr[]{args[9]};
					int[] afterWriteFileExtraFileDescriptorType = new int[]{(int) args[10]};
					filter.component.FireAfterWriteFile(afterWriteFileFileName, afterWriteFileOffset, afterWriteFileBuffer, afterWriteFileBytesToWrite, afterWriteFileBytesWritten, afterWriteFileResultCode, afterWriteFileFileContext, afterWriteFileFileDescriptor, afterWriteFileExtraFileContext, afterWriteFileExtraFileDescriptor, afterWriteFileExtraFileDescriptorType);
					args[6] = (IntPtr) afterWriteFileFileContext[0];
					args[7] = (IntPtr) afterWriteFileFileDescriptor[0];
					args[8] = afterWriteFileExtraFileContext[0];
					args[9] = afterWriteFileExtraFileDescriptor[0];
					args[10] = (IntPtr) afterWriteFileExtraFileDescriptorType[0];
					break;
				// Before events add CallOriginal, which goes back as 1 or 0. Here IsCanceled in
				// args[1] is writable as well, unlike in the after event, and context, descriptor
				// and result code round-trip too.
				case 29:
					string beforeCanFileBeDeletedFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					bool[] beforeCanFileBeDeletedIsCanceled = new bool[]{args[1] != IntPtr.Zero};
					IntPtr[] beforeCanFileBeDeletedFileContext = new IntPtr[]{args[2]};
					IntPtr[] beforeCanFileBeDeletedFileDescriptor = new IntPtr[]{args[3]};
					bool[] beforeCanFileBeDeletedCallOriginal = new bool[]{args[4] != IntPtr.Zero};
					int[] beforeCanFileBeDeletedResultCode = new int[]{(int) args[5]};
					filter.component.FireBeforeCanFileBeDeleted(beforeCanFileBeDeletedFileName, beforeCanFileBeDeletedIsCanceled, beforeCanFileBeDeletedFileContext, beforeCanFileBeDeletedFileDescriptor, beforeCanFileBeDeletedCallOriginal, beforeCanFileBeDeletedResultCode);
					args[1] = (beforeCanFileBeDeletedIsCanceled[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[2] = beforeCanFileBeDeletedFileContext[0];
					args[3] = beforeCanFileBeDeletedFileDescriptor[0];
					args[4] = (beforeCanFileBeDeletedCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[5] = (IntPtr) beforeCanFileBeDeletedResultCode[0];
					break;
				// Context, descriptor and result code in args[1] to args[3] are written back after
				// FireBeforeCleanupFile.
				case 30:
					string beforeCleanupFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					IntPtr[] beforeCleanupFileFileContext = new IntPtr[]{args[1]};
					IntPtr[] beforeCleanupFileFileDescriptor = new IntPtr[]{args[2]};
					int[] beforeCleanupFileResultCode = new int[]{(int) args[3]};
					filter.component.FireBeforeCleanupFile(beforeCleanupFileFileName, beforeCleanupFileFileContext, beforeCleanupFileFileDescriptor, beforeCleanupFileResultCode);
					args[1] = beforeCleanupFileFileContext[0];
					args[2] = beforeCleanupFileFileDescriptor[0];
					args[3] = (IntPtr) beforeCleanupFileResultCode[0];
					break;
				// Same as cleanup: args[1] to args[3] round-trip through FireBeforeCloseFile.
				case 31:
					string beforeCloseFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					IntPtr[] beforeCloseFileFileContext = new IntPtr[]{args[1]};
					IntPtr[] beforeCloseFileFileDescriptor = new IntPtr[]{args[2]};
					int[] beforeCloseFileResultCode = new int[]{(int) args[3]};
					filter.component.FireBeforeCloseFile(beforeCloseFileFileName, beforeCloseFileFileContext, beforeCloseFileFileDescriptor, beforeCloseFileResultCode);
					args[1] = beforeCloseFileFileContext[0];
					args[2] = beforeCloseFileFileDescriptor[0];
					args[3] = (IntPtr) beforeCloseFileResultCode[0];
					break;
				// All five creation parameters in args[1] to args[5] are writable here.
				// UseForwardedFileName and CallOriginal go back as 1 or 0, followed by the result
				// code in args[8].
				case 32:
					string beforeCreateFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] beforeCreateFileDesiredAccess = new int[]{(int) args[1]};
					int[] beforeCreateFileCreateDisposition = new int[]{(int) args[2]};
					int[] beforeCreateFileCreateOptions = new int[]{(int) args[3]};
					int[] beforeCreateFileShareAccess = new int[]{(int) args[4]};
					int[] beforeCreateFileFileAttributes = new int[]{(int) args[5]};
					bool[] beforeCreateFileUseForwardedFileName = new bool[]{args[6] != IntPtr.Zero};
					bool[] beforeCreateFileCallOriginal = new bool[]{args[7] != IntPtr.Zero};
					int[] beforeCreateFileResultCode = new int[]{(int) args[8]};
					filter.component.FireBeforeCreateFile(beforeCreateFileFileName, beforeCreateFileDesiredAccess, beforeCreateFileCreateDisposition, beforeCreateFileCreateOptions, beforeCreateFileShareAccess, beforeCreateFileFileAttributes, beforeCreateFileUseForwardedFileName, beforeCreateFileCallOriginal, beforeCreateFileResultCode);
					args[1] = (IntPtr) beforeCreateFileDesiredAccess[0];
					args[2] = (IntPtr) beforeCreateFileCreateDisposition[0];
					args[3] = (IntPtr) beforeCreateFileCreateOptions[0];
					args[4] = (IntPtr) beforeCreateFileShareAccess[0];
					args[5] = (IntPtr) beforeCreateFileFileAttributes[0];
					args[6] = (beforeCreateFileUseForwardedFileName[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[7] = (beforeCreateFileCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[8] = (IntPtr) beforeCreateFileResultCode[0];
					break;
				// UseMask in args[2] and CallOriginal in args[5] go back as 1 or 0. Context,
				// descriptor and result code round-trip.
				case 33:
					string beforeCreateHardLinkFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					string beforeCreateHardLinkNewFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]));
					bool[] beforeCreateHardLinkUseMask = new bool[]{args[2] != IntPtr.Zero};
					IntPtr[] beforeCreateHardLinkFileContext = new IntPtr[]{args[3]};
					IntPtr[] beforeCreateHardLinkFileDescriptor = new IntPtr[]{args[4]};
					bool[] beforeCreateHardLinkCallOriginal = new bool[]{args[5] != IntPtr.Zero};
					int[] beforeCreateHardLinkResultCode = new int[]{(int) args[6]};
					filter.component.FireBeforeCreateHardLink(beforeCreateHardLinkFileName, beforeCreateHardLinkNewFileName, beforeCreateHardLinkUseMask, beforeCreateHardLinkFileContext, beforeCreateHardLinkFileDescriptor, beforeCreateHardLinkCallOriginal, beforeCreateHardLinkResultCode);
					args[2] = (beforeCreateHardLinkUseMask[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[3] = beforeCreateHardLinkFileContext[0];
					args[4] = beforeCreateHardLinkFileDescriptor[0];
					args[5] = (beforeCreateHardLinkCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[6] = (IntPtr) beforeCreateHardLinkResultCode[0];
					break;
				// Context, descriptor and result code in args[1] to args[3] are written back after
				// FireBeforeDeleteFile.
				case 34:
					string beforeDeleteFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					IntPtr[] beforeDeleteFileFileContext = new IntPtr[]{args[1]};
					IntPtr[] beforeDeleteFileFileDescriptor = new IntPtr[]{args[2]};
					int[] beforeDeleteFileResultCode = new int[]{(int) args[3]};
					filter.component.FireBeforeDeleteFile(beforeDeleteFileFileName, beforeDeleteFileFileContext, beforeDeleteFileFileDescriptor, beforeDeleteFileResultCode);
					args[1] = beforeDeleteFileFileContext[0];
					args[2] = beforeDeleteFileFileDescriptor[0];
					args[3] = (IntPtr) beforeDeleteFileResultCode[0];
					break;
				// CallOriginal in args[1] goes back as 1 or 0 and the result code in args[2] as an
				// int.
				case 35:
					string beforeFilterAttachToVolumeDeviceName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					bool[] beforeFilterAttachToVolumeCallOriginal = new bool[]{args[1] != IntPtr.Zero};
					int[] beforeFilterAttachToVolumeResultCode = new int[]{(int) args[2]};
					filter.component.FireBeforeFilterAttachToVolume(beforeFilterAttachToVolumeDeviceName, beforeFilterAttachToVolumeCallOriginal, beforeFilterAttachToVolumeResultCode);
					args[1] = (beforeFilterAttachToVolumeCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[2] = (IntPtr) beforeFilterAttachToVolumeResultCode[0];
					break;
				// OutputBufferSize in args[4] is writable in this before event. The int context,
				// CallOriginal and result code in args[7] to args[9] are written back too;
				// OutputBufferSizeReturned is input only.
				case 36:
					string beforeFsctlFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int beforeFsctlControlCode = (int) args[1];
					IntPtr beforeFsctlInputBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int beforeFsctlInputBufferSize = (int) args[3];
					int[] beforeFsctlOutputBufferSize = new int[]{(int) args[4]};
					IntPtr beforeFsctlOutputBuffer = (args[5] == IntPtr.Zero ? IntPtr.Zero : args[5]);
					int beforeFsctlOutputBufferSizeReturned = (int) args[6];
					int[] beforeFsctlFileContext = new int[]{(int) args[7]};
					bool[] beforeFsctlCallOriginal = new bool[]{args[8] != IntPtr.Zero};
					int[] beforeFsctlResultCode = new int[]{(int) args[9]};
					filter.component.FireBeforeFsctl(beforeFsctlFileName, beforeFsctlControlCode, beforeFsctlInputBuffer, beforeFsctlInputBufferSize, beforeFsctlOutputBufferSize, beforeFsctlOutputBuffer, beforeFsctlOutputBufferSizeReturned, beforeFsctlFileContext, beforeFsctlCallOriginal, beforeFsctlResultCode);
					args[4] = (IntPtr) beforeFsctlOutputBufferSize[0];
					args[7] = (IntPtr) beforeFsctlFileContext[0];
					args[8] = (beforeFsctlCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[9] = (IntPtr) beforeFsctlResultCode[0];
					break;
				// LengthReturned in args[4] is writable. Context and descriptor in args[5] and
				// args[6], CallOriginal as 1 or 0, and the result code follow.
				case 37:
					string beforeGetFileSecurityFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int beforeGetFileSecuritySecurityInformation = (int) args[1];
					IntPtr beforeGetFileSecuritySecurityDescriptorBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int beforeGetFileSecuritySecurityDescriptorBufferLength = (int) args[3];
					int[] beforeGetFileSecuritySecurityDescriptorBufferLengthReturned = new int[]{(int) args[4]};
					IntPtr[] beforeGetFileSecurityFileContext = new IntPtr[]{args[5]};
					IntPtr[] beforeGetFileSecurityFileDescriptor = new IntPtr[]{args[6]};
					bool[] beforeGetFileSecurityCallOriginal = new bool[]{args[7] != IntPtr.Zero};
					int[] beforeGetFileSecurityResultCode = new int[]{(int) args[8]};
					filter.component.FireBeforeGetFileSecurity(beforeGetFileSecurityFileName, beforeGetFileSecuritySecurityInformation, beforeGetFileSecuritySecurityDescriptorBuffer, beforeGetFileSecuritySecurityDescriptorBufferLength, beforeGetFileSecuritySecurityDescriptorBufferLengthReturned, beforeGetFileSecurityFileContext, beforeGetFileSecurityFileDescriptor, beforeGetFileSecurityCallOriginal, beforeGetFileSecurityResultCode);
					args[4] = (IntPtr) beforeGetFileSecuritySecurityDescriptorBufferLengthReturned[0];
					args[5] = beforeGetFileSecurityFileContext[0];
					args[6] = beforeGetFileSecurityFileDescriptor[0];
					args[7] = (beforeGetFileSecurityCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[8] = (IntPtr) beforeGetFileSecurityResultCode[0];
					break;
				// Same layout as the before-fsctl event: OutputBufferSize in args[4] and args[7]
				// to args[9] are written back.
				case 38:
					string beforeIoctlFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int beforeIoctlControlCode = (int) args[1];
					IntPtr beforeIoctlInputBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int beforeIoctlInputBufferSize = (int) args[3];
					int[] beforeIoctlOutputBufferSize = new int[]{(int) args[4]};
					IntPtr beforeIoctlOutputBuffer = (args[5] == IntPtr.Zero ? IntPtr.Zero : args[5]);
					int beforeIoctlOutputBufferSizeReturned = (int) args[6];
					int[] beforeIoctlFileContext = new int[]{(int) args[7]};
					bool[] beforeIoctlCallOriginal = new bool[]{args[8] != IntPtr.Zero};
					int[] beforeIoctlResultCode = new int[]{(int) args[9]};
					filter.component.FireBeforeIoctl(beforeIoctlFileName, beforeIoctlControlCode, beforeIoctlInputBuffer, beforeIoctlInputBufferSize, beforeIoctlOutputBufferSize, beforeIoctlOutputBuffer, beforeIoctlOutputBufferSizeReturned, beforeIoctlFileContext, beforeIoctlCallOriginal, beforeIoctlResultCode);
					args[4] = (IntPtr) beforeIoctlOutputBufferSize[0];
					args[7] = (IntPtr) beforeIoctlFileContext[0];
					args[8] = (beforeIoctlCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[9] = (IntPtr) beforeIoctlResultCode[0];
					break;
				// Offset and length are rewritten in the native memory behind args[1] and args[2],
				// while the key behind args[3] is read only. The two lock flags, context,
				// descriptor, CallOriginal and result code replace their slots.
				case 39:
					string beforeLockFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long[] beforeLockByteOffset = new long[]{Marshal.ReadInt64(args[1])};
					long[] beforeLockLength = new long[]{Marshal.ReadInt64(args[2])};
					long beforeLockKey = Marshal.ReadInt64(args[3]);
					bool[] beforeLockExclusiveLock = new bool[]{args[4] != IntPtr.Zero};
					bool[] beforeLockFailImmediately = new bool[]{args[5] != IntPtr.Zero};
					IntPtr[] beforeLockFileContext = new IntPtr[]{args[6]};
					IntPtr[] beforeLockFileDescriptor = new IntPtr[]{args[7]};
					bool[] beforeLockCallOriginal = new bool[]{args[8] != IntPtr.Zero};
					int[] beforeLockResultCode = new int[]{(int) args[9]};
					filter.component.FireBeforeLock(beforeLockFileName, beforeLockByteOffset, beforeLockLength, beforeLockKey, beforeLockExclusiveLock, beforeLockFailImmediately, beforeLockFileContext, beforeLockFileDescriptor, beforeLockCallOriginal, beforeLockResultCode);
					Marshal.WriteInt64(args[1], beforeLockByteOffset[0]);
					Marshal.WriteInt64(args[2], beforeLockLength[0]);
					args[4] = (beforeLockExclusiveLock[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[5] = (beforeLockFailImmediately[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[6] = beforeLockFileContext[0];
					args[7] = beforeLockFileDescriptor[0];
					args[8] = (beforeLockCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[9] = (IntPtr) beforeLockResultCode[0];
					break;
				// Same layout as the before-create event: args[1] to args[8] are all written back,
				// with the two flags as 1 or 0.
				case 40:
					string beforeOpenFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] beforeOpenFileDesiredAccess = new int[]{(int) args[1]};
					int[] beforeOpenFileCreateDisposition = new int[]{(int) args[2]};
					int[] beforeOpenFileCreateOptions = new int[]{(int) args[3]};
					int[] beforeOpenFileShareAccess = new int[]{(int) args[4]};
					int[] beforeOpenFileFileAttributes = new int[]{(int) args[5]};
					bool[] beforeOpenFileUseForwardedFileName = new bool[]{args[6] != IntPtr.Zero};
					bool[] beforeOpenFileCallOriginal = new bool[]{args[7] != IntPtr.Zero};
					int[] beforeOpenFileResultCode = new int[]{(int) args[8]};
					filter.component.FireBeforeOpenFile(beforeOpenFileFileName, beforeOpenFileDesiredAccess, beforeOpenFileCreateDisposition, beforeOpenFileCreateOptions, beforeOpenFileShareAccess, beforeOpenFileFileAttributes, beforeOpenFileUseForwardedFileName, beforeOpenFileCallOriginal, beforeOpenFileResultCode);
					args[1] = (IntPtr) beforeOpenFileDesiredAccess[0];
					args[2] = (IntPtr) beforeOpenFileCreateDisposition[0];
					args[3] = (IntPtr) beforeOpenFileCreateOptions[0];
					args[4] = (IntPtr) beforeOpenFileShareAccess[0];
					args[5] = (IntPtr) beforeOpenFileFileAttributes[0];
					args[6] = (beforeOpenFileUseForwardedFileName[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[7] = (beforeOpenFileCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[8] = (IntPtr) beforeOpenFileResultCode[0];
					break;
				// BufferSizeReturned in args[4] is writable. Context, descriptor, CallOriginal and
				// result code in args[5] to args[8] follow.
				case 41:
					string beforeQueryFileInfoFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int beforeQueryFileInfoFileInformationClass = (int) args[1];
					IntPtr beforeQueryFileInfoBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int beforeQueryFileInfoBufferSize = (int) args[3];
					int[] beforeQueryFileInfoBufferSizeReturned = new int[]{(int) args[4]};
					IntPtr[] beforeQueryFileInfoFileContext = new IntPtr[]{args[5]};
					IntPtr[] beforeQueryFileInfoFileDescriptor = new IntPtr[]{args[6]};
					bool[] beforeQueryFileInfoCallOriginal = new bool[]{args[7] != IntPtr.Zero};
					int[] beforeQueryFileInfoResultCode = new int[]{(int) args[8]};
					filter.component.FireBeforeQueryFileInfo(beforeQueryFileInfoFileName, beforeQueryFileInfoFileInformationClass, beforeQueryFileInfoBuffer, beforeQueryFileInfoBufferSize, beforeQueryFileInfoBufferSizeReturned, beforeQueryFileInfoFileContext, beforeQueryFileInfoFileDescriptor, beforeQueryFileInfoCallOriginal, beforeQueryFileInfoResultCode);
					args[4] = (IntPtr) beforeQueryFileInfoBufferSizeReturned[0];
					args[5] = beforeQueryFileInfoFileContext[0];
					args[6] = beforeQueryFileInfoFileDescriptor[0];
					args[7] = (beforeQueryFileInfoCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[8] = (IntPtr) beforeQueryFileInfoResultCode[0];
					break;
				// The offset is rewritten in native memory behind args[1]. BytesRead in args[4]
				// and args[6] to args[9] replace their slots, while ExtraValue in args[5] is an
				// input.
				case 42:
					string beforeReadFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long[] beforeReadFileOffset = new long[]{Marshal.ReadInt64(args[1])};
					IntPtr beforeReadFileBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int beforeReadFileBytesToRead = (int) args[3];
					int[] beforeReadFileBytesRead = new int[]{(int) args[4]};
					int beforeReadFileExtraValue = (int) args[5];
					IntPtr[] beforeReadFileFileContext = new IntPtr[]{args[6]};
					IntPtr[] beforeReadFileFileDescriptor = new IntPtr[]{args[7]};
					bool[] beforeReadFileCallOriginal = new bool[]{args[8] != IntPtr.Zero};
					int[] beforeReadFileResultCode = new int[]{(int) args[9]};
					filter.component.FireBeforeReadFile(beforeReadFileFileName, beforeReadFileOffset, beforeReadFileBuffer, beforeReadFileBytesToRead, beforeReadFileBytesRead, beforeReadFileExtraValue, beforeReadFileFileContext, beforeReadFileFileDescriptor, beforeReadFileCallOriginal, beforeReadFileResultCode);
					Marshal.WriteInt64(args[1], beforeReadFileOffset[0]);
					args[4] = (IntPtr) beforeReadFileBytesRead[0];
					args[6] = beforeReadFileFileContext[0];
					args[7] = beforeReadFileFileDescriptor[0];
					args[8] = (beforeReadFileCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[9] = (IntPtr) beforeReadFileResultCode[0];
					break;
				// ReplaceIfExists in args[2] and CallOriginal in args[5] go back as 1 or 0.
				// Context, descriptor and result code round-trip.
				case 43:
					string beforeRenameOrMoveFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					string beforeRenameOrMoveNewFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]));
					bool[] beforeRenameOrMoveReplaceIfExists = new bool[]{args[2] != IntPtr.Zero};
					IntPtr[] beforeRenameOrMoveFileContext = new IntPtr[]{args[3]};
					IntPtr[] beforeRenameOrMoveFileDescriptor = new IntPtr[]{args[4]};
					bool[] beforeRenameOrMoveCallOriginal = new bool[]{args[5] != IntPtr.Zero};
					int[] beforeRenameOrMoveResultCode = new int[]{(int) args[6]};
					filter.component.FireBeforeRenameOrMoveFile(beforeRenameOrMoveFileName, beforeRenameOrMoveNewFileName, beforeRenameOrMoveReplaceIfExists, beforeRenameOrMoveFileContext, beforeRenameOrMoveFileDescriptor, beforeRenameOrMoveCallOriginal, beforeRenameOrMoveResultCode);
					args[2] = (beforeRenameOrMoveReplaceIfExists[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[3] = beforeRenameOrMoveFileContext[0];
					args[4] = beforeRenameOrMoveFileDescriptor[0];
					args[5] = (beforeRenameOrMoveCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[6] = (IntPtr) beforeRenameOrMoveResultCode[0];
					break;
				// The allocation size is rewritten in the native memory behind args[1]. args[2] to
				// args[5] replace their slots.
				case 44:
					string beforeSetAllocationSizeFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long[] beforeSetAllocationSizeAllocationSize = new long[]{Marshal.ReadInt64(args[1])};
					IntPtr[] beforeSetAllocationSizeFileContext = new IntPtr[]{args[2]};
					IntPtr[] beforeSetAllocationSizeFileDescriptor = new IntPtr[]{args[3]};
					bool[] beforeSetAllocationSizeCallOriginal = new bool[]{args[4] != IntPtr.Zero};
					int[] beforeSetAllocationSizeResultCode = new int[]{(int) args[5]};
					filter.component.FireBeforeSetAllocationSize(beforeSetAllocationSizeFileName, beforeSetAllocationSizeAllocationSize, beforeSetAllocationSizeFileContext, beforeSetAllocationSizeFileDescriptor, beforeSetAllocationSizeCallOriginal, beforeSetAllocationSizeResultCode);
					Marshal.WriteInt64(args[1], beforeSetAllocationSizeAllocationSize[0]);
					args[2] = beforeSetAllocationSizeFileContext[0];
					args[3] = beforeSetAllocationSizeFileDescriptor[0];
					args[4] = (beforeSetAllocationSizeCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[5] = (IntPtr) beforeSetAllocationSizeResultCode[0];
					break;
				// Unlike the after event, the four times are written back here through ToFileTime,
				// so a time set before 1601 is stored as 0. Attributes and args[6] to args[9]
				// replace their slots.
				case 45:
					string beforeSetFileAttributesFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					DateTime[] beforeSetFileAttributesCreationTime = new DateTime[]{DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[1]))};
					DateTime[] beforeSetFileAttributesLastAccessTime = new DateTime[]{DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[2]))};
					DateTime[] beforeSetFileAttributesLastWriteTime = new DateTime[]{DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[3]))};
					DateTime[] beforeSetFileAttributesChangeTime = new DateTime[]{DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[4]))};
					int[] beforeSetFileAttributesFileAttributes = new int[]{(int) args[5]};
					IntPtr[] beforeSetFileAttributesFileContext = new IntPtr[]{args[6]};
					IntPtr[] beforeSetFileAttributesFileDescriptor = new IntPtr[]{args[7]};
					bool[] beforeSetFileAttributesCallOriginal = new bool[]{args[8] != IntPtr.Zero};
					int[] beforeSetFileAttributesResultCode = new int[]{(int) args[9]};
					filter.component.FireBeforeSetFileAttributes(beforeSetFileAttributesFileName, beforeSetFileAttributesCreationTime, beforeSetFileAttributesLastAccessTime, beforeSetFileAttributesLastWriteTime, beforeSetFileAttributesChangeTime, beforeSetFileAttributesFileAttributes, beforeSetFileAttributesFileContext, beforeSetFileAttributesFileDescriptor, beforeSetFileAttributesCallOriginal, beforeSetFileAttributesResultCode);
					Marshal.WriteInt64(args[1], ToFileTime(beforeSetFileAttributesCreationTime[0]));
					Marshal.WriteInt64(args[2], ToFileTime(beforeSetFileAttributesLastAccessTime[0]));
					Marshal.WriteInt64(args[3], ToFileTime(beforeSetFileAttributesLastWriteTime[0]));
					Marshal.WriteInt64(args[4], ToFileTime(beforeSetFileAttributesChangeTime[0]));
					args[5] = (IntPtr) beforeSetFileAttributesFileAttributes[0];
					args[6] = beforeSetFileAttributesFileContext[0];
					args[7] = beforeSetFileAttributesFileDescriptor[0];
					args[8] = (beforeSetFileAttributesCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[9] = (IntPtr) beforeSetFileAttributesResultCode[0];
					break;
				// ExtraValue in args[4] is writable in this before event, along with context,
				// descriptor, CallOriginal and result code.
				case 46:
					string beforeSetFileInfoFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int beforeSetFileInfoFileInformationClass = (int) args[1];
					IntPtr beforeSetFileInfoFileInformation = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int beforeSetFileInfoBufferSize = (int) args[3];
					int[] beforeSetFileInfoExtraValue = new int[]{(int) args[4]};
					IntPtr[] beforeSetFileInfoFileContext = new IntPtr[]{args[5]};
					IntPtr[] beforeSetFileInfoFileDescriptor = new IntPtr[]{args[6]};
					bool[] beforeSetFileInfoCallOriginal = new bool[]{args[7] != IntPtr.Zero};
					int[] beforeSetFileInfoResultCode = new int[]{(int) args[8]};
					filter.component.FireBeforeSetFileInfo(beforeSetFileInfoFileName, beforeSetFileInfoFileInformationClass, beforeSetFileInfoFileInformation, beforeSetFileInfoBufferSize, beforeSetFileInfoExtraValue, beforeSetFileInfoFileContext, beforeSetFileInfoFileDescriptor, beforeSetFileInfoCallOriginal, beforeSetFileInfoResultCode);
					args[4] = (IntPtr) beforeSetFileInfoExtraValue[0];
					args[5] = beforeSetFileInfoFileContext[0];
					args[6] = beforeSetFileInfoFileDescriptor[0];
					args[7] = (beforeSetFileInfoCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[8] = (IntPtr) beforeSetFileInfoResultCode[0];
					break;
				// Security information and descriptor are inputs. Context, descriptor,
				// CallOriginal and result code in args[4] to args[7] are written back.
				case 47:
					string beforeSetFileSecurityFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int beforeSetFileSecuritySecurityInformation = (int) args[1];
					IntPtr beforeSetFileSecuritySecurityDescriptor = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int beforeSetFileSecuritySecurityDescriptorLength = (int) args[3];
					IntPtr[] beforeSetFileSecurityFileContext = new IntPtr[]{args[4]};
					IntPtr[] beforeSetFileSecurityFileDescriptor = new IntPtr[]{args[5]};
					bool[] beforeSetFileSecurityCallOriginal = new bool[]{args[6] != IntPtr.Zero};
					int[] beforeSetFileSecurityResultCode = new int[]{(int) args[7]};
					filter.component.FireBeforeSetFileSecurity(beforeSetFileSecurityFileName, beforeSetFileSecuritySecurityInformation, beforeSetFileSecuritySecurityDescriptor, beforeSetFileSecuritySecurityDescriptorLength, beforeSetFileSecurityFileContext, beforeSetFileSecurityFileDescriptor, beforeSetFileSecurityCallOriginal, beforeSetFileSecurityResultCode);
					args[4] = beforeSetFileSecurityFileContext[0];
					args[5] = beforeSetFileSecurityFileDescriptor[0];
					args[6] = (beforeSetFileSecurityCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[7] = (IntPtr) beforeSetFileSecurityResultCode[0];
					break;
				// The file size is rewritten in the native memory behind args[1]. args[2] to
				// args[5] replace their slots.
				case 48:
					string beforeSetFileSizeFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long[] beforeSetFileSizeFileSize = new long[]{Marshal.ReadInt64(args[1])};
					IntPtr[] beforeSetFileSizeFileContext = new IntPtr[]{args[2]};
					IntPtr[] beforeSetFileSizeFileDescriptor = new IntPtr[]{args[3]};
					bool[] beforeSetFileSizeCallOriginal = new bool[]{args[4] != IntPtr.Zero};
					int[] beforeSetFileSizeResultCode = new int[]{(int) args[5]};
					filter.component.FireBeforeSetFileSize(beforeSetFileSizeFileName, beforeSetFileSizeFileSize, beforeSetFileSizeFileContext, beforeSetFileSizeFileDescriptor, beforeSetFileSizeCallOriginal, beforeSetFileSizeResultCode);
					Marshal.WriteInt64(args[1], beforeSetFileSizeFileSize[0]);
					args[2] = beforeSetFileSizeFileContext[0];
					args[3] = beforeSetFileSizeFileDescriptor[0];
					args[4] = (beforeSetFileSizeCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[5] = (IntPtr) beforeSetFileSizeResultCode[0];
					break;
				// Context, descriptor, CallOriginal and result code in args[1] to args[4]
				// round-trip.
				case 49:
					string beforeUnlockAllFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					IntPtr[] beforeUnlockAllFileContext = new IntPtr[]{args[1]};
					IntPtr[] beforeUnlockAllFileDescriptor = new IntPtr[]{args[2]};
					bool[] beforeUnlockAllCallOriginal = new bool[]{args[3] != IntPtr.Zero};
					int[] beforeUnlockAllResultCode = new int[]{(int) args[4]};
					filter.component.FireBeforeUnlockAll(beforeUnlockAllFileName, beforeUnlockAllFileContext, beforeUnlockAllFileDescriptor, beforeUnlockAllCallOriginal, beforeUnlockAllResultCode);
					args[1] = beforeUnlockAllFileContext[0];
					args[2] = beforeUnlockAllFileDescriptor[0];
					args[3] = (beforeUnlockAllCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[4] = (IntPtr) beforeUnlockAllResultCode[0];
					break;
				// The key behind args[1] is read only. args[2] to args[5] are written back.
				case 50:
					string beforeUnlockAllByKeyFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long beforeUnlockAllByKeyKey = Marshal.ReadInt64(args[1]);
					IntPtr[] beforeUnlockAllByKeyFileContext = new IntPtr[]{args[2]};
					IntPtr[] beforeUnlockAllByKeyFileDescriptor = new IntPtr[]{args[3]};
					bool[] beforeUnlockAllByKeyCallOriginal = new bool[]{args[4] != IntPtr.Zero};
					int[] beforeUnlockAllByKeyResultCode = new int[]{(int) args[5]};
					filter.component.FireBeforeUnlockAllByKey(beforeUnlockAllByKeyFileName, beforeUnlockAllByKeyKey, beforeUnlockAllByKeyFileContext, beforeUnlockAllByKeyFileDescriptor, beforeUnlockAllByKeyCallOriginal, beforeUnlockAllByKeyResultCode);
					args[2] = beforeUnlockAllByKeyFileContext[0];
					args[3] = beforeUnlockAllByKeyFileDescriptor[0];
					args[4] = (beforeUnlockAllByKeyCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[5] = (IntPtr) beforeUnlockAllByKeyResultCode[0];
					break;
				// Offset and length are rewritten in native memory at args[1] and args[2]; the key
				// is read only. args[4] to args[7] replace their slots.
				case 51:
					string beforeUnlockSingleFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long[] beforeUnlockSingleByteOffset = new long[]{Marshal.ReadInt64(args[1])};
					long[] beforeUnlockSingleLength = new long[]{Marshal.ReadInt64(args[2])};
					long beforeUnlockSingleKey = Marshal.ReadInt64(args[3]);
					IntPtr[] beforeUnlockSingleFileContext = new IntPtr[]{args[4]};
					IntPtr[] beforeUnlockSingleFileDescriptor = new IntPtr[]{args[5]};
					bool[] beforeUnlockSingleCallOriginal = new bool[]{args[6] != IntPtr.Zero};
					int[] beforeUnlockSingleResultCode = new int[]{(int) args[7]};
					filter.component.FireBeforeUnlockSingle(beforeUnlockSingleFileName, beforeUnlockSingleByteOffset, beforeUnlockSingleLength, beforeUnlockSingleKey, beforeUnlockSingleFileContext, beforeUnlockSingleFileDescriptor, beforeUnlockSingleCallOriginal, beforeUnlockSingleResultCode);
					Marshal.WriteInt64(args[1], beforeUnlockSingleByteOffset[0]);
					Marshal.WriteInt64(args[2], beforeUnlockSingleLength[0]);
					args[4] = beforeUnlockSingleFileContext[0];
					args[5] = beforeUnlockSingleFileDescriptor[0];
					args[6] = (beforeUnlockSingleCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[7] = (IntPtr) beforeUnlockSingleResultCode[0];
					break;
				// Mirrors the before-read event: the offset goes back to native memory, and
				// BytesWritten in args[4] and args[6] to args[9] replace their slots.
				case 52:
					string beforeWriteFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long[] beforeWriteFileOffset = new long[]{Marshal.ReadInt64(args[1])};
					IntPtr beforeWriteFileBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int beforeWriteFileBytesToWrite = (int) args[3];
					int[] beforeWriteFileBytesWritten = new int[]{(int) args[4]};
					int beforeWriteFileExtraValue = (int) args[5];
					IntPtr[] beforeWriteFileFileContext = new IntPtr[]{args[6]};
					IntPtr[] beforeWriteFileFileDescriptor = new IntPtr[]{args[7]};
					bool[] beforeWriteFileCallOriginal = new bool[]{args[8] != IntPtr.Zero};
					int[] beforeWriteFileResultCode = new int[]{(int) args[9]};
					filter.component.FireBeforeWriteFile(beforeWriteFileFileName, beforeWriteFileOffset, beforeWriteFileBuffer, beforeWriteFileBytesToWrite, beforeWriteFileBytesWritten, beforeWriteFileExtraValue, beforeWriteFileFileContext, beforeWriteFileFileDescriptor, beforeWriteFileCallOriginal, beforeWriteFileResultCode);
					Marshal.WriteInt64(args[1], beforeWriteFileOffset[0]);
					args[4] = (IntPtr) beforeWriteFileBytesWritten[0];
					args[6] = beforeWriteFileFileContext[0];
					args[7] = beforeWriteFileFileDescriptor[0];
					args[8] = (beforeWriteFileCallOriginal[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[9] = (IntPtr) beforeWriteFileResultCode[0];
					break;
				// Both contexts are passed by value with no file name. Only the result code in
				// args[2] is written back.
				case 53:
					IntPtr cleanupContextFileContext = args[0];
					IntPtr cleanupContextFileContext1 = args[1];
					int[] cleanupContextResultCode = new int[]{(int) args[2]};
					filter.component.FireCleanupContext(cleanupContextFileContext, cleanupContextFileContext1, cleanupContextResultCode);
					args[2] = (IntPtr) cleanupContextResultCode[0];
					break;
				// Context, descriptor and result code in args[1] to args[3] round-trip through
				// FireDeleteVirtualFile.
				case 54:
					string deleteVirtualFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					IntPtr[] deleteVirtualFileFileContext = new IntPtr[]{args[1]};
					IntPtr[] deleteVirtualFileFileDescriptor = new IntPtr[]{args[2]};
					int[] deleteVirtualFileResultCode = new int[]{(int) args[3]};
					filter.component.FireDeleteVirtualFile(deleteVirtualFileFileName, deleteVirtualFileFileContext, deleteVirtualFileFileDescriptor, deleteVirtualFileResultCode);
					args[1] = deleteVirtualFileFileContext[0];
					args[2] = deleteVirtualFileFileDescriptor[0];
					args[3] = (IntPtr) deleteVirtualFileResultCode[0];
					break;
				// The error code comes from the slot value and the description string from
				// args[1]. Nothing is written back.
				case 55:
					int errorErrorCode = (int) (args[0]);
					string errorDescription = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]));
					filter.component.FireError(errorErrorCode, errorDescription);
					break;
				// The result code in args[0] is the only argument and round-trips through
				// FireFilterStart.
				case 56:
					int[] filterStartResultCode = new int[]{(int) (args[0])};
					filter.component.FireFilterStart(filterStartResultCode);
					args[0] = (IntPtr) filterStartResultCode[0];
					break;
				// Same as start: the result code in args[0] round-trips through FireFilterStop.
				case 57:
					int[] filterStopResultCode = new int[]{(int) (args[0])};
					filter.component.FireFilterStop(filterStopResultCode);
					args[0] = (IntPtr) filterStopResultCode[0];
					break;
				// From here through event 84, each notify event passes everything by value except
				// its last slot, which is the only value written back. Here that slot is ErrorCode
				// in args[3].
				case 58:
					string notifyCanFileBeDeletedFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					bool notifyCanFileBeDeletedIsCanceled = (args[1] != IntPtr.Zero);
					int notifyCanFileBeDeletedResultCode = (int) args[2];
					int[] notifyCanFileBeDeletedErrorCode = new int[]{(int) args[3]};
					filter.component.FireNotifyCanFileBeDeleted(notifyCanFileBeDeletedFileName, notifyCanFileBeDeletedIsCanceled, notifyCanFileBeDeletedResultCode, notifyCanFileBeDeletedErrorCode);
					args[3] = (IntPtr) notifyCanFileBeDeletedErrorCode[0];
					break;
				// Only ErrorCode in args[1] is written back.
				case 59:
					string notifyCleanupFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] notifyCleanupFileErrorCode = new int[]{(int) args[1]};
					filter.component.FireNotifyCleanupFile(notifyCleanupFileFileName, notifyCleanupFileErrorCode);
					args[1] = (IntPtr) notifyCleanupFileErrorCode[0];
					break;
				// Only ErrorCode in args[1] is written back.
				case 60:
					string notifyCloseFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] notifyCloseFileErrorCode = new int[]{(int) args[1]};
					filter.component.FireNotifyCloseFile(notifyCloseFileFileName, notifyCloseFileErrorCode);
					args[1] = (IntPtr) notifyCloseFileErrorCode[0];
					break;
				// The creation parameters and result code are inputs. Only ErrorCode in args[7] is
				// written back.
				case 61:
					string notifyCreateFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int notifyCreateFileDesiredAccess = (int) args[1];
					int notifyCreateFileCreateDisposition = (int) args[2];
					int notifyCreateFileCreateOptions = (int) args[3];
					int notifyCreateFileShareAccess = (int) args[4];
					int notifyCreateFileFileAttributes = (int) args[5];
					int notifyCreateFileResultCode = (int) args[6];
					int[] notifyCreateFileErrorCode = new int[]{(int) args[7]};
					filter.component.FireNotifyCreateFile(notifyCreateFileFileName, notifyCreateFileDesiredAccess, notifyCreateFileCreateDisposition, notifyCreateFileCreateOptions, notifyCreateFileShareAccess, notifyCreateFileFileAttributes, notifyCreateFileResultCode, notifyCreateFileErrorCode);
					args[7] = (IntPtr) notifyCreateFileErrorCode[0];
					break;
				// Old and new names and the result code are inputs. ErrorCode in args[3] is
				// written back.
				case 62:
					string notifyCreateHardLinkFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					string notifyCreateHardLinkNewFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]));
					int notifyCreateHardLinkResultCode = (int) args[2];
					int[] notifyCreateHardLinkErrorCode = new int[]{(int) args[3]};
					filter.component.FireNotifyCreateHardLink(notifyCreateHardLinkFileName, notifyCreateHardLinkNewFileName, notifyCreateHardLinkResultCode, notifyCreateHardLinkErrorCode);
					args[3] = (IntPtr) notifyCreateHardLinkErrorCode[0];
					break;
				// Only ErrorCode in args[1] is written back.
				case 63:
					string notifyDeleteFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] notifyDeleteFileErrorCode = new int[]{(int) args[1]};
					filter.component.FireNotifyDeleteFile(notifyDeleteFileFileName, notifyDeleteFileErrorCode);
					args[1] = (IntPtr) notifyDeleteFileErrorCode[0];
					break;
				// Times are read through pointers and converted to UTC DateTimes, and sizes
				// through 64-bit reads, all as inputs. Only ErrorCode in args[11] is written back.
				case 64:
					string notifyEnumerateDirectoryFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					string notifyEnumerateDirectoryFileNameFromBuffer = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]));
					DateTime notifyEnumerateDirectoryCreationTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[2]));
					DateTime notifyEnumerateDirectoryLastAccessTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[3]));
					DateTime notifyEnumerateDirectoryLastWriteTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[4]));
					DateTime notifyEnumerateDirectoryChangeTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[5]));
					long notifyEnumerateDirectoryEndOfFile = Marshal.ReadInt64(args[6]);
					long notifyEnumerateDirectoryAllocationSize = Marshal.ReadInt64(args[7]);
					long notifyEnumerateDirectoryFileIndex = Marshal.ReadInt64(args[8]);
					int notifyEnumerateDirectoryFileAttributes = (int) args[9];
					int notifyEnumerateDirectoryReparseTag = (int) args[10];
					int[] notifyEnumerateDirectoryErrorCode = new int[]{(int) args[11]};
					filter.component.FireNotifyEnumerateDirectory(notifyEnumerateDirectoryFileName, notifyEnumerateDirectoryFileNameFromBuffer, notifyEnumerateDirectoryCreationTime, notifyEnumerateDirectoryLastAccessTime, notifyEnumerateDirectoryLastWriteTime, notifyEnumerateDirectoryChangeTime, notifyEnumerateDirectoryEndOfFile, notifyEnumerateDirectoryAllocationSize, notifyEnumerateDirectoryFileIndex, notifyEnumerateDirectoryFileAttributes, notifyEnumerateDirectoryReparseTag, notifyEnumerateDirectoryErrorCode);
					args[11] = (IntPtr) notifyEnumerateDirectoryErrorCode[0];
					break;
				// The last slot here is ResultCode in args[1], written back after
				// FireNotifyFilterAttachToVolume.
				case 65:
					string notifyFilterAttachToVolumeDeviceName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] notifyFilterAttachToVolumeResultCode = new int[]{(int) args[1]};
					filter.component.FireNotifyFilterAttachToVolume(notifyFilterAttachToVolumeDeviceName, notifyFilterAttachToVolumeResultCode);
					args[1] = (IntPtr) notifyFilterAttachToVolumeResultCode[0];
					break;
				// ResultCode in args[1] is the only value written back.
				case 66:
					string notifyFilterDetachFromVolumeDeviceName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int[] notifyFilterDetachFromVolumeResultCode = new int[]{(int) args[1]};
					filter.component.FireNotifyFilterDetachFromVolume(notifyFilterDetachFromVolumeDeviceName, notifyFilterDetachFromVolumeResultCode);
					args[1] = (IntPtr) notifyFilterDetachFromVolumeResultCode[0];
					break;
				// Buffers, sizes, context and descriptor are inputs, with context and descriptor
				// narrowed to int. ErrorCode in args[9] is written back.
				case 67:
					string notifyFsctlFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int notifyFsctlControlCode = (int) args[1];
					IntPtr notifyFsctlInputBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int notifyFsctlInputBufferSize = (int) args[3];
					int notifyFsctlOutputBufferSize = (int) args[4];
					IntPtr notifyFsctlOutputBuffer = (args[5] == IntPtr.Zero ? IntPtr.Zero : args[5]);
					int notifyFsctlOutputBufferSizeReturned = (int) args[6];
					int notifyFsctlFileContext = (int) args[7];
					int notifyFsctlFileDescriptor = (int) args[8];
					int[] notifyFsctlErrorCode = new int[]{(int) args[9]};
					filter.component.FireNotifyFsctl(notifyFsctlFileName, notifyFsctlControlCode, notifyFsctlInputBuffer, notifyFsctlInputBufferSize, notifyFsctlOutputBufferSize, notifyFsctlOutputBuffer, notifyFsctlOutputBufferSizeReturned, notifyFsctlFileContext, notifyFsctlFileDescriptor, notifyFsctlErrorCode);
					args[9] = (IntPtr) notifyFsctlErrorCode[0];
					break;
				// The descriptor buffer and its lengths are inputs. ErrorCode in args[5] is
				// written back.
				case 68:
					string notifyGetFileSecurityFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int notifyGetFileSecuritySecurityInformation = (int) args[1];
					IntPtr notifyGetFileSecuritySecurityDescriptorBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int notifyGetFileSecuritySecurityDescriptorBufferLength = (int) args[3];
					int notifyGetFileSecuritySecurityDescriptorBufferLengthReturned = (int) args[4];
					int[] notifyGetFileSecurityErrorCode = new int[]{(int) args[5]};
					filter.component.FireNotifyGetFileSecurity(notifyGetFileSecurityFileName, notifyGetFileSecuritySecurityInformation, notifyGetFileSecuritySecurityDescriptorBuffer, notifyGetFileSecuritySecurityDescriptorBufferLength, notifyGetFileSecuritySecurityDescriptorBufferLengthReturned, notifyGetFileSecurityErrorCode);
					args[5] = (IntPtr) notifyGetFileSecurityErrorCode[0];
					break;
				// Both sizes are read through 64-bit pointers as inputs. ErrorCode in args[4] is
				// written back.
				case 69:
					string notifyGetFileSizesFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long notifyGetFileSizesFileSize = Marshal.ReadInt64(args[1]);
					long notifyGetFileSizesAllocationSize = Marshal.ReadInt64(args[2]);
					int notifyGetFileSizesResultCode = (int) args[3];
					int[] notifyGetFileSizesErrorCode = new int[]{(int) args[4]};
					filter.component.FireNotifyGetFileSizes(notifyGetFileSizesFileName, notifyGetFileSizesFileSize, notifyGetFileSizesAllocationSize, notifyGetFileSizesResultCode, notifyGetFileSizesErrorCode);
					args[4] = (IntPtr) notifyGetFileSizesErrorCode[0];
					break;
				// Same layout as the notify-fsctl event: only ErrorCode in args[9] is written
				// back.
				case 70:
					string notifyIoctlFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int notifyIoctlControlCode = (int) args[1];
					IntPtr notifyIoctlInputBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int notifyIoctlInputBufferSize = (int) args[3];
					int notifyIoctlOutputBufferSize = (int) args[4];
					IntPtr notifyIoctlOutputBuffer = (args[5] == IntPtr.Zero ? IntPtr.Zero : args[5]);
					int notifyIoctlOutputBufferSizeReturned = (int) args[6];
					int notifyIoctlFileContext = (int) args[7];
					int notifyIoctlFileDescriptor = (int) args[8];
					int[] notifyIoctlErrorCode = new int[]{(int) args[9]};
					filter.component.FireNotifyIoctl(notifyIoctlFileName, notifyIoctlControlCode, notifyIoctlInputBuffer, notifyIoctlInputBufferSize, notifyIoctlOutputBufferSize, notifyIoctlOutputBuffer, notifyIoctlOutputBufferSizeReturned, notifyIoctlFileContext, notifyIoctlFileDescriptor, notifyIoctlErrorCode);
					args[9] = (IntPtr) notifyIoctlErrorCode[0];
					break;
				// Offset, length and key are read through pointers, and the two flags come from
				// slot values. ErrorCode in args[7] is written back.
				case 71:
					string notifyLockFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long notifyLockByteOffset = Marshal.ReadInt64(args[1]);
					long notifyLockLength = Marshal.ReadInt64(args[2]);
					long notifyLockKey = Marshal.ReadInt64(args[3]);
					bool notifyLockExclusiveLock = (args[4] != IntPtr.Zero);
					bool notifyLockFailImmediately = (args[5] != IntPtr.Zero);
					int notifyLockResultCode = (int) args[6];
					int[] notifyLockErrorCode = new int[]{(int) args[7]};
					filter.component.FireNotifyLock(notifyLockFileName, notifyLockByteOffset, notifyLockLength, notifyLockKey, notifyLockExclusiveLock, notifyLockFailImmediately, notifyLockResultCode, notifyLockErrorCode);
					args[7] = (IntPtr) notifyLockErrorCode[0];
					break;
				// Same layout as the notify-create event: only ErrorCode in args[7] is written
				// back.
				case 72:
					string notifyOpenFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int notifyOpenFileDesiredAccess = (int) args[1];
					int notifyOpenFileCreateDisposition = (int) args[2];
					int notifyOpenFileCreateOptions = (int) args[3];
					int notifyOpenFileShareAccess = (int) args[4];
					int notifyOpenFileFileAttributes = (int) args[5];
					int notifyOpenFileResultCode = (int) args[6];
					int[] notifyOpenFileErrorCode = new int[]{(int) args[7]};
					filter.component.FireNotifyOpenFile(notifyOpenFileFileName, notifyOpenFileDesiredAccess, notifyOpenFileCreateDisposition, notifyOpenFileCreateOptions, notifyOpenFileShareAccess, notifyOpenFileFileAttributes, notifyOpenFileResultCode, notifyOpenFileErrorCode);
					args[7] = (IntPtr) notifyOpenFileErrorCode[0];
					break;
				// Buffer and sizes are inputs. ErrorCode in args[6] is written back.
				case 73:
					string notifyQueryFileInfoFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int notifyQueryFileInfoFileInformationClass = (int) args[1];
					IntPtr notifyQueryFileInfoBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int notifyQueryFileInfoBufferSize = (int) args[3];
					int notifyQueryFileInfoBufferSizeReturned = (int) args[4];
					int notifyQueryFileInfoResultCode = (int) args[5];
					int[] notifyQueryFileInfoErrorCode = new int[]{(int) args[6]};
					filter.component.FireNotifyQueryFileInfo(notifyQueryFileInfoFileName, notifyQueryFileInfoFileInformationClass, notifyQueryFileInfoBuffer, notifyQueryFileInfoBufferSize, notifyQueryFileInfoBufferSizeReturned, notifyQueryFileInfoResultCode, notifyQueryFileInfoErrorCode);
					args[6] = (IntPtr) notifyQueryFileInfoErrorCode[0];
					break;
				// No buffer pointer is passed for this event, only the counts. ErrorCode in
				// args[6] is written back.
				case 74:
					string notifyReadFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long notifyReadFileOffset = Marshal.ReadInt64(args[1]);
					int notifyReadFileBytesToRead = (int) args[2];
					int notifyReadFileBytesRead = (int) args[3];
					int notifyReadFileExtraValue = (int) args[4];
					int notifyReadFileResultCode = (int) args[5];
					int[] notifyReadFileErrorCode = new int[]{(int) args[6]};
					filter.component.FireNotifyReadFile(notifyReadFileFileName, notifyReadFileOffset, notifyReadFileBytesToRead, notifyReadFileBytesRead, notifyReadFileExtraValue, notifyReadFileResultCode, notifyReadFileErrorCode);
					args[6] = (IntPtr) notifyReadFileErrorCode[0];
					break;
				// ErrorCode in args[3] is the only value written back.
				case 75:
					string notifyRenameOrMoveFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					string notifyRenameOrMoveNewFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]));
					int notifyRenameOrMoveResultCode = (int) args[2];
					int[] notifyRenameOrMoveErrorCode = new int[]{(int) args[3]};
					filter.component.FireNotifyRenameOrMoveFile(notifyRenameOrMoveFileName, notifyRenameOrMoveNewFileName, notifyRenameOrMoveResultCode, notifyRenameOrMoveErrorCode);
					args[3] = (IntPtr) notifyRenameOrMoveErrorCode[0];
					break;
				// The allocation size is read through args[1]. ErrorCode in args[3] is written
				// back.
				case 76:
					string notifySetAllocationSizeFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long notifySetAllocationSizeAllocationSize = Marshal.ReadInt64(args[1]);
					int notifySetAllocationSizeResultCode = (int) args[2];
					int[] notifySetAllocationSizeErrorCode = new int[]{(int) args[3]};
					filter.component.FireNotifySetAllocationSize(notifySetAllocationSizeFileName, notifySetAllocationSizeAllocationSize, notifySetAllocationSizeResultCode, notifySetAllocationSizeErrorCode);
					args[3] = (IntPtr) notifySetAllocationSizeErrorCode[0];
					break;
				// The four times are read and converted but not written back. ErrorCode in args[7]
				// is written back.
				case 77:
					string notifySetFileAttributesFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					DateTime notifySetFileAttributesCreationTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[1]));
					DateTime notifySetFileAttributesLastAccessTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[2]));
					DateTime notifySetFileAttributesLastWriteTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[3]));
					DateTime notifySetFileAttributesChangeTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[4]));
					int notifySetFileAttributesFileAttributes = (int) args[5];
					int notifySetFileAttributesResultCode = (int) args[6];
					int[] notifySetFileAttributesErrorCode = new int[]{(int) args[7]};
					filter.component.FireNotifySetFileAttributes(notifySetFileAttributesFileName, notifySetFileAttributesCreationTime, notifySetFileAttributesLastAccessTime, notifySetFileAttributesLastWriteTime, notifySetFileAttributesChangeTime, notifySetFileAttributesFileAttributes, notifySetFileAttributesResultCode, notifySetFileAttributesErrorCode);
					args[7] = (IntPtr) notifySetFileAttributesErrorCode[0];
					break;
				// ErrorCode in args[6] is the only value written back.
				case 78:
					string notifySetFileInfoFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int notifySetFileInfoFileInformationClass = (int) args[1];
					IntPtr notifySetFileInfoFileInformation = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int notifySetFileInfoBufferSize = (int) args[3];
					int notifySetFileInfoExtraValue = (int) args[4];
					int notifySetFileInfoResultCode = (int) args[5];
					int[] notifySetFileInfoErrorCode = new int[]{(int) args[6]};
					filter.component.FireNotifySetFileInfo(notifySetFileInfoFileName, notifySetFileInfoFileInformationClass, notifySetFileInfoFileInformation, notifySetFileInfoBufferSize, notifySetFileInfoExtraValue, notifySetFileInfoResultCode, notifySetFileInfoErrorCode);
					args[6] = (IntPtr) notifySetFileInfoErrorCode[0];
					break;
				// ErrorCode in args[5] is the only value written back.
				case 79:
					string notifySetFileSecurityFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int notifySetFileSecuritySecurityInformation = (int) args[1];
					IntPtr notifySetFileSecuritySecurityDescriptor = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int notifySetFileSecuritySecurityDescriptorLength = (int) args[3];
					int notifySetFileSecurityResultCode = (int) args[4];
					int[] notifySetFileSecurityErrorCode = new int[]{(int) args[5]};
					filter.component.FireNotifySetFileSecurity(notifySetFileSecurityFileName, notifySetFileSecuritySecurityInformation, notifySetFileSecuritySecurityDescriptor, notifySetFileSecuritySecurityDescriptorLength, notifySetFileSecurityResultCode, notifySetFileSecurityErrorCode);
					args[5] = (IntPtr) notifySetFileSecurityErrorCode[0];
					break;
				// The size is read through args[1]. ErrorCode in args[3] is written back.
				case 80:
					string notifySetFileSizeFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long notifySetFileSizeFileSize = Marshal.ReadInt64(args[1]);
					int notifySetFileSizeResultCode = (int) args[2];
					int[] notifySetFileSizeErrorCode = new int[]{(int) args[3]};
					filter.component.FireNotifySetFileSize(notifySetFileSizeFileName, notifySetFileSizeFileSize, notifySetFileSizeResultCode, notifySetFileSizeErrorCode);
					args[3] = (IntPtr) notifySetFileSizeErrorCode[0];
					break;
				// ErrorCode in args[2] is the only value written back.
				case 81:
					string notifyUnlockAllFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int notifyUnlockAllResultCode = (int) args[1];
					int[] notifyUnlockAllErrorCode = new int[]{(int) args[2]};
					filter.component.FireNotifyUnlockAll(notifyUnlockAllFileName, notifyUnlockAllResultCode, notifyUnlockAllErrorCode);
					args[2] = (IntPtr) notifyUnlockAllErrorCode[0];
					break;
				// The key is read through args[1]. ErrorCode in args[3] is written back.
				case 82:
					string notifyUnlockAllByKeyFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long notifyUnlockAllByKeyKey = Marshal.ReadInt64(args[1]);
					int notifyUnlockAllByKeyResultCode = (int) args[2];
					int[] notifyUnlockAllByKeyErrorCode = new int[]{(int) args[3]};
					filter.component.FireNotifyUnlockAllByKey(notifyUnlockAllByKeyFileName, notifyUnlockAllByKeyKey, notifyUnlockAllByKeyResultCode, notifyUnlockAllByKeyErrorCode);
					args[3] = (IntPtr) notifyUnlockAllByKeyErrorCode[0];
					break;
				// Offset, length and key are read through pointers. ErrorCode in args[5] is
				// written back.
				case 83:
					string notifyUnlockSingleFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long notifyUnlockSingleByteOffset = Marshal.ReadInt64(args[1]);
					long notifyUnlockSingleLength = Marshal.ReadInt64(args[2]);
					long notifyUnlockSingleKey = Marshal.ReadInt64(args[3]);
					int notifyUnlockSingleResultCode = (int) args[4];
					int[] notifyUnlockSingleErrorCode = new int[]{(int) args[5]};
					filter.component.FireNotifyUnlockSingle(notifyUnlockSingleFileName, notifyUnlockSingleByteOffset, notifyUnlockSingleLength, notifyUnlockSingleKey, notifyUnlockSingleResultCode, notifyUnlockSingleErrorCode);
					args[5] = (IntPtr) notifyUnlockSingleErrorCode[0];
					break;
				// Mirrors the notify-read event: only ErrorCode in args[6] is written back.
				case 84:
					string notifyWriteFileFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					long notifyWriteFileOffset = Marshal.ReadInt64(args[1]);
					int notifyWriteFileBytesToWrite = (int) args[2];
					int notifyWriteFileBytesWritten = (int) args[3];
					int notifyWriteFileExtraValue = (int) args[4];
					int notifyWriteFileResultCode = (int) args[5];
					int[] notifyWriteFileErrorCode = new int[]{(int) args[6]};
					filter.component.FireNotifyWriteFile(notifyWriteFileFileName, notifyWriteFileOffset, notifyWriteFileBytesToWrite, notifyWriteFileBytesWritten, notifyWriteFileExtraValue, notifyWriteFileResultCode, notifyWriteFileErrorCode);
					args[6] = (IntPtr) notifyWriteFileErrorCode[0];
					break;
				// args[3] is both the input name and the output buffer, and sizes[3] is its
				// capacity. After the handler runs, the possibly changed name is written into that
				// buffer and sizes[3] becomes its length: chars on Windows, bytes elsewhere. An
				// empty or null name sets sizes[3] to 0, and a name too long for the buffer
				// throws, which the catch below stores as the event error.
				case 85:
					string reparseFileNameFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int reparseFileNameReparseTag = (int) args[1];
					string reparseFileNameNameInBuffer = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[2]) : Marshal.PtrToStringUni(args[2]));
					string[] reparseFileNameCompleteFileName = new string[]{(IsNonWindows() ? Marshal.PtrToStringAnsi(args[3]) : Marshal.PtrToStringUni(args[3]))};
					int[] reparseFileNameResultCode = new int[]{(int) args[4]};
					filter.component.FireReparseFileName(reparseFileNameFileName, reparseFileNameReparseTag, reparseFileNameNameInBuffer, reparseFileNameCompleteFileName, reparseFileNameResultCode);
					sizes[3] = WriteStringToBuffer(reparseFileNameCompleteFileName[0], args[3], sizes[3]);
					args[4] = (IntPtr) reparseFileNameResultCode[0];
					break;
				// The reparse buffer and its size are inputs. TagMatched goes back to args[4] as 1
				// or 0, and the result code to args[5].
				case 86:
					string reparseWithTagFileName = (IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]));
					int reparseWithTagReparseTag = (int) args[1];
					IntPtr reparseWithTagReparseBuffer = (args[2] == IntPtr.Zero ? IntPtr.Zero : args[2]);
					int reparseWithTagReparseBufferSize = (int) args[3];
					bool[] reparseWithTagTagMatched = new bool[]{args[4] != IntPtr.Zero};
					int[] reparseWithTagResultCode = new int[]{(int) args[5]};
					filter.component.FireReparseWithTag(reparseWithTagFileName, reparseWithTagReparseTag, reparseWithTagReparseBuffer, reparseWithTagReparseBufferSize, reparseWithTagTagMatched, reparseWithTagResultCode);
					args[4] = (reparseWithTagTagMatched[0] ? (IntPtr) 1 : IntPtr.Zero);
					args[5] = (IntPtr) reparseWithTagResultCode[0];
					break;
				// The current thread count in args[0] round-trips through
				// FireWorkerThreadCreation.
				case 87:
					int[] workerThreadCreationCurrentThreadCount = new int[]{(int) (args[0])};
					filter.component.FireWorkerThreadCreation(workerThreadCreationCurrentThreadCount);
					args[0] = (IntPtr) workerThreadCreationCurrentThreadCount[0];
					break;
				// No arguments are read or written.
				case 88:
					filter.component.FireWorkerThreadTermination();
					break;
				// Stream request id 505 is accepted with no action.
				case 505:
					break;
			}
			}
			catch (Exception ex) {
				// Any other exception type is wrapped with code -1 and its message. The error is
				// stored rather than rethrown, so it does not propagate into native code.
				filter._tI(ex as _ci ?? new _ci(-1, ex.Message));
			}
			finally {
				Thread.EndThreadAffinity();
			}
			// Returns the stored event error code, 0 when none is set, so a handler failure
			// reaches native code as that code.
			return filter.EventErrorCodeValue(filter.handle);
		}

		/// <summary>
		/// Reads property 2010 as a code page number and returns its Encoding.BodyName. For
		/// example, 65001 gives "utf-8". A zero handle, or any exception such as an unsupported
		/// code page, returns null.
		/// </summary>
		internal string _HH()
		{
			if (handle == System.IntPtr.Zero)
				return null;

			try
			{
				var res = GetInt(handle, 2010, 0, 0, null);
				if (res == 0 && IsNonWindows())
					res = 28591; //latin-1
				return System.Text.Encoding.GetEncoding(res).BodyName;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Property 2011 is read as ANSI on every platform. Because Get returns the string pointer,
		/// failure is detected through GetLastErrorCode afterwards.
		/// </summary>
		internal string _y()
		{
			if (handle == System.IntPtr.Zero)
				return null;

			IntPtr p = GetStringAnsi(handle, 2011, 0, 0, null);
			var res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return Marshal.PtrToStringAnsi(p);
		}

		/// <summary>
		/// Writes property 2011 as ANSI. A non-zero status throws _ci with the last error text, and
		/// a zero handle makes this a no-op.
		/// </summary>
		internal void _nL(string value) {
			if (handle == System.IntPtr.Zero)
				return;

			int res = SetStringAnsi(handle, 2011, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Bool property 1. Get returns the value itself, so the last error code is checked
		/// afterwards; a zero handle returns false without calling native code.
		/// </summary>
		internal bool _MB()
		{
			if (handle == System.IntPtr.Zero)
				return false;
			bool p = GetBool(handle, 1, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets bool property 1 and throws on a non-zero status.
		/// </summary>
		internal void _Mj(bool value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetBool(handle, 1, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Int property 2. A zero handle returns 0, and a non-zero last error after the read throws
		/// _ci.
		/// </summary>
		internal int _kn()
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 2, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets int property 2, throwing on a non-zero status.
		/// </summary>
		internal void _ZE(int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 2, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Int property 3, read with the same last-error check.
		/// </summary>
		internal int _re()
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 3, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets int property 3.
		/// </summary>
		internal void _MG(int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 3, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed int property 4. index is passed as the second Get argument, and an invalid index
		/// surfaces as a non-zero last error that throws.
		/// </summary>
		internal int _Tj(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 4, index, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets indexed int property 4 at index.
		/// </summary>
		internal void _pN(int index, int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 4, index, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed string property 5. On Windows it reads id 10005 through the Unicode binding and
		/// decodes UTF-16; elsewhere it reads id 5 as ANSI. A zero handle returns an empty string,
		/// not null.
		/// </summary>
		internal string _ON(int index)
		{
			if (handle == System.IntPtr.Zero)
				return "";
			IntPtr p = (IsNonWindows() ? GetStringAnsi(handle, 5, index, 0, null) : GetStringUnicode(handle, 10005, index, 0, null));
			var res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(p);
			return Marshal.PtrToStringAnsi(p);
		}

		/// <summary>
		/// Writes indexed string property 5, using id 10005 with UTF-16 on Windows and id 5 with
		/// ANSI elsewhere.
		/// </summary>
		internal void _Op(int index, string value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = (IsNonWindows() ? SetStringAnsi(handle, 5, index, value, 0) : SetStringUnicode(handle, 10005, index, value, 0));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Int property 6, with the same zero-handle default and last-error check.
		/// </summary>
		internal int _Hf()
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 6, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets int property 6.
		/// </summary>
		internal void _KO(int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 6, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Int property 7.
		/// </summary>
		internal int _LM()
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 7, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets int property 7.
		/// </summary>
		internal void _0M(int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 7, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Int property 8.
		/// </summary>
		internal int _ii()
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 8, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets int property 8.
		/// </summary>
		internal void _IG(int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 8, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed int property 9.
		/// </summary>
		internal int _qb(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 9, index, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets indexed int property 9 at index.
		/// </summary>
		internal void _2K(int index, int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 9, index, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 10. The value is written into l through the pointer argument,
		/// and the pointer-sized return of GetLong is ignored.
		/// </summary>
		internal long _fE(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 10, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 10. value is passed by reference, so native code reads the local
		/// copy.
		/// </summary>
		internal void _DF(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 10, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed string property 11, using id 10011 with UTF-16 on Windows and id 11 with ANSI
		/// elsewhere.
		/// </summary>
		internal string _pm(int index)
		{
			if (handle == System.IntPtr.Zero)
				return "";
			IntPtr p = (IsNonWindows() ? GetStringAnsi(handle, 11, index, 0, null) : GetStringUnicode(handle, 10011, index, 0, null));
			var res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(p);
			return Marshal.PtrToStringAnsi(p);
		}

		/// <summary>
		/// Writes indexed string property 11 with the same platform split.
		/// </summary>
		internal void _mf(int index, string value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = (IsNonWindows() ? SetStringAnsi(handle, 11, index, value, 0) : SetStringUnicode(handle, 10011, index, value, 0));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 12, read through the pointer argument.
		/// </summary>
		internal long _Dk(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 12, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 12.
		/// </summary>
		internal void _mB(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 12, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 13.
		/// </summary>
		internal long _pO(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 13, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 13.
		/// </summary>
		internal void _no(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 13, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed string property 14, using id 10014 on Windows.
		/// </summary>
		internal string _ee(int index)
		{
			if (handle == System.IntPtr.Zero)
				return "";
			IntPtr p = (IsNonWindows() ? GetStringAnsi(handle, 14, index, 0, null) : GetStringUnicode(handle, 10014, index, 0, null));
			var res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(p);
			return Marshal.PtrToStringAnsi(p);
		}

		/// <summary>
		/// Writes indexed string property 14.
		/// </summary>
		internal void _Cf(int index, string value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = (IsNonWindows() ? SetStringAnsi(handle, 14, index, value, 0) : SetStringUnicode(handle, 10014, index, value, 0));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 15.
		/// </summary>
		internal long _Xe(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 15, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 15.
		/// </summary>
		internal void _SE(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 15, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 16.
		/// </summary>
		internal long _4e(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 16, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 16.
		/// </summary>
		internal void _PL(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 16, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 17.
		/// </summary>
		internal long _b(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 17, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 17.
		/// </summary>
		internal void _GA(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 17, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Int property 18.
		/// </summary>
		internal int _Qf()
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 18, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets int property 18.
		/// </summary>
		internal void _cP(int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 18, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Int property 19.
		/// </summary>
		internal int _3m()
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 19, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets int property 19.
		/// </summary>
		internal void _BI(int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 19, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed int property 20.
		/// </summary>
		internal int _Tl(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 20, index, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets indexed int property 20.
		/// </summary>
		internal void _cB(int index, int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 20, index, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 21.
		/// </summary>
		internal long _9G(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 21, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 21.
		/// </summary>
		internal void _FJ(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 21, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed string property 22, using id 10022 with UTF-16 on Windows.
		/// </summary>
		internal string _sF(int index)
		{
			if (handle == System.IntPtr.Zero)
				return "";
			IntPtr p = (IsNonWindows() ? GetStringAnsi(handle, 22, index, 0, null) : GetStringUnicode(handle, 10022, index, 0, null));
			var res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(p);
			return Marshal.PtrToStringAnsi(p);
		}

		/// <summary>
		/// Writes indexed string property 22.
		/// </summary>
		internal void _zl(int index, string value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = (IsNonWindows() ? SetStringAnsi(handle, 22, index, value, 0) : SetStringUnicode(handle, 10022, index, value, 0));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 23.
		/// </summary>
		internal long _yJ(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 23, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 23.
		/// </summary>
		internal void _J(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 23, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 24.
		/// </summary>
		internal long _cn(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 24, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 24.
		/// </summary>
		internal void _RO(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 24, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed string property 25, using id 10025 on Windows.
		/// </summary>
		internal string _Cg(int index)
		{
			if (handle == System.IntPtr.Zero)
				return "";
			IntPtr p = (IsNonWindows() ? GetStringAnsi(handle, 25, index, 0, null) : GetStringUnicode(handle, 10025, index, 0, null));
			var res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(p);
			return Marshal.PtrToStringAnsi(p);
		}

		/// <summary>
		/// Writes indexed string property 25.
		/// </summary>
		internal void _cL(int index, string value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = (IsNonWindows() ? SetStringAnsi(handle, 25, index, value, 0) : SetStringUnicode(handle, 10025, index, value, 0));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 26.
		/// </summary>
		internal long _RD(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 26, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 26.
		/// </summary>
		internal void _8H(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 26, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 27.
		/// </summary>
		internal long _Zo(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 27, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 27.
		/// </summary>
		internal void _RN(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 27, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed 64-bit property 28.
		/// </summary>
		internal long _9d(int index)
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 28, index, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 28.
		/// </summary>
		internal void _UI(int index, long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 28, index, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Bool property 29. A zero handle returns false.
		/// </summary>
		internal bool _Eh()
		{
			if (handle == System.IntPtr.Zero)
				return false;
			bool p = GetBool(handle, 29, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets bool property 29.
		/// </summary>
		internal void _wF(bool value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetBool(handle, 29, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Bool property 30.
		/// </summary>
		internal bool _eg()
		{
			if (handle == System.IntPtr.Zero)
				return false;
			bool p = GetBool(handle, 30, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets bool property 30.
		/// </summary>
		internal void _lD(bool value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetBool(handle, 30, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Int property 31.
		/// </summary>
		internal int _Zk()
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			int p = GetInt(handle, 31, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets int property 31.
		/// </summary>
		internal void _QA(int value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetInt(handle, 31, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed string property 32, using id 10032 on Windows.
		/// </summary>
		internal string _LF(int index)
		{
			if (handle == System.IntPtr.Zero)
				return "";
			IntPtr p = (IsNonWindows() ? GetStringAnsi(handle, 32, index, 0, null) : GetStringUnicode(handle, 10032, index, 0, null));
			var res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(p);
			return Marshal.PtrToStringAnsi(p);
		}

		/// <summary>
		/// Writes indexed string property 32.
		/// </summary>
		internal void _NI(int index, string value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = (IsNonWindows() ? SetStringAnsi(handle, 32, index, value, 0) : SetStringUnicode(handle, 10032, index, value, 0));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Indexed string property 33, using id 10033 on Windows.
		/// </summary>
		internal string _Li(int index)
		{
			if (handle == System.IntPtr.Zero)
				return "";
			IntPtr p = (IsNonWindows() ? GetStringAnsi(handle, 33, index, 0, null) : GetStringUnicode(handle, 10033, index, 0, null));
			var res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(p);
			return Marshal.PtrToStringAnsi(p);
		}

		/// <summary>
		/// Writes indexed string property 33.
		/// </summary>
		internal void _OJ(int index, string value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = (IsNonWindows() ? SetStringAnsi(handle, 33, index, value, 0) : SetStringUnicode(handle, 10033, index, value, 0));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Bool property 34.
		/// </summary>
		internal bool _eA()
		{
			if (handle == System.IntPtr.Zero)
				return false;
			bool p = GetBool(handle, 34, 0, 0, null);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return p;
		}

		/// <summary>
		/// Sets bool property 34.
		/// </summary>
		internal void _HG(bool value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetBool(handle, 34, 0, value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Non-indexed 64-bit property 35, passing index 0.
		/// </summary>
		internal long _Xm()
		{
			if (handle == System.IntPtr.Zero)
				return 0;
			long l = 0;
			GetLong(handle, 35, 0, 0, &l);
			int res = GetLastErrorCode(handle);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return l;
		}

		/// <summary>
		/// Sets 64-bit property 35.
		/// </summary>
		internal void _j(long value) 
		{
			if (handle == System.IntPtr.Zero)
				return;
			int res = SetLong(handle, 35, 0, ref value, 0);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// The collection accessors return the instances made in the constructor and never touch
		/// the native handle.
		/// </summary>
		internal _VB _1B()
		{
			return firstCollection; 
		}

		internal _Ym _Vj()
		{
			return secondCollection; 
		}

		internal _dO _GN()
		{
			return thirdCollection; 
		}

		internal _bB _Mf()
		{
			return fourthCollection; 
		}

		/// <summary>
		/// Runs method 2 (10002 on Windows) with one int input in args[0]. The boolean result comes
		/// back in args[1] as zero or non-zero. With a zero handle the call is skipped and no
		/// exception is thrown.
		/// </summary>
		public bool _Se(int arg0)
		{
			// The slot and size arrays live on the stack for this call only, so native code must
			// not keep pointers to them after DoMethod returns.
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (System.IntPtr) arg0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 2 : 10002, 1, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[1] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 3 (10003 on Windows) with two strings and an int. Each string is copied to
		/// unmanaged memory with an extra '\0' appended and freed before the status check, so a
		/// failing call still releases it. The result is read from args[3].
		/// </summary>
		public bool _9g(string arg0, int arg1, string arg2)
		{
			IntPtr* args = stackalloc IntPtr[4];
			int* sizes = stackalloc int[4];
			for (int i = 0; i <= 3; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (System.IntPtr) arg1;
			args[2] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg2 + '\0') : Marshal.StringToHGlobalUni(arg2 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 3 : 10003, 3, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[2] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[2]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[3] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 4 (10004 on Windows). The two 64-bit inputs are each placed in an 8-byte
		/// unmanaged block and passed by pointer in args[2] and args[3], because a slot is only
		/// pointer-sized. The blocks are freed after the call, and the result is read from args[4].
		/// </summary>
		public bool _wM(string arg0, int arg1, long arg2, long arg3)
		{
			IntPtr* args = stackalloc IntPtr[5];
			int* sizes = stackalloc int[5];
			for (int i = 0; i <= 4; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (System.IntPtr) arg1;
			args[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[2], arg2);
			args[3] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[3], arg3);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 4 : 10004, 4, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[2] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[2]);
			if (args[3] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[3]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[4] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 5 (10005 on Windows) with nine inputs: two strings, an int and six 64-bit values,
		/// each 64-bit value in its own 8-byte block. Every allocation is freed before the status
		/// check, and the result is read from args[9].
		/// </summary>
		public bool _Zp(string arg0, string arg1, int arg2, long arg3, long arg4, long arg5, long arg6, long arg7, long arg8)
		{
			IntPtr* args = stackalloc IntPtr[10];
			int* sizes = stackalloc int[10];
			for (int i = 0; i <= 9; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg1 + '\0') : Marshal.StringToHGlobalUni(arg1 + '\0'));
			args[2] = (System.IntPtr) arg2;
			args[3] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[3], arg3);
			args[4] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[4], arg4);
			args[5] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[5], arg5);
			args[6] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[6], arg6);
			args[7] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[7], arg7);
			args[8] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[8], arg8);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 5 : 10005, 9, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[1] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[1]);
			if (args[3] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[3]);
			if (args[4] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[4]);
			if (args[5] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[5]);
			if (args[6] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[6]);
			if (args[7] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[7]);
			if (args[8] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[8]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[9] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 6 (10006 on Windows), with the same argument layout as _wM: a string, an int and
		/// two 64-bit values by pointer. The result is read from args[4].
		/// </summary>
		public bool _QC(string arg0, int arg1, long arg2, long arg3)
		{
			IntPtr* args = stackalloc IntPtr[5];
			int* sizes = stackalloc int[5];
			for (int i = 0; i <= 4; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (System.IntPtr) arg1;
			args[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[2], arg2);
			args[3] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[3], arg3);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 6 : 10006, 4, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[2] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[2]);
			if (args[3] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[3]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[4] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 7 (10007 on Windows), with the same nine-input layout as _Zp. The result is read
		/// from args[9].
		/// </summary>
		public bool _NF(string arg0, string arg1, int arg2, long arg3, long arg4, long arg5, long arg6, long arg7, long arg8)
		{
			IntPtr* args = stackalloc IntPtr[10];
			int* sizes = stackalloc int[10];
			for (int i = 0; i <= 9; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg1 + '\0') : Marshal.StringToHGlobalUni(arg1 + '\0'));
			args[2] = (System.IntPtr) arg2;
			args[3] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[3], arg3);
			args[4] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[4], arg4);
			args[5] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[5], arg5);
			args[6] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[6], arg6);
			args[7] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[7], arg7);
			args[8] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[8], arg8);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 7 : 10007, 9, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[1] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[1]);
			if (args[3] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[3]);
			if (args[4] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[4]);
			if (args[5] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[5]);
			if (args[6] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[6]);
			if (args[7] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[7]);
			if (args[8] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[8]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[9] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 8 (10008 on Windows) with three strings and an int. The strings are freed after
		/// the call, and the result is read from args[4].
		/// </summary>
		public bool _TF(string arg0, string arg1, string arg2, int arg3)
		{
			IntPtr* args = stackalloc IntPtr[5];
			int* sizes = stackalloc int[5];
			for (int i = 0; i <= 4; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg1 + '\0') : Marshal.StringToHGlobalUni(arg1 + '\0'));
			args[2] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg2 + '\0') : Marshal.StringToHGlobalUni(arg2 + '\0'));
			args[3] = (System.IntPtr) arg3;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 8 : 10008, 4, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[1] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[1]);
			if (args[2] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[2]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[4] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 9 (10009 on Windows) with no inputs and no result; only the status is checked.
		/// </summary>
		public void _Hm()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 9 : 10009, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Method 10 (10010 on Windows) with no inputs; a non-zero status throws _ci.
		/// </summary>
		public void _ji()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 10 : 10010, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// The names "LastError" and "LastErrorCode" are answered locally from the last error. Any
		/// other name goes to method 11 as ANSI on every platform, with no 10000 offset, and the
		/// reply in args[1] is read as ANSI.
		/// </summary>
		public string _xN(string arg0)
		{
			if (arg0 == "LastError")
				return LastErrorText(handle);
			if (arg0 == "LastErrorCode")
				return LastErrorCodeValue(handle).ToString();
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = Marshal.StringToHGlobalAnsi(arg0 + '\0');
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, 11, 1, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return Marshal.PtrToStringAnsi(args[1]);
		}

		/// <summary>
		/// Method 12 (10012 on Windows) with one string and no result.
		/// </summary>
		public void _of(string arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 12 : 10012, 1, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Method 13 (10013 on Windows). Bools become 1 or 0 in args[1] and args[5], and the 64-bit
		/// result is written through the res2 pointer. res2 starts at 0, which is also what a zero
		/// handle returns.
		/// </summary>
		public long _ZK(string arg0, bool arg1, int arg2, int arg3, int arg4, bool arg5)
		{
			IntPtr* args = stackalloc IntPtr[7];
			int* sizes = stackalloc int[7];
			for (int i = 0; i <= 6; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (arg1 ? (IntPtr) 1 : IntPtr.Zero);
			args[2] = (System.IntPtr) arg2;
			args[3] = (System.IntPtr) arg3;
			args[4] = (System.IntPtr) arg4;
			args[5] = (arg5 ? (IntPtr) 1 : IntPtr.Zero);
			long res2;
			res2 = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 13 : 10013, 6, args, sizes, &res2));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return res2;
		}

		/// <summary>
		/// Method 14 (10014 on Windows) with five inputs. A non-zero pointer in args[5] is wrapped
		/// in a new _pj; a zero pointer returns null.
		/// </summary>
		public _pj _Sd(string arg0, bool arg1, int arg2, int arg3, int arg4)
		{
			IntPtr* args = stackalloc IntPtr[6];
			int* sizes = stackalloc int[6];
			for (int i = 0; i <= 5; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (arg1 ? (IntPtr) 1 : IntPtr.Zero);
			args[2] = (System.IntPtr) arg2;
			args[3] = (System.IntPtr) arg3;
			args[4] = (System.IntPtr) arg4;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 14 : 10014, 5, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[5] == System.IntPtr.Zero)
				return null;
			return (new _pj(args[5]));
		}

		/// <summary>
		/// Method 15 (10015 on Windows) with one string; the string block is freed before the
		/// status check.
		/// </summary>
		public void _WH(string arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 15 : 10015, 1, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Method 16 (10016 on Windows) with a string and four ints. The 64-bit result arrives
		/// through res2, which stays 0 when the handle is zero.
		/// </summary>
		public long _RB(string arg0, int arg1, int arg2, int arg3, int arg4)
		{
			IntPtr* args = stackalloc IntPtr[6];
			int* sizes = stackalloc int[6];
			for (int i = 0; i <= 5; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (System.IntPtr) arg1;
			args[2] = (System.IntPtr) arg2;
			args[3] = (System.IntPtr) arg3;
			args[4] = (System.IntPtr) arg4;
			long res2;
			res2 = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 16 : 10016, 5, args, sizes, &res2));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return res2;
		}

		/// <summary>
		/// Method 17 (10017 on Windows) with no inputs. The boolean result is in args[0].
		/// </summary>
		public bool _1J()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 17 : 10017, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[0] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 18 (10018 on Windows) with no inputs. The boolean result is in args[0].
		/// </summary>
		public bool _IO()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 18 : 10018, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[0] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 19 (10019 on Windows) with one string. The boolean result is in args[1].
		/// </summary>
		public bool _rI(string arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 19 : 10019, 1, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[1] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 20 (10020 on Windows) with a string, an int and a string. The result is read from
		/// args[3].
		/// </summary>
		public bool _NJ(string arg0, int arg1, string arg2)
		{
			IntPtr* args = stackalloc IntPtr[4];
			int* sizes = stackalloc int[4];
			for (int i = 0; i <= 3; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (System.IntPtr) arg1;
			args[2] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg2 + '\0') : Marshal.StringToHGlobalUni(arg2 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 20 : 10020, 3, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[2] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[2]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[3] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 21 (10021 on Windows): a string, an int and two 64-bit values passed through
		/// 8-byte blocks. The result is in args[4].
		/// </summary>
		public bool _Ro(string arg0, int arg1, long arg2, long arg3)
		{
			IntPtr* args = stackalloc IntPtr[5];
			int* sizes = stackalloc int[5];
			for (int i = 0; i <= 4; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (System.IntPtr) arg1;
			args[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[2], arg2);
			args[3] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[3], arg3);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 21 : 10021, 4, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[2] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[2]);
			if (args[3] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[3]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[4] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 22 (10022 on Windows), with the same layout as _Ro. The result is in args[4].
		/// </summary>
		public bool _me(string arg0, int arg1, long arg2, long arg3)
		{
			IntPtr* args = stackalloc IntPtr[5];
			int* sizes = stackalloc int[5];
			for (int i = 0; i <= 4; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (System.IntPtr) arg1;
			args[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[2], arg2);
			args[3] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[3], arg3);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 22 : 10022, 4, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[2] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[2]);
			if (args[3] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[3]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[4] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 23 (10023 on Windows) with two strings. The result is in args[2].
		/// </summary>
		public bool _fF(string arg0, string arg1)
		{
			IntPtr* args = stackalloc IntPtr[3];
			int* sizes = stackalloc int[3];
			for (int i = 0; i <= 2; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg1 + '\0') : Marshal.StringToHGlobalUni(arg1 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 23 : 10023, 2, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[1] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[1]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[2] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 24 (10024 on Windows) with two strings and a bool passed as 1 or 0. The result is
		/// in args[3].
		/// </summary>
		public bool _yK(string arg0, string arg1, bool arg2)
		{
			IntPtr* args = stackalloc IntPtr[4];
			int* sizes = stackalloc int[4];
			for (int i = 0; i <= 3; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg1 + '\0') : Marshal.StringToHGlobalUni(arg1 + '\0'));
			args[2] = (arg2 ? (IntPtr) 1 : IntPtr.Zero);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 24 : 10024, 3, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[1] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[1]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[3] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 25 (10025 on Windows) with no inputs. The boolean result is in args[0].
		/// </summary>
		public bool _Wg()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 25 : 10025, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[0] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 26 (10026 on Windows) with one string. The int result is args[1] narrowed by
		/// ToInt32, which on 64-bit throws OverflowException if the value does not fit.
		/// </summary>
		public int _aI(string arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 26 : 10026, 1, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return args[1].ToInt32();
		}

		/// <summary>
		/// Method 27 (10027 on Windows) with one string. The 64-bit result arrives through res2.
		/// </summary>
		public long _wE(string arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			long res2;
			res2 = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 27 : 10027, 1, args, sizes, &res2));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return res2;
		}

		/// <summary>
		/// Method 28 (10028 on Windows) with no inputs. It returns args[0] as an int.
		/// </summary>
		public int _Ce()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 28 : 10028, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return args[0].ToInt32();
		}

		/// <summary>
		/// Method 29 (10029 on Windows). The string result pointer in args[0] is decoded as UTF-16
		/// on Windows and ANSI elsewhere, and a zero pointer gives null.
		/// </summary>
		public string _VG()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 29 : 10029, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(args[0]);
			return Marshal.PtrToStringAnsi(args[0]);
		}

		/// <summary>
		/// Method 30 (10030 on Windows). It returns args[0] as an int.
		/// </summary>
		public int _vf()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 30 : 10030, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return args[0].ToInt32();
		}

		/// <summary>
		/// Method 31 (10031 on Windows). It returns the 64-bit value written through res2.
		/// </summary>
		public long _Ci()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			long res2;
			res2 = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 31 : 10031, 0, args, sizes, &res2));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return res2;
		}

		/// <summary>
		/// Method 32 (10032 on Windows). It returns args[0] as an int.
		/// </summary>
		public int _ob()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 32 : 10032, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return args[0].ToInt32();
		}

		/// <summary>
		/// Method 33 (10033 on Windows). The string result in args[0] is decoded per platform.
		/// </summary>
		public string _dP()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 33 : 10033, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(args[0]);
			return Marshal.PtrToStringAnsi(args[0]);
		}

		/// <summary>
		/// Method 34 (10034 on Windows). It returns args[0] as an int.
		/// </summary>
		public int _9A()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 34 : 10034, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return args[0].ToInt32();
		}

		/// <summary>
		/// Method 35 (10035 on Windows). It returns the 64-bit value written through res2.
		/// </summary>
		public long _FP()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			long res2;
			res2 = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 35 : 10035, 0, args, sizes, &res2));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return res2;
		}

		/// <summary>
		/// Method 36 (10036 on Windows) with two strings. The string result in args[2] is decoded
		/// per platform after the input blocks are freed.
		/// </summary>
		public string _Mc(string arg0, string arg1)
		{
			IntPtr* args = stackalloc IntPtr[3];
			int* sizes = stackalloc int[3];
			for (int i = 0; i <= 2; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg1 + '\0') : Marshal.StringToHGlobalUni(arg1 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 36 : 10036, 2, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[1] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[1]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(args[2]);
			return Marshal.PtrToStringAnsi(args[2]);
		}

		/// <summary>
		/// Method 37 (10037 on Windows). The string result in args[0] is decoded per platform.
		/// </summary>
		public string _Ag()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 37 : 10037, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (!IsNonWindows())
				return Marshal.PtrToStringUni(args[0]);
			return Marshal.PtrToStringAnsi(args[0]);
		}

		/// <summary>
		/// Method 38 (10038 on Windows) with one string and no result.
		/// </summary>
		public void _xH(string arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 38 : 10038, 1, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Method 39 (10039 on Windows) with three strings and three ints. The result is in
		/// args[6].
		/// </summary>
		public bool _gI(string arg0, string arg1, string arg2, int arg3, int arg4, int arg5)
		{
			IntPtr* args = stackalloc IntPtr[7];
			int* sizes = stackalloc int[7];
			for (int i = 0; i <= 6; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg1 + '\0') : Marshal.StringToHGlobalUni(arg1 + '\0'));
			args[2] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg2 + '\0') : Marshal.StringToHGlobalUni(arg2 + '\0'));
			args[3] = (System.IntPtr) arg3;
			args[4] = (System.IntPtr) arg4;
			args[5] = (System.IntPtr) arg5;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 39 : 10039, 6, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[1] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[1]);
			if (args[2] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[2]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[6] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 40 (10040 on Windows) with one string. The result is in args[1].
		/// </summary>
		public bool _Pf(string arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 40 : 10040, 1, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[1] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 41 (10041 on Windows) with one int. The int result is in args[1].
		/// </summary>
		public int _Oc(int arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (System.IntPtr) arg0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 41 : 10041, 1, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			return args[1].ToInt32();
		}

		/// <summary>
		/// Method 42 (10042 on Windows) with one int. The boolean result is in args[1].
		/// </summary>
		public bool _NM(int arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (System.IntPtr) arg0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 42 : 10042, 1, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[1] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 43 (10043 on Windows) with two 64-bit inputs, each in its own 8-byte block. The
		/// result is in args[2].
		/// </summary>
		public bool _WA(long arg0, long arg1)
		{
			IntPtr* args = stackalloc IntPtr[3];
			int* sizes = stackalloc int[3];
			for (int i = 0; i <= 2; i++)
				sizes[i] = 0;
			args[0] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[0], arg0);
			args[1] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
			Marshal.WriteInt64(args[1], arg1);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 43 : 10043, 2, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[1] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[1]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[2] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 44 (10044 on Windows): a string, an int and two bools as 1 or 0. The result is in
		/// args[4].
		/// </summary>
		public bool _Jk(string arg0, int arg1, bool arg2, bool arg3)
		{
			IntPtr* args = stackalloc IntPtr[5];
			int* sizes = stackalloc int[5];
			for (int i = 0; i <= 4; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (System.IntPtr) arg1;
			args[2] = (arg2 ? (IntPtr) 1 : IntPtr.Zero);
			args[3] = (arg3 ? (IntPtr) 1 : IntPtr.Zero);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 44 : 10044, 4, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[4] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 45 (10045 on Windows) with one int and no result.
		/// </summary>
		public void _4C(int arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (System.IntPtr) arg0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 45 : 10045, 1, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Method 46 (10046 on Windows) with one bool passed as 1 or 0.
		/// </summary>
		public void _Vg(bool arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (arg0 ? (IntPtr) 1 : IntPtr.Zero);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 46 : 10046, 1, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Method 47 (10047 on Windows) with one string. The result is in args[1].
		/// </summary>
		public bool _Xo(string arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 47 : 10047, 1, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[1] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 48 (10048 on Windows) with no inputs and no result.
		/// </summary>
		public void _WG()
		{
			IntPtr* args = stackalloc IntPtr[1];
			int* sizes = stackalloc int[1];
			for (int i = 0; i <= 0; i++)
				sizes[i] = 0;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 48 : 10048, 0, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
		}

		/// <summary>
		/// Method 49 (10049 on Windows) with one bool. The result is in args[1].
		/// </summary>
		public bool _1g(bool arg0)
		{
			IntPtr* args = stackalloc IntPtr[2];
			int* sizes = stackalloc int[2];
			for (int i = 0; i <= 1; i++)
				sizes[i] = 0;
			args[0] = (arg0 ? (IntPtr) 1 : IntPtr.Zero);
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 49 : 10049, 1, args, sizes, null));
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[1] == System.IntPtr.Zero)
				return false;
			return true;
		}

		/// <summary>
		/// Method 50 (10050 on Windows) with three strings and an int. All three string blocks are
		/// freed before the status check, and the result is read from args[4].
		/// </summary>
		public bool _LO(string arg0, string arg1, string arg2, int arg3)
		{
			IntPtr* args = stackalloc IntPtr[5];
			int* sizes = stackalloc int[5];
			for (int i = 0; i <= 4; i++)
				sizes[i] = 0;
			args[0] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg0 + '\0') : Marshal.StringToHGlobalUni(arg0 + '\0'));
			args[1] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg1 + '\0') : Marshal.StringToHGlobalUni(arg1 + '\0'));
			args[2] = (IsNonWindows() ? Marshal.StringToHGlobalAnsi(arg2 + '\0') : Marshal.StringToHGlobalUni(arg2 + '\0'));
			args[3] = (System.IntPtr) arg3;
			int res = (handle == System.IntPtr.Zero ? 0 : DoMethod(handle, IsNonWindows() ? 50 : 10050, 4, args, sizes, null));
			if (args[0] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[0]);
			if (args[1] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[1]);
			if (args[2] != System.IntPtr.Zero)
				Marshal.FreeHGlobal(args[2]);
			if (res != 0)
				throw new _ci(res, LastErrorText(handle));
			if (args[4] == System.IntPtr.Zero)
				return false;
			return true;
		}
	}
}
