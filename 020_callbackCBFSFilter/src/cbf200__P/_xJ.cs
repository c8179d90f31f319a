/*
 * Wraps one native monitoring object: the constructor creates it with a static callback and a
 * GCHandle to this instance as context, and later calls go through the resulting handle. Property
 * accessors pass a property id, plus an index for per-item values, to shared Get and Set exports
 * and turn a nonzero last-error code into a _ci exception. Method calls pack arguments into a
 * pointer array for the Do export and read results back from that array. Native events enter _KH,
 * which forwards decoded arguments to the _jg owner or to streams in _streams and writes back
 * result codes.
 */
namespace cbf200__P {

using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


/// <summary>
/// Holds two linked resources, the native handle and a GCHandle to itself, and releases both in
/// _Yf; most members test _handle against zero first, so calls after release fall back to defaults
/// instead of reaching the native library.
/// </summary>
internal class _xJ : IDisposable {
	/// <summary>
	/// Base name for every native import in the class except the three used only to preload other
	/// libraries.
	/// </summary>
	private const string LibraryName
		= "cbfsfilter20";

	/// <summary>
	/// Its IntPtr form is the context passed to NativeCreate and comes back as the first argument
	/// of _KH, which casts it back to this instance. A normal handle roots the object, so it stays
	/// reachable until _Yf frees it.
	/// </summary>
	private System.Runtime.InteropServices.GCHandle _selfHandle;
	/// <summary>
	/// Receiver of every Fire call made from _KH; when it is null the callback returns 0 without
	/// dispatching anything.
	/// </summary>
	private _jg _owner;
	/// <summary>
	/// Set at the end of _Yf so that a second call skips the native destroy and the GCHandle free.
	/// </summary>
	private bool _disposed = false;

	/// <summary>
	/// Helper objects built from this instance at the end of the constructor and handed out
	/// unchanged by _6e and _Qn.
	/// </summary>
	private _Po _poHelper;
	private _oI _oiHelper;

	/// <summary>
	/// Native object pointer; it is zero before creation succeeds and after _Yf, and accessors test
	/// it so they return 0, false, an empty string or null instead of calling native code.
	/// </summary>
	IntPtr _handle = IntPtr.Zero;
	/// <summary>
	/// Holding the delegate in an instance field keeps it from being garbage collected while the
	/// native side can still call the function pointer made from it; the delegate wraps the static
	/// _KH.
	/// </summary>
	unsafe _fc _callback = _KH;
	/// <summary>
	/// Flag written by _hf and read back by _e; it starts out true.
	/// </summary>
	bool _enabled = true;

	/// <summary>
	/// Null until IsNonWindows first runs; after that it caches whether the process is on a
	/// non-Windows platform.
	/// </summary>
	static bool? _isNonWindows;

	/// <summary>
	/// Maps the integer id that stream events read from their first argument to the Stream they act
	/// on; an id with no entry resolves to null.
	/// </summary>
	private Dictionary<int, Stream> _streams = new Dictionary<int, Stream>();

	/// <summary>
	/// Creates the native object; the callback and context pair is how native events find this
	/// instance, the name is passed as null, and mode is 0 on non-Windows and 1 on Windows.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Create", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern IntPtr NativeCreate(_fc callback, IntPtr context, [MarshalAs(UnmanagedType.LPStr)] string name, int mode);

	/// <summary>
	/// Releases the native object; it is called from _Yf under the instance lock, and its return
	/// code is ignored there.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Destroy", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeDestroy(IntPtr handle);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_CheckIndex", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeCheckIndex(IntPtr handle, int propertyId, int index);

	/// <summary>
	/// Every Get declaration targets one export and differs only in how the return is marshalled:
	/// 32-bit values come back as the return value, while 64-bit values are written through the
	/// result pointer.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Get", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static unsafe extern int NativeGetInt(IntPtr handle, int propertyId, int index, int length, [Out] long * result);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Get", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static unsafe extern int NativeGetInt2(IntPtr handle, int propertyId, int index, int length, [Out] long * result);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Get", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static unsafe extern int NativeGetInt3(IntPtr handle, int propertyId, int index, int length, [Out] long * result);

	/// <summary>
	/// Callers discard the IntPtr return; the 64-bit property value is read from the long that
	/// result points to.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Get", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static unsafe extern IntPtr NativeGetLong(IntPtr handle, int propertyId, int index, int length, [Out] long * result);

	/// <summary>
	/// The return is marshalled as a bool, which by default reads a four-byte value where any
	/// nonzero value is true.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Get", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static unsafe extern bool NativeGetBool(IntPtr handle, int propertyId, int index, int length, [Out] long * result);

	/// <summary>
	/// Returns a pointer to a native ANSI string that callers convert with PtrToStringAnsi; the
	/// Unicode form below is used with property ids offset by 10000.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Get", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static unsafe extern IntPtr NativeGetAnsi(IntPtr handle, int propertyId, int index, int length, [Out] long * result);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Get", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	private static unsafe extern IntPtr NativeGetUnicode(IntPtr handle, int propertyId, int index, int length, [Out] long * result);

	/// <summary>
	/// Unlike the other Get forms, the length is passed by pointer, so the native side can report a
	/// byte count back.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Get", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static unsafe extern IntPtr NativeGetBytes(IntPtr handle, int propertyId, int index, int * length, [Out] long * result);

	/// <summary>
	/// Set forms take the value directly in the fourth argument; every call in this class passes 0
	/// as the length.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Set", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetInt(IntPtr handle, int propertyId, int index, int value, int length);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Set", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetInt2(IntPtr handle, int propertyId, int index, int value, int length);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Set", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetInt3(IntPtr handle, int propertyId, int index, int value, int length);

	/// <summary>
	/// AsAny lets the marshaller pass an object such as a string, an array or a formatted class as
	/// a pointer to its data.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Set", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetObject(IntPtr handle, int propertyId, int index, [MarshalAs(UnmanagedType.AsAny)] object value, int length);

	/// <summary>
	/// Passing by ref sends the address of the 64-bit value instead of the value itself.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Set", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetLong(IntPtr handle, int propertyId, int index, ref long value, int length);

	/// <summary>
	/// The bool is marshalled as a four-byte integer, 1 for true and 0 for false.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Set", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetBool(IntPtr handle, int propertyId, int index, bool value, int length);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Set", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetAnsi(IntPtr handle, int propertyId, int index, [MarshalAs(UnmanagedType.LPStr)] string value, int length);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Set", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	private static extern int NativeSetUnicode(IntPtr handle, int propertyId, int index, [MarshalAs(UnmanagedType.LPWStr)] string value, int length);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Set", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetPtr(IntPtr handle, int propertyId, int index, IntPtr value, int length);

	/// <summary>
	/// Runs a native method by id: args carries inputs in its leading slots and receives outputs in
	/// later ones, lengths gives per-slot byte counts, and result receives a 64-bit return when the
	/// caller supplies one.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_Do", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static unsafe extern int NativeDo(IntPtr handle, int methodId, int argCount, IntPtr * args, int* lengths, [Out] long* result);

	/// <summary>
	/// Two declarations of one export differ only in the encoding used for text; EvtStr picks
	/// between them.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_EvtStr", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern IntPtr NativeEvtStrAnsi(IntPtr handle, int id, [MarshalAs(UnmanagedType.LPStr)] string text, int option);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_EvtStr", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	private static extern IntPtr NativeEvtStrUnicode(IntPtr handle, int id, [MarshalAs(UnmanagedType.LPWStr)] string text, int option);

	/// <summary>
	/// The last-error pair describes the most recent failed Get, Set or Do call, and the wrappers
	/// read it right after each call.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_GetLastErrorCode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeGetLastErrorCode(IntPtr handle);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_GetLastError", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern IntPtr NativeGetLastError(IntPtr handle);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_SetLastErrorAndCode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetLastErrorAndCode(IntPtr handle, int code, [MarshalAs(UnmanagedType.LPStr)] string message);

	/// <summary>
	/// The event-error pair is set through _TA while a callback runs, and _KH returns its code as
	/// the callback's result.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_GetEventErrorCode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeGetEventErrorCode(IntPtr handle);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_GetEventError", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern IntPtr NativeGetEventError(IntPtr handle);

	[DllImport(LibraryName, EntryPoint = "CBFSFilter_CBMonitor_SetEventErrorAndCode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	private static extern int NativeSetEventErrorAndCode(IntPtr handle, int code, [MarshalAs(UnmanagedType.LPStr)] string message);

	/// <summary>
	/// These three imports name functions in other native libraries and are called only by
	/// PreloadNativeLibraries; calling each one makes the runtime load its library into the
	/// process.
	/// </summary>
	[DllImport("crypto", EntryPoint = "X509_TRUST_cleanup")]
	protected static extern void _FI();

	[DllImport("ssl", EntryPoint = "SSL_load_error_strings")]
	protected static extern void _TM();

	[DllImport("libz", EntryPoint = "inflateEnd")]
	protected static extern int _ij(IntPtr flush);

	private void EmptyHook() {
	}

	/// <summary>
	/// Option 1 sends the text as ANSI and option 2 as UTF-16, and the same option is passed on to
	/// native code; any other value, such as 0, throws _ci with code -1.
	/// </summary>
	private static IntPtr EvtStr(IntPtr handle, int id, string text, int option) {
		switch (option) {
			case 1: return NativeEvtStrAnsi(handle, id, text, option);
			case 2: return NativeEvtStrUnicode(handle, id, text, option);
		}

		throw new _ci(-1, "Fatal error: invalid EvtStr option.");
	}

	/// <summary>
	/// Copies text into a native buffer without a terminating zero and returns the count written:
	/// UTF-8 bytes on non-Windows, and UTF-16 characters on Windows, where size is also counted in
	/// characters.
	/// </summary>
	private static unsafe int MarshalString(string text, IntPtr buffer, int size)
	{
		// Null or empty text, or a missing buffer, writes nothing and reports 0.
		if (String.IsNullOrEmpty(text) || buffer == IntPtr.Zero)
		{
			return 0;
		}

		// On this path size is a byte capacity, and UTF-8 may need more bytes than characters, for
		// example "é" needs 2; GetBytes throws ArgumentException when the result does not fit.
		if (IsNonWindows())

		{
			fixed (char * source = text)

			{
				return System.Text.Encoding.UTF8.GetBytes(source, text.Length, (byte *)(void *)buffer, size);

			}
		}

		// The check compares characters with characters, so "abc" passes with size 3 and throws
		// with size 2.
		if (text.Length > size)
		{
			throw new System.ArgumentException("Cannot marshal string, too large for destination buffer.");
		}

		fixed (char * chars = text)

		{
			// The byte capacity is size times two because each UTF-16 char takes two bytes; "abc"
			// writes 6 bytes and the method returns 3.
			System.Text.Encoding.Unicode.GetBytes(chars, text.Length, (byte *)(void *)buffer, size * 2);
			return text.Length;
		}
	}

	/// <summary>
	/// Converts to a file time and returns 0 wherever ToFileTimeUtc would throw because the instant
	/// falls before 1601 in UTC.
	/// </summary>
	private static long ToFileTime(DateTime value)

	{
		// Unspecified and UTC values are taken as UTC, so only their own year matters; Local
		// values are judged after conversion, so a Local time 30 minutes into 1601 in a zone one
		// hour ahead of UTC falls in 1600 and yields 0.
		if (value.Kind == DateTimeKind.Local || value.Year < 1601) {
			if (value.Kind != DateTimeKind.Local || value.ToUniversalTime().Year < 1601) {
				return 0;
			}
		}

		// ToFileTimeUtc converts Local values to UTC itself, so both kinds give a UTC count of
		// 100-nanosecond ticks since 1601.
		return value.ToFileTimeUtc();
	}

	/// <summary>
	/// Converts the native ANSI last-error text into a managed string; String.Copy yields a string
	/// object separate from the one PtrToStringAnsi returned.
	/// </summary>
	private string GetLastError(IntPtr handle) {
		return String.Copy(Marshal.PtrToStringAnsi(NativeGetLastError(handle)));
	}

	private int GetLastErrorCode(IntPtr handle) {
		return NativeGetLastErrorCode(handle);
	}

	/// <summary>
	/// Works like GetLastError, but reads the error recorded during an event callback.
	/// </summary>
	private string GetEventError(IntPtr handle) {
		return String.Copy(Marshal.PtrToStringAnsi(NativeGetEventError(handle)));
	}

	private int GetEventErrorCode(IntPtr handle) {
		return NativeGetEventErrorCode(handle);
	}

	/// <summary>
	/// Records error as the pending event error: null clears it to code 0 with no message,
	/// otherwise the _cg() code and the _YB() message are stored, and _KH later returns that code.
	/// </summary>
	public void _TA(_ci error) {
		if (error == null) {
			NativeSetEventErrorAndCode(_handle, 0, null);
		} else {
			NativeSetEventErrorAndCode(_handle, error._cg(), error._YB());
		}
	}

	/// <summary>
	/// Throws any pending event error after clearing it, so the same error is not raised again on a
	/// later check.
	/// </summary>
	private void ThrowPendingEventError() {
		_ci error = _aG();
		if (error != null) {
			// Clearing has to come before the throw, because nothing after the throw would run.
			_TA(null);
			throw error;
		}
	}

	/// <summary>
	/// Builds a _ci from the pending event error, or returns null when there is no handle or the
	/// code is 0; it does not clear the error.
	/// </summary>
	protected _ci _aG() {
		if (_handle == IntPtr.Zero) {
			return null;
		}

		int code = GetEventErrorCode(_handle);
		if (code != 0) {
			return new _ci(code, GetEventError(_handle));
		}

		return null;
	}

	public void _hf(bool value) {
		_enabled = value;
	}

	public bool _e() { return _enabled; }

	/// <summary>
	/// obj must be the _jg owner, or the cast throws InvalidCastException before anything is
	/// allocated. The GCHandle is made before NativeCreate because its value is the context.
	/// </summary>
	public unsafe _xJ(object obj, object param, string lic)
	{
		_owner = (_jg)obj;
		_selfHandle = GCHandle.Alloc(this);

		// A zero result means creation failed, and a _ci with code -1 is thrown.
		_handle = NativeCreate(_callback, (IntPtr)_selfHandle, null, IsNonWindows() ? 0 : 1);
		if (_handle == IntPtr.Zero) {
			throw new _ci(-1, "Fatal error: cannot create internal object.");
		}

		// Property 249 receives lic as an ANSI string right after creation; its return code is not
		// checked.
		NativeSetAnsi(_handle, 249, 0, lic, 0);

		// The helpers are built last, once _handle is valid, because each one receives this
		// instance.
		_poHelper = new _Po(this);
		_oiHelper = new _oI(this);
	}

	/// <summary>
	/// Releases native resources with disposing set to false; _Yf handles both paths the same way.
	/// </summary>
	~_xJ() {
		_Yf(false);
	}

	/// <summary>
	/// Runs PreloadNativeLibraries once per process and swallows any exception, so a missing or
	/// incomplete helper library does not stop the type from initializing.
	/// </summary>
	static _xJ()
	{
		try {
			PreloadNativeLibraries();
		}
		catch {}
	}

	private static void PreloadNativeLibraries()
	{
		// Mono is detected by looking up its runtime type; only Mono on Unix or MacOSX takes the
		// preload path, and every other case does nothing here.
		bool isMono = System.Type.GetType("Mono.Runtime") != null;
		if (isMono && (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX))
		{
			// Calling one function from each library makes the runtime load that library; the
			// return value and the effect of each call are not used.
			_ij(IntPtr.Zero);
			_FI();
			_TM();
		}
	}

	/// <summary>
	/// Evaluated once and cached in _isNonWindows; concurrent first calls may each compute the
	/// answer, but they all store the same value.
	/// </summary>
	private static bool IsNonWindows() {
		if (!_isNonWindows.HasValue) {
			_isNonWindows = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
		}
		
		return _isNonWindows.Value;
	}

	/// <summary>
	/// Releases native resources and then suppresses finalization, so the finalizer does not run
	/// _Yf again.
	/// </summary>
	public void Dispose() {
		_Yf(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Destroys the native object if one exists, zeroes _handle, frees the GCHandle and then marks
	/// the instance disposed; the disposing flag does not change what happens.
	/// </summary>
	public void _Yf(bool disposing) {
		// The _disposed check keeps the release from running twice, and the lock serializes the
		// release with any other code that locks on this instance.
		if (!_disposed) {
			lock (this) {
				if (_handle != IntPtr.Zero) {
					NativeDestroy(_handle);
				}

				// With the handle zeroed, the accessors and most Do wrappers fall back to their
				// defaults rather than use a destroyed object.
				_handle = IntPtr.Zero;
				// Freeing the GCHandle ends the rooting of this instance, so it can be collected
				// once other references are gone.
				_selfHandle.Free();
			}
		}

		_disposed = true;
	}

	/// <summary>
	/// Reads a 32-bit stream id from the native pointer and resolves it through _sE.
	/// </summary>
	internal Stream _CH(IntPtr ptr) {
		return _sE(Marshal.ReadInt32(ptr));
	}

	/// <summary>
	/// Returns the stream registered under id, or null when there is none, because TryGetValue
	/// leaves stream null on a miss.
	/// </summary>
	internal Stream _sE(int id)
	{
		Stream stream = null;
		_streams.TryGetValue(id, out stream);
		return stream;
	}

	/// <summary>
	/// Native entry point for callbacks: handle is the context from NativeCreate, eventId selects
	/// the case, args holds one pointer-sized slot per parameter, and lengths holds byte counts
	/// used by the stream cases. Slots are read before the handler runs and written back after it,
	/// and the return value is the event error code.
	/// </summary>
	internal static unsafe int _KH(IntPtr handle, int eventId, int paramCount, IntPtr* args, int* lengths)

	{
		_xJ self = (_xJ)((GCHandle)handle).Target;
		// Without a target or an owner there is nowhere to dispatch, so 0 is returned as success.
		if (self == null || self._owner == null)
		{
			return 0;
		}

		// Thread affinity is held while managed handlers run on a native thread. The matching
		// EndThreadAffinity below runs on every path; an exception is stored as the event error.
		System.Threading.Thread.BeginThreadAffinity();

		try
		{
		// Ids 500 to 506 act on streams from _streams, ids 1 to 35 map to the owner's Fire
		// methods, and any other id does nothing and returns the current event error.
		switch (eventId)
		{
			// Read: lengths[1] is the requested count. A request of 4096 allocates 4096 bytes; if
			// the stream returns 100, lengths[1] becomes 100, while all 4096 bytes, zeros after
			// the first 100, are copied to args[1].
			case 500:
			{
				// A missing id gives null here, and the Read call then throws; the catch below
				// stores that as event error -1.
				Stream stream = self._CH(*args);
				byte[] buffer = new byte[lengths[1]];
				lengths[1] = stream.Read(buffer, 0, buffer.Length);
				Marshal.Copy(buffer, 0, args[1], buffer.Length);
				break;
			}
			// Write: copies lengths[1] bytes from the native buffer, writes all of them and
			// reports that full count back.
			case 501:
			{
				Stream stream = self._CH(*args);
				byte[] buffer = new byte[lengths[1]];
				Marshal.Copy(args[1], buffer, 0, lengths[1]);
				stream.Write(buffer, 0, buffer.Length);
				lengths[1] = buffer.Length;
				break;
			}
			// Seek: args[1] points to a 64-bit offset and args[2] to a 32-bit origin cast to
			// SeekOrigin, so 0, 1 and 2 mean Begin, Current and End.
			case 502:
			{
				Stream stream = self._CH(*args);
				long offset = Marshal.ReadInt64(args[1]);
				SeekOrigin origin = (SeekOrigin)Marshal.ReadInt32(args[2]);
				// The new position is written back over the offset slot as a pointer-sized value.
				Marshal.WriteIntPtr(args[1], (IntPtr)stream.Seek(offset, origin));
				break;
			}
			case 503:
			// Flushes the stream named by the id in the first argument.
			self._CH(*args).Flush();
			break;
			case 504:
			{
				Stream stream = self._CH(*args);
				// Close is the only stream case that checks for a missing stream, and it does
				// nothing in that case.
				if(stream != null) {
					stream.Close();
				}
				break;
			}
			// Length: the length of the stream is written through args[1] as a pointer-sized
			// value.
			case 506:
			{
				Stream stream = self._CH(*args);
				Marshal.WriteIntPtr(args[1], (IntPtr)stream.Length);
				break;
			}
			// The volume name is ANSI on non-Windows and UTF-16 on Windows, the rule every string
			// in these cases follows; args[1] holds the result code itself, not a pointer to it.
			case 1: {
				String volumeName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				IntPtr resultCode = args[1];
				// A one-element array lets the handler change the result code: the Fire method
				// receives the array, and element 0 is read back afterwards.
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireAfterFilterAttachToVolume(volumeName, resultBox);
				resultCode = (IntPtr)resultBox[0];
				// Writing the slot back is how native code sees the handler's result; without it
				// the original value would stand.
				args[1] = resultCode;
				break;
			}
			case 2: {
				String volumeName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				IntPtr resultCode = args[1];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireAfterFilterDetachFromVolume(volumeName, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[1] = resultCode;
				break;
			}
			case 3: {
				String volumeName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				// Any nonzero slot counts as true; after the handler runs, true is written back as
				// 1 and false as 0.
				bool attach = (args[1] != IntPtr.Zero);
				IntPtr resultCode = args[2];
				bool[] attachBox = new bool[] {
					attach
				};
				int[] resultBox = new int[] {
					(int)resultCode
				};
				// The attach flag and the result code are both boxed, so the handler can change
				// either one; clearing attachBox[0], for example, turns args[1] into zero.
				self._owner.FireBeforeFilterAttachToVolume(volumeName, attachBox, resultBox);
				attach = attachBox[0];
				resultCode = (IntPtr)resultBox[0];
				args[1] = attach ? (IntPtr)1 : IntPtr.Zero;
				args[2] = resultCode;
				break;
			}
			case 4: {
				// Error event: the code comes by value in args[0] and the description in args[1],
				// and nothing is written back.
				IntPtr errorCode = args[0];
				String description = IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]);
				self._owner.FireError((int)errorCode, description);
				break;
			}
			// Filter start has no name argument, so its result code sits in args[0]; filter stop
			// below uses the same layout.
			case 5: {
				IntPtr resultCode = args[0];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireFilterStart(resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[0] = resultCode;
				break;
			}
			case 6: {
				IntPtr resultCode = args[0];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireFilterStop(resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[0] = resultCode;
				break;
			}
			case 7: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				// Here args[1] is a flag and args[2] a status, both passed by value; only the
				// result code in args[3] is written back.
				bool deleteFlag = (args[1] != IntPtr.Zero);
				int status = (int)args[2];
				IntPtr resultCode = args[3];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyCanFileBeDeleted(fileName, deleteFlag, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[3] = resultCode;
				break;
			}
			case 8: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				IntPtr resultCode = args[1];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyCleanupFile(fileName, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[1] = resultCode;
				break;
			}
			case 9: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				IntPtr resultCode = args[1];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyCloseFile(fileName, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[1] = resultCode;
				break;
			}
			// Create and open events carry six values by value in args[1] to args[6] and the
			// result code in args[7].
			case 10: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				int access = (int)args[1];
				int attributes = (int)args[2];
				int shareMode = (int)args[3];
				int options = (int)args[4];
				int disposition = (int)args[5];
				int status = (int)args[6];
				IntPtr resultCode = args[7];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyCreateFile(fileName, access, attributes, shareMode, options, disposition, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[7] = resultCode;
				break;
			}
			case 11: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				String linkName = IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]);
				int status = (int)args[2];
				IntPtr resultCode = args[3];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyCreateHardLink(fileName, linkName, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[3] = resultCode;
				break;
			}
			case 12: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				IntPtr resultCode = args[1];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyDeleteFile(fileName, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[1] = resultCode;
				break;
			}
			// Enumeration entries pass their four times, size, allocation size and file id through
			// pointers to 64-bit values, while attributes and status come by value.
			case 13: {
				String directoryName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]);
				// FromFileTimeUtc throws for a negative file time, which the catch below turns
				// into event error -1; a value of 0 gives the file time epoch.
				DateTime creationTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[2]));
				DateTime lastAccessTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[3]));
				DateTime lastWriteTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[4]));
				DateTime changeTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[5]));
				long size = (long)Marshal.ReadInt64(args[6]);
				long allocationSize = (long)Marshal.ReadInt64(args[7]);
				long fileId = (long)Marshal.ReadInt64(args[8]);
				int attributes = (int)args[9];
				int status = (int)args[10];
				IntPtr resultCode = args[11];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyEnumerateDirectory(directoryName, fileName, creationTime, lastAccessTime, lastWriteTime, changeTime, size, allocationSize, fileId, attributes, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[11] = resultCode;
				break;
			}
			case 14: {
				String volumeName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				IntPtr resultCode = args[1];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyFilterAttachToVolume(volumeName, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[1] = resultCode;
				break;
			}
			case 15: {
				String volumeName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				IntPtr resultCode = args[1];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyFilterDetachFromVolume(volumeName, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[1] = resultCode;
				break;
			}
			// Control-code events forward the input and output buffers as raw addresses, not
			// copies, together with their lengths and extra values, so the handler works on native
			// memory directly.
			case 16: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				int controlCode = (int)args[1];
				// A zero slot becomes IntPtr.Zero, and any other value becomes the same address.
				IntPtr inputBuffer = (long)args[2] == 0L ? IntPtr.Zero : new IntPtr((long)args[2]);
				int inputLength = (int)args[3];
				int inputExtra = (int)args[4];
				IntPtr outputBuffer = (long)args[5] == 0L ? IntPtr.Zero : new IntPtr((long)args[5]);
				int outputLength = (int)args[6];
				int outputExtra = (int)args[7];
				int status = (int)args[8];
				IntPtr resultCode = args[9];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyFsctl(fileName, controlCode, inputBuffer, inputLength, inputExtra, outputBuffer, outputLength, outputExtra, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[9] = resultCode;
				break;
			}
			// Security events pass the address and length of a descriptor buffer, and the result
			// code is in the sixth slot.
			case 17: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				int securityInformation = (int)args[1];
				IntPtr buffer = (long)args[2] == 0L ? IntPtr.Zero : new IntPtr((long)args[2]);
				int bufferLength = (int)args[3];
				int status = (int)args[4];
				IntPtr resultCode = args[5];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyGetFileSecurity(fileName, securityInformation, buffer, bufferLength, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[5] = resultCode;
				break;
			}
			case 18: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				// Sizes are read through pointers as 64-bit values, so they keep full width even
				// in a 32-bit process, where a slot holds only 32 bits.
				long size = (long)Marshal.ReadInt64(args[1]);
				long allocationSize = (long)Marshal.ReadInt64(args[2]);
				int status = (int)args[3];
				IntPtr resultCode = args[4];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyGetFileSizes(fileName, size, allocationSize, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[4] = resultCode;
				break;
			}
			case 19: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				int controlCode = (int)args[1];
				IntPtr inputBuffer = (long)args[2] == 0L ? IntPtr.Zero : new IntPtr((long)args[2]);
				int inputLength = (int)args[3];
				int inputExtra = (int)args[4];
				IntPtr outputBuffer = (long)args[5] == 0L ? IntPtr.Zero : new IntPtr((long)args[5]);
				int outputLength = (int)args[6];
				int outputExtra = (int)args[7];
				int status = (int)args[8];
				IntPtr resultCode = args[9];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyIoctl(fileName, controlCode, inputBuffer, inputLength, inputExtra, outputBuffer, outputLength, outputExtra, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[9] = resultCode;
				break;
			}
			// Lock events read offset, length and key as 64-bit values through pointers; the two
			// flags are slots where nonzero means true.
			case 20: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				long offset = (long)Marshal.ReadInt64(args[1]);
				long length = (long)Marshal.ReadInt64(args[2]);
				long key = (long)Marshal.ReadInt64(args[3]);
				bool failImmediately = (args[4] != IntPtr.Zero);
				bool exclusive = (args[5] != IntPtr.Zero);
				int status = (int)args[6];
				IntPtr resultCode = args[7];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyLock(fileName, offset, length, key, failImmediately, exclusive, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[7] = resultCode;
				break;
			}
			case 21: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				int access = (int)args[1];
				int attributes = (int)args[2];
				int shareMode = (int)args[3];
				int options = (int)args[4];
				int disposition = (int)args[5];
				int status = (int)args[6];
				IntPtr resultCode = args[7];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyOpenFile(fileName, access, attributes, shareMode, options, disposition, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[7] = resultCode;
				break;
			}
			case 22: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				int infoClass = (int)args[1];
				IntPtr buffer = (long)args[2] == 0L ? IntPtr.Zero : new IntPtr((long)args[2]);
				int bufferLength = (int)args[3];
				int validLength = (int)args[4];
				int status = (int)args[5];
				IntPtr resultCode = args[6];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyQueryFileInfo(fileName, infoClass, buffer, bufferLength, validLength, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[6] = resultCode;
				break;
			}
			// Read and write events carry the counts, direction and status by value; only the
			// position sits behind a pointer.
			case 23: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				long position = (long)Marshal.ReadInt64(args[1]);
				int bytesToRead = (int)args[2];
				int bytesRead = (int)args[3];
				int direction = (int)args[4];
				int status = (int)args[5];
				IntPtr resultCode = args[6];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyReadFile(fileName, position, bytesToRead, bytesRead, direction, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[6] = resultCode;
				break;
			}
			case 24: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				String newFileName = IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]);
				int status = (int)args[2];
				IntPtr resultCode = args[3];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyRenameOrMoveFile(fileName, newFileName, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[3] = resultCode;
				break;
			}
			case 25: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				long allocationSize = (long)Marshal.ReadInt64(args[1]);
				int status = (int)args[2];
				IntPtr resultCode = args[3];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifySetAllocationSize(fileName, allocationSize, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[3] = resultCode;
				break;
			}
			case 26: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				DateTime creationTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[1]));
				DateTime lastAccessTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[2]));
				DateTime lastWriteTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[3]));
				DateTime changeTime = DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[4]));
				int attributes = (int)args[5];
				int status = (int)args[6];
				IntPtr resultCode = args[7];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifySetFileAttributes(fileName, creationTime, lastAccessTime, lastWriteTime, changeTime, attributes, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[7] = resultCode;
				break;
			}
			case 27: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				int infoClass = (int)args[1];
				IntPtr buffer = (long)args[2] == 0L ? IntPtr.Zero : new IntPtr((long)args[2]);
				int bufferLength = (int)args[3];
				int validLength = (int)args[4];
				int status = (int)args[5];
				IntPtr resultCode = args[6];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifySetFileInfo(fileName, infoClass, buffer, bufferLength, validLength, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[6] = resultCode;
				break;
			}
			case 28: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				int securityInformation = (int)args[1];
				IntPtr buffer = (long)args[2] == 0L ? IntPtr.Zero : new IntPtr((long)args[2]);
				int bufferLength = (int)args[3];
				int status = (int)args[4];
				IntPtr resultCode = args[5];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifySetFileSecurity(fileName, securityInformation, buffer, bufferLength, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[5] = resultCode;
				break;
			}
			case 29: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				long size = (long)Marshal.ReadInt64(args[1]);
				int status = (int)args[2];
				IntPtr resultCode = args[3];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifySetFileSize(fileName, size, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[3] = resultCode;
				break;
			}
			case 30: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				int status = (int)args[1];
				IntPtr resultCode = args[2];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyUnlockAll(fileName, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[2] = resultCode;
				break;
			}
			case 31: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				long key = (long)Marshal.ReadInt64(args[1]);
				int status = (int)args[2];
				IntPtr resultCode = args[3];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyUnlockAllByKey(fileName, key, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[3] = resultCode;
				break;
			}
			case 32: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				long offset = (long)Marshal.ReadInt64(args[1]);
				long length = (long)Marshal.ReadInt64(args[2]);
				long key = (long)Marshal.ReadInt64(args[3]);
				int status = (int)args[4];
				IntPtr resultCode = args[5];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyUnlockSingle(fileName, offset, length, key, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[5] = resultCode;
				break;
			}
			case 33: {
				String fileName = IsNonWindows() ? Marshal.PtrToStringAnsi(*args) : Marshal.PtrToStringUni(*args);
				long position = (long)Marshal.ReadInt64(args[1]);
				int bytesToWrite = (int)args[2];
				int bytesWritten = (int)args[3];
				int direction = (int)args[4];
				int status = (int)args[5];
				IntPtr resultCode = args[6];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireNotifyWriteFile(fileName, position, bytesToWrite, bytesWritten, direction, status, resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[6] = resultCode;
				break;
			}
			// Worker-thread creation returns its result code through args[0]; termination in the
			// next case has no arguments and writes nothing back.
			case 34: {
				IntPtr resultCode = args[0];
				int[] resultBox = new int[] {
					(int)resultCode
				};
				self._owner.FireWorkerThreadCreation(resultBox);
				resultCode = (IntPtr)resultBox[0];
				args[0] = resultCode;
				break;
			}
			case 35:
			{
				self._owner.FireWorkerThreadTermination();
				break;
			}

			// This id is accepted but has no action.
			case 505: {
				break;

			}

			
		}
		}
		catch (Exception e)
		{
			// Any exception from a handler or a stream becomes the pending event error: a _ci
			// keeps its own code and message, and anything else is wrapped with code -1 and its
			// message.
			self._TA(e as _ci ?? new _ci(-1, e.Message));
		}
		finally
		{
			System.Threading.Thread.EndThreadAffinity();
		}
		// Returns the pending event error code, 0 when nothing failed; the code is read back
		// rather than tracked locally, so an error stored earlier and not yet cleared is also
		// returned.
		return self.GetEventErrorCode(self._handle);
	}

  /// <summary>
  /// Returns the body name of the encoding for the code page in property 2010, or null when there
  /// is no handle or anything in the lookup throws.
  /// </summary>
  internal unsafe string _2d() {
    if (_handle == IntPtr.Zero)
      return null;
    try {
        int cp = NativeGetInt(_handle, 2010, 0, 0, null);
        // On non-Windows a code page of 0 is replaced with 28591, which Encoding.GetEncoding maps
        // to ISO-8859-1; on Windows 0 passes through, and GetEncoding(0) returns the default
        // encoding.
        if (cp == 0 && IsNonWindows())
            cp = 28591;
        return System.Text.Encoding.GetEncoding(cp).BodyName;
    }
    catch {
      // Code pages that GetEncoding does not support make it throw, and they end here as null.
      return null;
    }
  }

  /// <summary>
  /// Reads property 2011 as ANSI on every platform, unlike the per-file string properties, which
  /// switch encoding by platform.
  /// </summary>
  internal unsafe string _2c() {
    if (_handle == IntPtr.Zero)
      return null;
    IntPtr p = NativeGetAnsi(_handle, 2011, 0, 0, null);
    // The last-error code is read right after the Get call so that it describes this call; a
    // nonzero code becomes a _ci with that code and the last-error text.
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return Marshal.PtrToStringAnsi(p);
  }

  /// <summary>
  /// Set errors come back as the call's return value, so no separate error-code read is needed.
  /// </summary>
  internal void _xg(string value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetAnsi(_handle, 2011, 0, (string) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Boolean property 1; with no handle it reports false without calling native code.
  /// </summary>
  internal unsafe bool _Rk() {
    if (_handle == IntPtr.Zero)
      return false;
    // The value and the error status come from separate calls, so the value is returned only after
    // the code check below passes.
    bool result = NativeGetBool(_handle, 1, 0, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _Ge(bool value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetBool(_handle, 1, 0, (bool) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Integer properties 2, 3 and 4 follow the same pattern with index 0; _Zb, _sC and _kc write
  /// them.
  /// </summary>
  internal unsafe int _sK() {
    if (_handle == IntPtr.Zero)
      return 0;
    int result = NativeGetInt(_handle, 2, 0, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _Zb(int value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetInt(_handle, 2, 0, (int) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe int _HF() {
    if (_handle == IntPtr.Zero)
      return 0;
    int result = NativeGetInt(_handle, 3, 0, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _sC(int value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetInt(_handle, 3, 0, (int) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe int _vE() {
    if (_handle == IntPtr.Zero)
      return 0;
    int result = NativeGetInt(_handle, 4, 0, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _kc(int value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetInt(_handle, 4, 0, (int) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Indexed getter: ccVersionIndex goes in the index argument, so property 5 holds one integer per
  /// index, and _pg writes the same slot.
  /// </summary>
  internal unsafe int _5(int ccVersionIndex) {
    if (_handle == IntPtr.Zero)
      return 0;
    int result = NativeGetInt(_handle, 5, ccVersionIndex, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _pg(int ccVersionIndex, int value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetInt(_handle, 5, ccVersionIndex, (int) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// 64-bit reads pass the address of a local that the native call fills; the local starts at 0.
  /// </summary>
  internal unsafe long _z(int ccVersionIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 6, ccVersionIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  /// <summary>
  /// value is passed by ref, so native code receives its address; the caller's variable is
  /// unaffected because it was copied into the parameter.
  /// </summary>
  internal void _Dl(int ccVersionIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 6, ccVersionIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// This string property uses id 7 with ANSI text on non-Windows and id 10007 with UTF-16 on
  /// Windows, and the plus-10000 rule holds for ids 10, 18 and 21 below; with no handle the result
  /// is an empty string.
  /// </summary>
  internal unsafe string _AI(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return "";
    IntPtr p = IsNonWindows() ? NativeGetAnsi(_handle, 7, fileIndex, 0, null) : NativeGetUnicode(_handle, 10007, fileIndex, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    // The decoding has to match the export used above, so the platform test is repeated here.
    return IsNonWindows() ? Marshal.PtrToStringAnsi(p) : Marshal.PtrToStringUni(p);
  }

  internal void _aK(int fileIndex, string value) {
    if (_handle == IntPtr.Zero)
      return;
    // Setting uses the same id and encoding pair as the getter on each platform.
    int ec = IsNonWindows() ? NativeSetAnsi(_handle, 7, fileIndex, (string) value, 0) : NativeSetUnicode(_handle, 10007, fileIndex, (string) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Per-file 64-bit properties 8, 9, 11, 12, 13, 17, 19, 20 and 22 to 24 share this shape:
  /// fileIndex selects the entry, and the value comes through the result pointer.
  /// </summary>
  internal unsafe long _bK(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 8, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _uM(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 8, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _6F(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 9, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _nf(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 9, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// The second per-file string property, id 10 or 10010 depending on the platform.
  /// </summary>
  internal unsafe string _Dj(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return "";
    IntPtr p = IsNonWindows() ? NativeGetAnsi(_handle, 10, fileIndex, 0, null) : NativeGetUnicode(_handle, 10010, fileIndex, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return IsNonWindows() ? Marshal.PtrToStringAnsi(p) : Marshal.PtrToStringUni(p);
  }

  internal void _Al(int fileIndex, string value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = IsNonWindows() ? NativeSetAnsi(_handle, 10, fileIndex, (string) value, 0) : NativeSetUnicode(_handle, 10010, fileIndex, (string) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _Fg(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 11, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _Ul(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 11, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _6h(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 12, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _aE(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 12, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _Cc(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 13, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _DO(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 13, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Non-indexed integer properties 14 and 15 are read and written with index 0.
  /// </summary>
  internal unsafe int _LD() {
    if (_handle == IntPtr.Zero)
      return 0;
    int result = NativeGetInt(_handle, 14, 0, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _KM(int value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetInt(_handle, 14, 0, (int) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe int _mG() {
    if (_handle == IntPtr.Zero)
      return 0;
    int result = NativeGetInt(_handle, 15, 0, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _VE(int value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetInt(_handle, 15, 0, (int) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Per-file integer property 16 takes its value from the return of the call, not through the
  /// result pointer.
  /// </summary>
  internal unsafe int _bc(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0;
    int result = NativeGetInt(_handle, 16, fileIndex, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _zg(int fileIndex, int value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetInt(_handle, 16, fileIndex, (int) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _yf(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 17, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _ug(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 17, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Per-file string property 18 or 10018, which _gE writes with the matching encoding.
  /// </summary>
  internal unsafe string _vH(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return "";
    IntPtr p = IsNonWindows() ? NativeGetAnsi(_handle, 18, fileIndex, 0, null) : NativeGetUnicode(_handle, 10018, fileIndex, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return IsNonWindows() ? Marshal.PtrToStringAnsi(p) : Marshal.PtrToStringUni(p);
  }

  internal void _gE(int fileIndex, string value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = IsNonWindows() ? NativeSetAnsi(_handle, 18, fileIndex, (string) value, 0) : NativeSetUnicode(_handle, 10018, fileIndex, (string) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _AD(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 19, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _ZM(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 19, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _wl(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 20, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _uK(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 20, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Per-file string property 21 or 10021, which _tG writes with the matching encoding.
  /// </summary>
  internal unsafe string _3i(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return "";
    IntPtr p = IsNonWindows() ? NativeGetAnsi(_handle, 21, fileIndex, 0, null) : NativeGetUnicode(_handle, 10021, fileIndex, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return IsNonWindows() ? Marshal.PtrToStringAnsi(p) : Marshal.PtrToStringUni(p);
  }

  internal void _tG(int fileIndex, string value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = IsNonWindows() ? NativeSetAnsi(_handle, 21, fileIndex, (string) value, 0) : NativeSetUnicode(_handle, 10021, fileIndex, (string) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _rK(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 22, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _TB(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 22, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _G(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 23, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _hO(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 23, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe long _nC(int fileIndex) {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 24, fileIndex, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _5B(int fileIndex, long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 24, fileIndex, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Boolean properties 25, 26 and 27 are read as four-byte values where nonzero is true, and their
  /// setters send 1 or 0.
  /// </summary>
  internal unsafe bool _Gf() {
    if (_handle == IntPtr.Zero)
      return false;
    bool result = NativeGetBool(_handle, 25, 0, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _eH(bool value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetBool(_handle, 25, 0, (bool) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe bool _Wf() {
    if (_handle == IntPtr.Zero)
      return false;
    bool result = NativeGetBool(_handle, 26, 0, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _4f(bool value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetBool(_handle, 26, 0, (bool) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  internal unsafe bool _0N() {
    if (_handle == IntPtr.Zero)
      return false;
    bool result = NativeGetBool(_handle, 27, 0, 0, null);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _DB(bool value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetBool(_handle, 27, 0, (bool) value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Property 28 is a single 64-bit value at index 0.
  /// </summary>
  internal unsafe long _YA() {
    if (_handle == IntPtr.Zero)
      return 0L;
    long result = 0;
    NativeGetLong(_handle, 28, 0, 0, & result);
    int ec = NativeGetLastErrorCode(_handle);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
    return result;
  }

  internal void _Kn(long value) {
    if (_handle == IntPtr.Zero)
      return;
    int ec = NativeSetLong(_handle, 28, 0, ref value, 0);
    if (ec != 0)
      throw new _ci(ec, GetLastError(_handle));
  }

  /// <summary>
  /// Return the helper objects built in the constructor; they are never rebuilt.
  /// </summary>
  internal _Po _6e() {
    return _poHelper;
  }

  internal _oI _Qn() {
    return _oiHelper;
  }

  /// <summary>
  /// Do wrappers follow one pattern: each string input becomes a newly allocated native copy, each
  /// 64-bit input a pointer to eight allocated bytes, and the method id is the base id on
  /// non-Windows and 10000 plus it on Windows. Here method 2 or 10002 gets fileName and size, and
  /// its answer is in args[2].
  /// </summary>
  public unsafe bool _8J(string fileName, long size) {
    IntPtr* args = stackalloc IntPtr[3];
    int* lengths = stackalloc int[3];
    // lengths is zeroed explicitly, so no per-slot byte counts go with these inputs.
    for (int i = 0; i <= 2; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(fileName + "\0") : Marshal.StringToHGlobalUni(fileName + "\0");
    // The 64-bit size is written into its own allocation, so its full width survives in a 32-bit
    // process, where a slot holds only 32 bits.
    args[1] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[1], size);
    // With no handle the native call is skipped and result stays 0, so no exception follows.
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 2 : 10002, 2, args, lengths, null);
    // The unmanaged copies are freed before the result is checked, so the throw below does not
    // leave them allocated.
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (args[1] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[1]);
    // After a nonzero result, the error text is fetched from the native last-error.
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    // Any nonzero output slot means true.
    if (args[2] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 3 or 10003 takes two strings and five 64-bit values, each in its own allocation, and
  /// answers in args[7]; argCount is 7 because the answer slot is not an input.
  /// </summary>
  public unsafe bool _ND(string fileName, string sourceFileName, long creationTime, long lastAccessTime, long lastWriteTime, long changeTime, long allocationSize) {
    IntPtr* args = stackalloc IntPtr[8];
    int* lengths = stackalloc int[8];
    for (int i = 0; i <= 7; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(fileName + "\0") : Marshal.StringToHGlobalUni(fileName + "\0");
    args[1] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(sourceFileName + "\0") : Marshal.StringToHGlobalUni(sourceFileName + "\0");
    args[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[2], creationTime);
    args[3] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[3], lastAccessTime);
    args[4] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[4], lastWriteTime);
    args[5] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[5], changeTime);
    args[6] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[6], allocationSize);
    // Slots 0 to 6 are freed one by one below, each only if it holds an allocation.
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 3 : 10003, 7, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (args[1] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[1]);
    if (args[2] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[2]);
    if (args[3] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[3]);
    if (args[4] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[4]);
    if (args[5] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[5]);
    if (args[6] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[6]);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[7] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Same shape as _8J, with method 4 or 10004 and newSize in the second slot.
  /// </summary>
  public unsafe bool _8j(string fileName, long newSize) {
    IntPtr* args = stackalloc IntPtr[3];
    int* lengths = stackalloc int[3];
    for (int i = 0; i <= 2; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(fileName + "\0") : Marshal.StringToHGlobalUni(fileName + "\0");
    args[1] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[1], newSize);
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 4 : 10004, 2, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (args[1] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[1]);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[2] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 5 or 10005 takes fileName, op and five 64-bit values in slots 0 to 6 and answers in
  /// args[7].
  /// </summary>
  public unsafe bool _fJ(string fileName, string op, long left, long top, long right, long bottom, long expectedFileSize) {
    IntPtr* args = stackalloc IntPtr[8];
    int* lengths = stackalloc int[8];
    for (int i = 0; i <= 7; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(fileName + "\0") : Marshal.StringToHGlobalUni(fileName + "\0");
    args[1] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(op + "\0") : Marshal.StringToHGlobalUni(op + "\0");
    args[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[2], left);
    args[3] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[3], top);
    args[4] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[4], right);
    args[5] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[5], bottom);
    args[6] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[6], expectedFileSize);
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 5 : 10005, 7, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (args[1] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[1]);
    if (args[2] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[2]);
    if (args[3] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[3]);
    if (args[4] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[4]);
    if (args[5] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[5]);
    if (args[6] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[6]);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[7] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// "LastError" and "LastErrorCode" are answered from the last-error pair without a Do call; any
  /// other meta goes to method 6 as ANSI on every platform, and the answer is read as an ANSI
  /// string from args[1].
  /// </summary>
  public unsafe string _YI(string meta) {
    if (meta == "LastError")
      return GetLastError(_handle);
    // The code comes back as decimal text, so a code of 0 becomes "0".
    if (meta == "LastErrorCode")
      return (GetLastErrorCode(_handle)).ToString();
    IntPtr* args = stackalloc IntPtr[2];
    int* lengths = stackalloc int[2];
    for (int i = 0; i <= 1; i++)
      lengths[i] = 0;
    *args = Marshal.StringToHGlobalAnsi(meta + "\0");
    // Method 6 takes no Windows offset, unlike every other Do call in this class.
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, 6, 1, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    return Marshal.PtrToStringAnsi(args[1]);
  }

  /// <summary>
  /// Method 7 or 10007 takes no inputs and answers in args[0], so argCount is 0.
  /// </summary>
  public unsafe bool _8o() {
    IntPtr* args = stackalloc IntPtr[1];
    int* lengths = stackalloc int[1];
    for (int i = 0; i <= 0; i++)
      lengths[i] = 0;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 7 : 10007, 0, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[0] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 8 or 10008, with no inputs and a boolean answer in args[0].
  /// </summary>
  public unsafe bool _2N() {
    IntPtr* args = stackalloc IntPtr[1];
    int* lengths = stackalloc int[1];
    for (int i = 0; i <= 0; i++)
      lengths[i] = 0;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 8 : 10008, 0, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[0] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 9 or 10009: fileName and a 64-bit newSize go in, and a boolean comes out in args[2].
  /// </summary>
  public unsafe bool _hh(string fileName, long newSize) {
    IntPtr* args = stackalloc IntPtr[3];
    int* lengths = stackalloc int[3];
    for (int i = 0; i <= 2; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(fileName + "\0") : Marshal.StringToHGlobalUni(fileName + "\0");
    args[1] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[1], newSize);
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 9 : 10009, 2, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (args[1] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[1]);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[2] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 10 or 10010: fileName and a 64-bit fileSize go in, and a boolean comes out in args[2].
  /// </summary>
  public unsafe bool _OM(string fileName, long fileSize) {
    IntPtr* args = stackalloc IntPtr[3];
    int* lengths = stackalloc int[3];
    for (int i = 0; i <= 2; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(fileName + "\0") : Marshal.StringToHGlobalUni(fileName + "\0");
    args[1] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
    Marshal.WriteInt64(args[1], fileSize);
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 10 : 10010, 2, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (args[1] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[1]);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[2] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 11 or 10011 takes two strings and a flag; the flag sits directly in its slot as 1 or 0,
  /// so only the two strings are freed afterwards.
  /// </summary>
  public unsafe bool _4J(string linkName, string existingFileName, bool canDeleteExistingFile) {
    IntPtr* args = stackalloc IntPtr[4];
    int* lengths = stackalloc int[4];
    for (int i = 0; i <= 3; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(linkName + "\0") : Marshal.StringToHGlobalUni(linkName + "\0");
    args[1] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(existingFileName + "\0") : Marshal.StringToHGlobalUni(existingFileName + "\0");
    args[2] = (IntPtr) (canDeleteExistingFile ? 1 : 0);
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 11 : 10011, 3, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (args[1] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[1]);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    // The answer follows the three inputs, in args[3].
    if (args[3] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 12 or 10012, with no inputs and a boolean answer in args[0].
  /// </summary>
  public unsafe bool _yC() {
    IntPtr* args = stackalloc IntPtr[1];
    int* lengths = stackalloc int[1];
    for (int i = 0; i <= 0; i++)
      lengths[i] = 0;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 12 : 10012, 0, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[0] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 13 or 10013 takes fileName and returns an integer from args[1], read as a 32-bit number
  /// by ToInt32.
  /// </summary>
  public unsafe int _vn(string fileName) {
    IntPtr* args = stackalloc IntPtr[2];
    int* lengths = stackalloc int[2];
    for (int i = 0; i <= 1; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(fileName + "\0") : Marshal.StringToHGlobalUni(fileName + "\0");
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 13 : 10013, 1, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    return args[1].ToInt32();
  }

  /// <summary>
  /// Method 14 or 10014 returns a 64-bit value through the result pointer instead of a slot, so the
  /// value keeps full width on any platform; it stays 0 when there is no handle.
  /// </summary>
  public unsafe long _0B(string fileName) {
    IntPtr* args = stackalloc IntPtr[2];
    int* lengths = stackalloc int[2];
    for (int i = 0; i <= 1; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(fileName + "\0") : Marshal.StringToHGlobalUni(fileName + "\0");
    long value = 0;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 14 : 10014, 1, args, lengths, &value);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    return value;
  }

  /// <summary>
  /// Methods 15 or 10015 and 17 or 10017 return an integer in args[0]; 16 or 10016 and 18 or 10018
  /// return a string there.
  /// </summary>
  public unsafe int _RA() {
    IntPtr* args = stackalloc IntPtr[1];
    int* lengths = stackalloc int[1];
    for (int i = 0; i <= 0; i++)
      lengths[i] = 0;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 15 : 10015, 0, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    return (args[0].ToInt32());
  }

  public unsafe string _FA() {
    IntPtr* args = stackalloc IntPtr[1];
    int* lengths = stackalloc int[1];
    for (int i = 0; i <= 0; i++)
      lengths[i] = 0;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 16 : 10016, 0, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    // The returned pointer is decoded by the platform rule, ANSI on non-Windows and UTF-16 on
    // Windows, and copied into a managed string.
    return IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]);
  }

  public unsafe int _cK() {
    IntPtr* args = stackalloc IntPtr[1];
    int* lengths = stackalloc int[1];
    for (int i = 0; i <= 0; i++)
      lengths[i] = 0;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 17 : 10017, 0, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    return (args[0].ToInt32());
  }

  public unsafe string _2h() {
    IntPtr* args = stackalloc IntPtr[1];
    int* lengths = stackalloc int[1];
    for (int i = 0; i <= 0; i++)
      lengths[i] = 0;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 18 : 10018, 0, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    return IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]);
  }

  /// <summary>
  /// Method 19 or 10019 sends op and returns nothing beyond the error check.
  /// </summary>
  public unsafe void _iP(string op) {
    IntPtr* args = stackalloc IntPtr[2];
    int* lengths = stackalloc int[2];
    for (int i = 0; i <= 1; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(op + "\0") : Marshal.StringToHGlobalUni(op + "\0");
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 19 : 10019, 1, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
  }

  /// <summary>
  /// Method 20 or 10020 takes three strings and three integers, with the integers stored directly
  /// in slots 3 to 5, and answers in args[6].
  /// </summary>
  public unsafe bool _wc(string newInstanceId, string sourceInstanceId, string sourceFileName, int creationDisposition, int desiredAccess, int shareMode) {
    IntPtr* args = stackalloc IntPtr[7];
    int* lengths = stackalloc int[7];
    for (int i = 0; i <= 6; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(newInstanceId + "\0") : Marshal.StringToHGlobalUni(newInstanceId + "\0");
    args[1] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(sourceInstanceId + "\0") : Marshal.StringToHGlobalUni(sourceInstanceId + "\0");
    args[2] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(sourceFileName + "\0") : Marshal.StringToHGlobalUni(sourceFileName + "\0");
    // An integer fits in a slot on any platform, so unlike a 64-bit value it needs no allocation.
    args[3] = (IntPtr) creationDisposition;
    args[4] = (IntPtr) desiredAccess;
    args[5] = (IntPtr) shareMode;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 20 : 10020, 6, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (args[1] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[1]);
    if (args[2] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[2]);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[6] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 21 or 10021 takes fileIndex by value in args[0] and returns an integer from args[1];
  /// nothing is allocated, so nothing is freed.
  /// </summary>
  public unsafe int _1N(int fileIndex) {
    IntPtr* args = stackalloc IntPtr[2];
    int* lengths = stackalloc int[2];
    for (int i = 0; i <= 1; i++)
      lengths[i] = 0;
    *args = (IntPtr) fileIndex;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 21 : 10021, 1, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    return (args[1].ToInt32());
  }

  /// <summary>
  /// Method 22 or 10022 takes localPath, instanceNumber and two flags stored as 1 or 0, and answers
  /// in args[4]; only the path string is freed afterwards.
  /// </summary>
  public unsafe bool _3e(string localPath, int instanceNumber, bool fireNotifications, bool writeChecksums) {
    IntPtr* args = stackalloc IntPtr[5];
    int* lengths = stackalloc int[5];
    for (int i = 0; i <= 4; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(localPath + "\0") : Marshal.StringToHGlobalUni(localPath + "\0");
    args[1] = (IntPtr) instanceNumber;
    args[2] = (IntPtr) (fireNotifications ? 1 : 0);
    args[3] = (IntPtr) (writeChecksums ? 1 : 0);
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 22 : 10022, 4, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[4] != IntPtr.Zero)
      return true;
    return false;
  }

  /// <summary>
  /// Method 23 or 10023 takes no inputs and reports only failure, by throwing.
  /// </summary>
  public unsafe void _7F() {
    IntPtr* args = stackalloc IntPtr[1];
    int* lengths = stackalloc int[1];
    for (int i = 0; i <= 0; i++)
      lengths[i] = 0;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 23 : 10023, 0, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
  }

  /// <summary>
  /// Method 24 or 10024 takes one flag as 1 or 0 in args[0] and returns nothing beyond the error
  /// check.
  /// </summary>
  public unsafe void _Fp(bool setAsFilter) {
    IntPtr* args = stackalloc IntPtr[2];
    int* lengths = stackalloc int[2];
    for (int i = 0; i <= 1; i++)
      lengths[i] = 0;
    *args = (IntPtr) (setAsFilter ? 1 : 0);
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 24 : 10024, 1, args, lengths, null);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
  }

  /// <summary>
  /// Method 25 or 10025 takes three strings and instanceNumber by value, frees the three strings
  /// afterwards and answers in args[4].
  /// </summary>
  public unsafe bool _eM(string newInstanceId, string newSourcePathAndFileName, string oldSourcePathAndFileName, int instanceNumber) {
    IntPtr* args = stackalloc IntPtr[5];
    int* lengths = stackalloc int[5];
    for (int i = 0; i <= 4; i++)
      lengths[i] = 0;
    *args = IsNonWindows() ? Marshal.StringToHGlobalAnsi(newInstanceId + "\0") : Marshal.StringToHGlobalUni(newInstanceId + "\0");
    args[1] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(newSourcePathAndFileName + "\0") : Marshal.StringToHGlobalUni(newSourcePathAndFileName + "\0");
    args[2] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(oldSourcePathAndFileName + "\0") : Marshal.StringToHGlobalUni(oldSourcePathAndFileName + "\0");
    args[3] = (IntPtr) instanceNumber;
    int result = _handle == IntPtr.Zero ? 0 : NativeDo(_handle, IsNonWindows() ? 25 : 10025, 4, args, lengths, null);
    if (*args != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) (* args));
    if (args[1] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[1]);
    if (args[2] != IntPtr.Zero)
      Marshal.FreeHGlobal((IntPtr) args[2]);
    if (result != 0)
      throw new _ci(result, GetLastError(_handle));
    if (args[4] != IntPtr.Zero)
      return true;
    return false;
  }
}

}
