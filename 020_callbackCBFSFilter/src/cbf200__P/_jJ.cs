/*
 * Wraps one native registry-filter object. It creates the object with a callback, exposes its
 * numbered properties through typed get/set wrappers and its numbered methods through DoMethod
 * wrappers, and turns native event callbacks into Fire* calls on the owning _KN component. A
 * GCHandle to this instance is the native context, so the static callback _dn can find the
 * instance; the callback delegate is kept in a field so it stays reachable while native code holds
 * it. Property and method wrappers throw _ci built from the native last error. An exception raised
 * inside an event handler is instead stored as the native event error and returned as the callback
 * result. Dispose or the finalizer destroys the native object and frees the GCHandle once.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using callback.CBFSFilter;
using System.Collections.Generic;

namespace cbf200__P
{
/// <summary>
/// Owns one native handle. Its accessors choose UTF-16 entry points and ids offset by 10000 on
/// Windows, and ANSI entry points with plain ids elsewhere.
/// </summary>
internal class _jJ : IDisposable
{
	/// <summary>
	/// Every DllImport below except the three crypto/ssl/libz imports resolves against this native
	/// library.
	/// </summary>
	private const string LibraryName = "cbfsfilter20";

	/// <summary>
	/// Holds the delegate passed to CreateNative so the garbage collector cannot collect it while
	/// native code still holds its function pointer.
	/// </summary>
	private NativeCallback nativeCallback;
	/// <summary>
	/// Receives every Fire* call from _dn. If it is null, _dn returns 0 without dispatching
	/// anything.
	/// </summary>
	private _KN owner;
	/// <summary>
	/// Takes the callback and an opaque context pointer, which the native side hands back as the
	/// first callback argument. A zero return means creation failed and is checked by the
	/// constructor.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Create", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern IntPtr CreateNative(NativeCallback eventHandler, IntPtr context, string config, int options);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Destroy", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int DestroyNative(IntPtr h);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_CheckIndex", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int CheckIndex(IntPtr h, int id, int index);
	/// <summary>
	/// The Get* and Set* imports all bind to the same native export with different managed
	/// signatures, so one export can return an int, a bool or a pointer. The caller picks the
	/// overload that matches the property id.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Get", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern unsafe int GetInt(IntPtr h, int id, int index, int length, long *value);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Get", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern unsafe int GetInt2(IntPtr h, int id, int index, int length, long *value);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Get", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern unsafe int GetInt3(IntPtr h, int id, int index, int length, long *value);
	/// <summary>
	/// For 64-bit properties the value is written through the value pointer, and the pointer-sized
	/// return value is ignored by the callers.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Get", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern unsafe IntPtr GetLong(IntPtr h, int id, int index, int length, long *value);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Get", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern unsafe bool GetBool(IntPtr h, int id, int index, int length, long *value);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Get", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern unsafe IntPtr GetStringAnsi(IntPtr h, int id, int index, int length, long *value);
	/// <summary>
	/// The Unicode overload is used on Windows together with property ids offset by 10000.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Get", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
	private static extern unsafe IntPtr GetStringUni(IntPtr h, int id, int index, int length, long *value);
	/// <summary>
	/// This overload takes the length by pointer so the native side can report how many bytes it
	/// returned.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Get", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern unsafe IntPtr GetBytes(IntPtr h, int id, int index, int *length, long *value);
	/// <summary>
	/// Set* calls return 0 on success or a nonzero error code, which callers turn into a _ci using
	/// ReadLastError.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Set", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetInt(IntPtr h, int id, int index, int value, int length);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Set", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetInt2(IntPtr h, int id, int index, int value, int length);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Set", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetInt3(IntPtr h, int id, int index, int value, int length);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Set", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetObject(IntPtr h, int id, int index, object value, int length);
	/// <summary>
	/// The 64-bit value is passed by reference, so the native side receives a pointer to it.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Set", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetLong(IntPtr h, int id, int index, ref long value, int length);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Set", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetBool(IntPtr h, int id, int index, bool value, int length);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Set", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetStringAnsi(IntPtr h, int id, int index, string value, int length);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Set", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetStringUni(IntPtr h, int id, int index, string value, int length);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Set", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetPointer(IntPtr h, int id, int index, IntPtr value, int length);
	/// <summary>
	/// Invokes a native method by id. Parameters and results share the pointer-sized slot array,
	/// with inputs first and results in the slots after them; lengths is a parallel array, and
	/// result receives a 64-bit return when one is expected.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_Do", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern unsafe int DoMethod(IntPtr h, int methodId, int paramCount, IntPtr *parameters, int *lengths, long *result);

	/// <summary>
	/// Native signature of event callbacks. args and lengths each hold paramCount entries, and the
	/// callee may write back into both.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private unsafe delegate int NativeCallback(IntPtr context, int eventId, int paramCount, IntPtr *args, int *lengths);

	/// <summary>
	/// Both imports bind to one export and differ only in string marshaling; EvtStr picks between
	/// them by option.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_EvtStr", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern IntPtr EvtStrAnsi(IntPtr evt, int field, string value, int option);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_EvtStr", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
	private static extern IntPtr EvtStrUni(IntPtr evt, int field, string value, int option);

	/// <summary>
	/// Last-error functions report failures of property and method calls made from managed code.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_GetLastErrorCode", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int GetLastErrorCode(IntPtr h);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_GetLastError", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern IntPtr GetLastError(IntPtr h);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_SetLastErrorAndCode", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetLastErrorAndCode(IntPtr h, int code, string message);
	/// <summary>
	/// The event error is kept apart from the last error. It carries failures raised inside event
	/// handlers back to the native caller of the callback.
	/// </summary>
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_GetEventErrorCode", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int GetEventErrorCode(IntPtr h);

	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_GetEventError", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern IntPtr GetEventError(IntPtr h);
	[DllImport(LibraryName, EntryPoint="CBFSFilter_CBRegistry_SetEventErrorAndCode", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
	private static extern int SetEventErrorAndCode(IntPtr h, int code, string message);

	/// <summary>
	/// These three imports are called only from LoadNativeDependencies, and only under Mono on Unix
	/// or macOS.
	/// </summary>
	[DllImport("crypto", EntryPoint = "X509_TRUST_cleanup")]
	protected static extern void X509TrustCleanup();
	[DllImport("ssl", EntryPoint = "SSL_load_error_strings")]
	protected static extern void SslLoadErrorStrings();
	[DllImport("libz", EntryPoint = "inflateEnd")]
	protected static extern int InflateEnd(IntPtr stream);

	private void Reserved()
	{
	}

	/// <summary>
	/// Option 1 marshals the string as ANSI and option 2 as UTF-16; any other value throws _ci with
	/// code -1.
	/// </summary>
	private static IntPtr EvtStr(IntPtr evt, int field, string value, int option)
	{
		switch(option)
		{
			case 1:
				return EvtStrAnsi(evt, field, value, option);
			case 2:
				return EvtStrUni(evt, field, value, option);
			default:
				throw new _ci(-1, "Fatal error: invalid EvtStr option.");
		}
	}

	/// <summary>
	/// Writes a handler-modified string into a native buffer and returns the length to store in
	/// lengths[]. The size argument counts bytes on non-Windows and characters on Windows.
	/// </summary>
	private static unsafe int CopyToBuffer(string text, IntPtr buffer, int size)
	{
		// A null or empty string, or a missing buffer, writes nothing and reports length 0, so
		// clearing a string in a handler yields a zero length.
		if (text == null || string.IsNullOrEmpty(text) || buffer == IntPtr.Zero)
			return 0;
		// On non-Windows the text is encoded as UTF-8 into at most size bytes and the byte count
		// is returned. For example, "é" gives 2. Encoding.GetBytes throws ArgumentException if the
		// bytes do not fit.
		if (IsNonWindows())
	    {
			fixed (char* s = text)
				return Encoding.UTF8.GetBytes(s, text.Length, (byte*)buffer, size);
		}
		else
	    {
			// On Windows, size is a character count, so a longer string is rejected before any
			// bytes are written.
			if (text.Length > size)
				throw new ArgumentException("Cannot marshal string, too large for destination buffer.");
			fixed (char* s = text)
		        Encoding.Unicode.GetBytes(s, text.Length, (byte*)buffer, size*2);
		    return text.Length;
		}
	}

	/// <summary>
	/// Converts a handler's DateTime back to a FILETIME value. Dates that cannot be represented
	/// become 0 instead of letting ToFileTimeUtc throw for times before 1601 UTC.
	/// </summary>
	private static long ToFileTime(System.DateTime time)
	{
		// Only Local values, or values whose year is before 1601, need the extra check below. For
		// example, a Utc value in year 2000 goes straight to ToFileTimeUtc.
		if ((time.Kind == System.DateTimeKind.Local) || (time.Year < 1601))
		{
			// A non-Local value before 1601, such as DateTime.MinValue, returns 0. A Local value
			// returns 0 only if its UTC equivalent is still before 1601.
			if ((time.Kind != System.DateTimeKind.Local) || (time.ToUniversalTime().Year < 1601))
				return(0);
		}
		return time.ToFileTimeUtc();
	}

	/// <summary>
	/// Reads the native last-error text as an ANSI string. It is used to build the message of every
	/// _ci thrown by the accessors and method wrappers.
	/// </summary>
	private string ReadLastError(IntPtr h) {
		return string.Copy(Marshal.PtrToStringAnsi(GetLastError(h)));
	}
	private int ReadLastErrorCode(IntPtr h) {
		return GetLastErrorCode(h);
	}
	private string ReadEventError(IntPtr h) {
		return string.Copy(Marshal.PtrToStringAnsi(GetEventError(h)));
	}
	private int ReadEventErrorCode(IntPtr h) {
		return GetEventErrorCode(h);
	}

	/// <summary>
	/// Records an error as the native event error, which _dn returns to the native caller. Passing
	/// null resets the code to 0 and clears the message.
	/// </summary>
	public void _ae(_ci error) {
		if (error == null)
			SetEventErrorAndCode(handle, 0, null);
		else
			SetEventErrorAndCode(handle, error._cg(), error._YB());
	}

	/// <summary>
	/// The stored event error is cleared before throwing, so the same failure is not reported again
	/// by a later check.
	/// </summary>
	private void ThrowEventError()
	{
		_ci e = GetEventException();
		if (e != null){
			_ae(null);
			throw e;
		}
	}

	/// <summary>
	/// Returns null when there is no native handle or the event error code is 0. Otherwise it
	/// returns a _ci carrying the native code and message.
	/// </summary>
	protected _ci GetEventException()
	{
		if(handle == IntPtr.Zero)
			return null;
		int ret = ReadEventErrorCode(handle);
		if(ret != 0)
			return new _ci(ret, ReadEventError(handle));
		return null;
	}

	/// <summary>
	/// Zero before creation and after disposal. Every accessor tests it and returns a default
	/// value, or does nothing, when it is zero.
	/// </summary>
	private IntPtr handle = IntPtr.Zero;
	/// <summary>
	/// A plain managed flag, defaulting to true, set by _Hj and read by _zK. It is never passed to
	/// the native side here.
	/// </summary>
	private bool userFlag = true;
	public void _Hj(bool value)
	{
		userFlag = value;
	}

	public bool _zK()
	{
		return userFlag;
	}

	/// <summary>
	/// Maps the integer stream ids sent with callbacks 500 to 506 to managed streams. A lookup for
	/// an absent id yields null.
	/// </summary>
	private Dictionary<int, System.IO.Stream> streams = new Dictionary<int, System.IO.Stream>();

	/// <summary>
	/// Pins nothing, but keeps this instance reachable and gives the native side a stable context
	/// value. It must be freed exactly once, in _Om.
	/// </summary>
	private GCHandle selfHandle;
	/// <summary>
	/// Setup order matters: the delegate and GCHandle must exist before CreateNative, because the
	/// native object may call back through them. The collections are built last, after the handle
	/// is valid.
	/// </summary>
	public unsafe _jJ(object component, object context, string value)
	{
		owner = (_KN)component;

		// The method-group delegate is stored before its pointer is handed to native code, so it
		// outlives the call.
		nativeCallback = _dn;
		selfHandle = GCHandle.Alloc(this);
		// The last argument is 1 on Windows and 0 elsewhere, matching the string encoding the
		// wrappers use on each platform.
		handle = CreateNative(nativeCallback, (IntPtr)selfHandle, null, IsNonWindows() ? 0 : 1);
		if (handle == IntPtr.Zero)
			throw new _ci(-1, "Fatal error: cannot create internal object.");
		// Property 249 receives the constructor's value through the ANSI setter on every platform.
		// Its return code is not checked.
		SetStringAnsi(handle, 249, 0, value, 0);
		collectionA = new _yo(this);
		collectionB = new _aD(this);
		collectionC = new _FH(this);
	}

	/// <summary>
	/// The finalizer releases native resources only. _Om does the same work whether or not the
	/// object is being disposed.
	/// </summary>
	~_jJ()
	{
		_Om(false);
	}

	/// <summary>
	/// Errors while preloading dependencies are swallowed, so a missing library does not make the
	/// type initializer fail.
	/// </summary>
	static _jJ()
	{
		try
		{
			LoadNativeDependencies();
		}
		catch
		{
			// Ignore errors
		}
	}

	/// <summary>
	/// Under Mono on Unix or macOS, calling one entry point from each of the libz, crypto and ssl
	/// libraries makes the runtime resolve and load those libraries now. On other runtimes nothing
	/// is called.
	/// </summary>
	private static void LoadNativeDependencies()
	{
		if ((Type.GetType("Mono.Runtime") != null) &&
			((System.Environment.OSVersion.Platform == PlatformID.Unix)
			|| (System.Environment.OSVersion.Platform == PlatformID.MacOSX)))
		{
			InflateEnd(IntPtr.Zero);
			X509TrustCleanup();
			SslLoadErrorStrings();
		}
	}

	/// <summary>
	/// Caches the platform test for the process lifetime, since it is consulted on nearly every
	/// call and callback.
	/// </summary>
	private static bool? nonWindows = null;
	/// <summary>
	/// Used internally to determine the current platform and generate strings accordingly
	/// </summary>
	private static bool IsNonWindows()
	{
		if (nonWindows == null)
			nonWindows = !System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
		return (bool)nonWindows;
	}

	/// <summary>
	/// Finalization is suppressed after explicit disposal because _Om has already released the
	/// handle and the GCHandle.
	/// </summary>
	public void Dispose()
	{
		_Om(true);
		GC.SuppressFinalize(this);
	}

	private _yo collectionA;
	private _aD collectionB;
	private _FH collectionC;

	/// <summary>
	/// The disposed flag makes repeated calls, or a finalizer run after Dispose, do nothing, so
	/// DestroyNative and GCHandle.Free each run at most once.
	/// </summary>
	public void _Om(bool disposing)
	{
		if(!disposed)
		{
			// Locking on this serializes teardown with any other code that locks the same
			// instance.
			lock(this)
			{
				if(handle != IntPtr.Zero)
				{
					DestroyNative(handle);
				}
				// Zeroing the handle makes every later accessor return defaults and every later
				// method wrapper skip the native call.
				handle = IntPtr.Zero;
				// Freeing the GCHandle invalidates the context the native side holds, so the
				// native object is destroyed first.
				selfHandle.Free();
			}
		}
		disposed = true;
	}

	private bool disposed = false;

	/// <summary>
	/// The native side passes a pointer to a 32-bit stream id; this reads the id and resolves it
	/// through _Xi.
	/// </summary>
	internal Stream _oj(IntPtr ptr) {
		return _Xi(Marshal.ReadInt32(ptr));
	}

	/// <summary>
	/// Returns null for an unknown id rather than throwing. Stream callbacks other than close then
	/// fail on the null, and _dn reports that as event error -1.
	/// </summary>
	internal Stream _Xi(int id) {
		System.IO.Stream result = null;
		streams.TryGetValue(id, out result);
		return result;
	}

	/// <summary>
	/// Used internally to handle callbacks
	/// </summary>
	internal unsafe static int _dn(IntPtr context, int eventId, int paramCount, IntPtr *args, int *lengths)
	{
        // Recovers the instance from the GCHandle passed to CreateNative. If it has no owner, the
        // event is ignored and 0 is returned.
        _jJ instance = (_jJ)((System.Runtime.InteropServices.GCHandle)context).Target;
        if ((instance == null) || (instance.owner == null))
            return 0;
		// Marks the handler as depending on the current OS thread, because the native caller waits
		// on this thread. It is paired with EndThreadAffinity in the finally block.
		System.Threading.Thread.BeginThreadAffinity();
		try
		{
		// Events 500 to 506 service streams by id. Events 1 to 29 are forwarded to the owner.
		// In-out values are wrapped in one-element arrays so a handler can change them, then
		// written back into args after the handler returns.
		switch(eventId)
		{
			// Reads up to lengths[1] bytes into a managed buffer and reports the count actually
			// read back through lengths[1]. The whole buffer is then copied to the native pointer.
			case 500:
			{
				System.IO.Stream s = instance._oj(args[0]);
				// lengths[1] is the capacity of the native buffer in bytes; for example, 4096
				// allocates 4096 managed bytes.
				byte[] b = new byte[lengths[1]];
				int ret = s.Read(b, 0, b.Length);
				lengths[1] = ret;
				Marshal.Copy(b, 0, args[1], b.Length);
			}
			break;
			// Copies lengths[1] bytes from native memory and writes them all to the stream,
			// reporting the same count back.
			case 501:
			{
				System.IO.Stream s = instance._oj(args[0]);
				byte[] b = new byte[lengths[1]];
				Marshal.Copy(args[1], b, 0, lengths[1]);
				s.Write(b, 0, b.Length);
				lengths[1] = b.Length;
			}
			break;
			// args[1] points to a 64-bit offset and args[2] to a 32-bit SeekOrigin value. The new
			// position is written back through args[1] as a pointer-sized value.
			case 502:
			{
				System.IO.Stream s = instance._oj(args[0]);
				long l = Marshal.ReadInt64(args[1]);
				System.IO.SeekOrigin o = (System.IO.SeekOrigin)Marshal.ReadInt32(args[2]);
				Marshal.WriteIntPtr(args[1], (IntPtr)s.Seek(l, o));
			}
			break;
			case 503:
			{
				System.IO.Stream s = instance._oj(args[0]);
				s.Flush();
			}
			break;
			// Close tolerates an unknown id by skipping null streams, unlike the other stream
			// events.
			case 504:
			{
				System.IO.Stream s = instance._oj(args[0]);
				if (s != null)
					s.Close();
			}
			break;
			// Writes the stream length back through args[1] as a pointer-sized value.
			case 506:
			{
				System.IO.Stream s = instance._oj(args[0]);
				Marshal.WriteIntPtr(args[1], (IntPtr)s.Length);
			}
			break;
			// Each scalar arrives directly in its pointer-sized slot. STATUS is passed in a
			// one-element array so the handler's change can be written back into args[1].
			case 1:
			{
				IntPtr Context = args[0];
				int[] STATUS = new int[]{(args[1]).ToInt32()};
				instance.owner.FireAfterCloseKey(Context, STATUS);
				args[1] = (IntPtr)STATUS[0];
			}
			break;
			// args[2] points to a 64-bit Attributes value, which is read and written back in
			// place. The other values sit directly in their slots, and booleans are nonzero for
			// true and written back as 1 or 0.
			case 2:
			{
				IntPtr Context = args[0];
				int[] RequestedAccess = new int[]{(args[1]).ToInt32()};
				long[] Attributes = new long[]{Marshal.ReadInt64(args[2])};
				IntPtr[] RootObject = new IntPtr[]{args[3]};
				int[] DesiredAccess = new int[]{(args[4]).ToInt32()};
				bool[] NewlyCreated = new bool[]{(args[5] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[6]).ToInt32()};
				instance.owner.FireAfterCreateKey(Context, RequestedAccess, Attributes, RootObject, DesiredAccess, NewlyCreated, STATUS);
				args[1] = (IntPtr)RequestedAccess[0];
				Marshal.WriteInt64(args[2], Attributes[0]);
				args[3] = RootObject[0];
				args[4] = (IntPtr)DesiredAccess[0];
				args[5] = NewlyCreated[0] ? (IntPtr)1 : (IntPtr)0;
				args[6] = (IntPtr)STATUS[0];
			}
			break;
			// Same in-out pattern as the other After events: each one-element array is written
			// back to the slot it came from.
			case 3:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				bool[] Deleted = new bool[]{(args[2] != IntPtr.Zero)};
				bool[] KeyIsEmpty = new bool[]{(args[3] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[4]).ToInt32()};
				instance.owner.FireAfterDeleteKey(Context, DesiredAccess, Deleted, KeyIsEmpty, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				args[2] = Deleted[0] ? (IntPtr)1 : (IntPtr)0;
				args[3] = KeyIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[4] = (IntPtr)STATUS[0];
			}
			break;
			case 4:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				bool[] Deleted = new bool[]{(args[2] != IntPtr.Zero)};
				bool[] ValueIsEmpty = new bool[]{(args[3] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[4]).ToInt32()};
				instance.owner.FireAfterDeleteValue(Context, DesiredAccess, Deleted, ValueIsEmpty, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				args[2] = Deleted[0] ? (IntPtr)1 : (IntPtr)0;
				args[3] = ValueIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[4] = (IntPtr)STATUS[0];
			}
			break;
			// Strings are read as ANSI on non-Windows and UTF-16 on Windows. After the handler
			// runs they are copied back into the same native buffers, and lengths[] is updated
			// with the written size.
			case 5:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				int EntryIndex = (args[2]).ToInt32();
				int IndexType = (args[3]).ToInt32();
				// args[4] points to a 64-bit FILETIME, which is converted to a UTC DateTime for
				// the handler and converted back with ToFileTime afterwards.
				System.DateTime[] LastWriteTime = new System.DateTime[]{System.DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[4]))};
				string[] Name = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[5]) : Marshal.PtrToStringUni(args[5])};
				string[] Class = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[6]) : Marshal.PtrToStringUni(args[6])};
				int[] SubKeyCount = new int[]{(args[7]).ToInt32()};
				int[] MaxSubKeyLength = new int[]{(args[8]).ToInt32()};
				int[] MaxSubKeyClassLength = new int[]{(args[9]).ToInt32()};
				int[] ValueCount = new int[]{(args[10]).ToInt32()};
				int[] MaxValueNameLength = new int[]{(args[11]).ToInt32()};
				int[] MaxValueDataLength = new int[]{(args[12]).ToInt32()};
				bool[] ForceRefresh = new bool[]{(args[13] != IntPtr.Zero)};
				bool[] Virtual = new bool[]{(args[14] != IntPtr.Zero)};
				bool[] VirtualCopy = new bool[]{(args[15] != IntPtr.Zero)};
				bool[] VirtualStoreAccess = new bool[]{(args[16] != IntPtr.Zero)};
				bool[] TransactedAccess = new bool[]{(args[17] != IntPtr.Zero)};
				bool[] WOW64Access = new bool[]{(args[18] != IntPtr.Zero)};
				bool[] Loaded = new bool[]{(args[19] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[20]).ToInt32()};
				// EntryIndex and IndexType are passed by value, so handler changes to them are not
				// written back.
				instance.owner.FireAfterEnumerateKey(Context, DesiredAccess, EntryIndex, IndexType, LastWriteTime, Name, Class, SubKeyCount, MaxSubKeyLength, MaxSubKeyClassLength, ValueCount, MaxValueNameLength, MaxValueDataLength, ForceRefresh, Virtual, VirtualCopy, VirtualStoreAccess, TransactedAccess, WOW64Access, Loaded, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				Marshal.WriteInt64(args[4], ToFileTime(LastWriteTime[0]));
				// lengths[5] starts as the native buffer capacity and is replaced by the length
				// CopyToBuffer actually wrote, or 0 for an empty name.
				lengths[5] = CopyToBuffer(Name[0], args[5], lengths[5]);
				lengths[6] = CopyToBuffer(Class[0], args[6], lengths[6]);
				args[7] = (IntPtr)SubKeyCount[0];
				args[8] = (IntPtr)MaxSubKeyLength[0];
				args[9] = (IntPtr)MaxSubKeyClassLength[0];
				args[10] = (IntPtr)ValueCount[0];
				args[11] = (IntPtr)MaxValueNameLength[0];
				args[12] = (IntPtr)MaxValueDataLength[0];
				args[13] = ForceRefresh[0] ? (IntPtr)1 : (IntPtr)0;
				args[14] = Virtual[0] ? (IntPtr)1 : (IntPtr)0;
				args[15] = VirtualCopy[0] ? (IntPtr)1 : (IntPtr)0;
				args[16] = VirtualStoreAccess[0] ? (IntPtr)1 : (IntPtr)0;
				args[17] = TransactedAccess[0] ? (IntPtr)1 : (IntPtr)0;
				args[18] = WOW64Access[0] ? (IntPtr)1 : (IntPtr)0;
				args[19] = Loaded[0] ? (IntPtr)1 : (IntPtr)0;
				args[20] = (IntPtr)STATUS[0];
			}
			break;
			// Key and Value go back into their native buffers through CopyToBuffer. ValuePointer
			// and ValueLength are given to the handler read-only, so the handler can read raw data
			// in place.
			case 6:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				int EntryIndex = (args[2]).ToInt32();
				int IndexType = (args[3]).ToInt32();
				string[] Key = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[4]) : Marshal.PtrToStringUni(args[4])};
				int[] KeyLength = new int[]{(args[5]).ToInt32()};
				long[] Type = new long[]{Marshal.ReadInt64(args[6])};
				string[] Value = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[7]) : Marshal.PtrToStringUni(args[7])};
				// A zero slot becomes IntPtr.Zero; any other value is passed on as the same
				// address.
				IntPtr ValuePointer = (args[8].ToInt64() == 0) ? IntPtr.Zero : new IntPtr(args[8].ToInt64());
				int ValueLength = (args[9]).ToInt32();
				int[] IntValue = new int[]{(args[10]).ToInt32()};
				bool[] ForceRefresh = new bool[]{(args[11] != IntPtr.Zero)};
				bool[] Virtual = new bool[]{(args[12] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[13]).ToInt32()};
				instance.owner.FireAfterEnumerateValue(Context, DesiredAccess, EntryIndex, IndexType, Key, KeyLength, Type, Value, ValuePointer, ValueLength, IntValue, ForceRefresh, Virtual, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				lengths[4] = CopyToBuffer(Key[0], args[4], lengths[4]);
				args[5] = (IntPtr)KeyLength[0];
				Marshal.WriteInt64(args[6], Type[0]);
				lengths[7] = CopyToBuffer(Value[0], args[7], lengths[7]);
				args[10] = (IntPtr)IntValue[0];
				args[11] = ForceRefresh[0] ? (IntPtr)1 : (IntPtr)0;
				args[12] = Virtual[0] ? (IntPtr)1 : (IntPtr)0;
				args[13] = (IntPtr)STATUS[0];
			}
			break;
			case 7:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				long[] Attributes = new long[]{Marshal.ReadInt64(args[2])};
				IntPtr[] RootObject = new IntPtr[]{args[3]};
				int[] OpenAccess = new int[]{(args[4]).ToInt32()};
				bool[] ForceRefresh = new bool[]{(args[5] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[6]).ToInt32()};
				instance.owner.FireAfterOpenKey(Context, DesiredAccess, Attributes, RootObject, OpenAccess, ForceRefresh, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				Marshal.WriteInt64(args[2], Attributes[0]);
				args[3] = RootObject[0];
				args[4] = (IntPtr)OpenAccess[0];
				args[5] = ForceRefresh[0] ? (IntPtr)1 : (IntPtr)0;
				args[6] = (IntPtr)STATUS[0];
			}
			break;
			// The FILETIME in args[3] and the string buffers in args[4] and args[5] follow the
			// same read, fire and write-back pattern as event 5.
			case 8:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				int ValueType = (args[2]).ToInt32();
				System.DateTime[] LastWriteTime = new System.DateTime[]{System.DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[3]))};
				string[] Name = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[4]) : Marshal.PtrToStringUni(args[4])};
				string[] Data = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[5]) : Marshal.PtrToStringUni(args[5])};
				int[] DataLength = new int[]{(args[6]).ToInt32()};
				int[] IntData = new int[]{(args[7]).ToInt32()};
				int[] NameLength = new int[]{(args[8]).ToInt32()};
				int[] DataBufferLength = new int[]{(args[9]).ToInt32()};
				int[] IntDataBufferLength = new int[]{(args[10]).ToInt32()};
				int[] NameBufferLength = new int[]{(args[11]).ToInt32()};
				bool[] ForceRefresh = new bool[]{(args[12] != IntPtr.Zero)};
				bool[] Virtual = new bool[]{(args[13] != IntPtr.Zero)};
				bool[] VirtualCopy = new bool[]{(args[14] != IntPtr.Zero)};
				bool[] VirtualStoreAccess = new bool[]{(args[15] != IntPtr.Zero)};
				bool[] TransactedAccess = new bool[]{(args[16] != IntPtr.Zero)};
				bool[] WOW64Access = new bool[]{(args[17] != IntPtr.Zero)};
				bool[] Loaded = new bool[]{(args[18] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[19]).ToInt32()};
				instance.owner.FireAfterQueryKey(Context, DesiredAccess, ValueType, LastWriteTime, Name, Data, DataLength, IntData, NameLength, DataBufferLength, IntDataBufferLength, NameBufferLength, ForceRefresh, Virtual, VirtualCopy, VirtualStoreAccess, TransactedAccess, WOW64Access, Loaded, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				Marshal.WriteInt64(args[3], ToFileTime(LastWriteTime[0]));
				lengths[4] = CopyToBuffer(Name[0], args[4], lengths[4]);
				lengths[5] = CopyToBuffer(Data[0], args[5], lengths[5]);
				args[6] = (IntPtr)DataLength[0];
				args[7] = (IntPtr)IntData[0];
				args[8] = (IntPtr)NameLength[0];
				args[9] = (IntPtr)DataBufferLength[0];
				args[10] = (IntPtr)IntDataBufferLength[0];
				args[11] = (IntPtr)NameBufferLength[0];
				args[12] = ForceRefresh[0] ? (IntPtr)1 : (IntPtr)0;
				args[13] = Virtual[0] ? (IntPtr)1 : (IntPtr)0;
				args[14] = VirtualCopy[0] ? (IntPtr)1 : (IntPtr)0;
				args[15] = VirtualStoreAccess[0] ? (IntPtr)1 : (IntPtr)0;
				args[16] = TransactedAccess[0] ? (IntPtr)1 : (IntPtr)0;
				args[17] = WOW64Access[0] ? (IntPtr)1 : (IntPtr)0;
				args[18] = Loaded[0] ? (IntPtr)1 : (IntPtr)0;
				args[19] = (IntPtr)STATUS[0];
			}
			break;
			// ValueName and ValueNameLength are input only. NumericValue goes through the 64-bit
			// pointer in args[5], and BufferValue is copied back into its native buffer.
			case 9:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				string ValueName = IsNonWindows() ? Marshal.PtrToStringAnsi(args[2]) : Marshal.PtrToStringUni(args[2]);
				int ValueNameLength = (args[3]).ToInt32();
				int[] ValueType = new int[]{(args[4]).ToInt32()};
				long[] NumericValue = new long[]{Marshal.ReadInt64(args[5])};
				string[] BufferValue = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[6]) : Marshal.PtrToStringUni(args[6])};
				IntPtr BufferPointer = (args[7].ToInt64() == 0) ? IntPtr.Zero : new IntPtr(args[7].ToInt64());
				int BufferLength = (args[8]).ToInt32();
				int[] DataLength = new int[]{(args[9]).ToInt32()};
				bool[] Virtual = new bool[]{(args[10] != IntPtr.Zero)};
				bool[] Loaded = new bool[]{(args[11] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[12]).ToInt32()};
				instance.owner.FireAfterQueryValue(Context, DesiredAccess, ValueName, ValueNameLength, ValueType, NumericValue, BufferValue, BufferPointer, BufferLength, DataLength, Virtual, Loaded, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				args[4] = (IntPtr)ValueType[0];
				Marshal.WriteInt64(args[5], NumericValue[0]);
				lengths[6] = CopyToBuffer(BufferValue[0], args[6], lengths[6]);
				args[9] = (IntPtr)DataLength[0];
				args[10] = Virtual[0] ? (IntPtr)1 : (IntPtr)0;
				args[11] = Loaded[0] ? (IntPtr)1 : (IntPtr)0;
				args[12] = (IntPtr)STATUS[0];
			}
			break;
			case 10:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				bool[] KeyNameIsEmpty = new bool[]{(args[2] != IntPtr.Zero)};
				bool[] KeyIsEmpty = new bool[]{(args[3] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[4]).ToInt32()};
				instance.owner.FireAfterRenameKey(Context, DesiredAccess, KeyNameIsEmpty, KeyIsEmpty, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				args[2] = KeyNameIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[3] = KeyIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[4] = (IntPtr)STATUS[0];
			}
			break;
			case 11:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				bool[] KeyNameIsEmpty = new bool[]{(args[2] != IntPtr.Zero)};
				bool[] KeyIsEmpty = new bool[]{(args[3] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[4]).ToInt32()};
				instance.owner.FireAfterSetKey(Context, DesiredAccess, KeyNameIsEmpty, KeyIsEmpty, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				args[2] = KeyNameIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[3] = KeyIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[4] = (IntPtr)STATUS[0];
			}
			break;
			case 12:
			{
				IntPtr Context = args[0];
				int[] DesiredAccess = new int[]{(args[1]).ToInt32()};
				bool[] KeyNameIsEmpty = new bool[]{(args[2] != IntPtr.Zero)};
				bool[] KeyIsEmpty = new bool[]{(args[3] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[4]).ToInt32()};
				instance.owner.FireAfterSetValue(Context, DesiredAccess, KeyNameIsEmpty, KeyIsEmpty, STATUS);
				args[1] = (IntPtr)DesiredAccess[0];
				args[2] = KeyNameIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[3] = KeyIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[4] = (IntPtr)STATUS[0];
			}
			break;
			// The one-element arrays let the handler change IsDeleting and STATUS before they are
			// written back.
			case 13:
			{
				IntPtr Context = args[0];
				bool[] IsDeleting = new bool[]{(args[1] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[2]).ToInt32()};
				instance.owner.FireBeforeCloseKey(Context, IsDeleting, STATUS);
				args[1] = IsDeleting[0] ? (IntPtr)1 : (IntPtr)0;
				args[2] = (IntPtr)STATUS[0];
			}
			break;
			// Unlike most events there is no context slot: args[0] holds the original key string.
			// The two 64-bit access values are read and written through their pointers.
			case 14:
			{
				string OriginalKey = IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]);
				int Options = (args[1]).ToInt32();
				long[] DesiredAccess = new long[]{Marshal.ReadInt64(args[2])};
				IntPtr[] Key = new IntPtr[]{args[3]};
				long[] GrantedAccess = new long[]{Marshal.ReadInt64(args[4])};
				IntPtr[] Object = new IntPtr[]{args[5]};
				bool[] Created = new bool[]{(args[6] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[7]).ToInt32()};
				instance.owner.FireBeforeCreateKey(OriginalKey, Options, DesiredAccess, Key, GrantedAccess, Object, Created, STATUS);
				Marshal.WriteInt64(args[2], DesiredAccess[0]);
				args[3] = Key[0];
				Marshal.WriteInt64(args[4], GrantedAccess[0]);
				args[5] = Object[0];
				args[6] = Created[0] ? (IntPtr)1 : (IntPtr)0;
				args[7] = (IntPtr)STATUS[0];
			}
			break;
			case 15:
			{
				IntPtr Context = args[0];
				bool[] NeedsBypass = new bool[]{(args[1] != IntPtr.Zero)};
				bool[] IsDeleting = new bool[]{(args[2] != IntPtr.Zero)};
				bool[] DeleteEmpty = new bool[]{(args[3] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[4]).ToInt32()};
				instance.owner.FireBeforeDeleteKey(Context, NeedsBypass, IsDeleting, DeleteEmpty, STATUS);
				args[1] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[2] = IsDeleting[0] ? (IntPtr)1 : (IntPtr)0;
				args[3] = DeleteEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[4] = (IntPtr)STATUS[0];
			}
			break;
			case 16:
			{
				IntPtr Context = args[0];
				string ValueName = IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]);
				bool[] NeedsBypass = new bool[]{(args[2] != IntPtr.Zero)};
				bool[] IsDeleting = new bool[]{(args[3] != IntPtr.Zero)};
				bool[] DeleteEmpty = new bool[]{(args[4] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[5]).ToInt32()};
				instance.owner.FireBeforeDeleteValue(Context, ValueName, NeedsBypass, IsDeleting, DeleteEmpty, STATUS);
				args[2] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[3] = IsDeleting[0] ? (IntPtr)1 : (IntPtr)0;
				args[4] = DeleteEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[5] = (IntPtr)STATUS[0];
			}
			break;
			// DesiredAccess and EntryIndex are passed by value here, so only the later slots are
			// written back. The layout is shifted one slot from event 5 because there is no
			// IndexType.
			case 17:
			{
				IntPtr Context = args[0];
				int DesiredAccess = (args[1]).ToInt32();
				int EntryIndex = (args[2]).ToInt32();
				System.DateTime[] LastWriteTime = new System.DateTime[]{System.DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[3]))};
				string[] Name = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[4]) : Marshal.PtrToStringUni(args[4])};
				string[] Class = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[5]) : Marshal.PtrToStringUni(args[5])};
				int[] SubKeyCount = new int[]{(args[6]).ToInt32()};
				int[] MaxSubKeyLength = new int[]{(args[7]).ToInt32()};
				int[] MaxSubKeyClassLength = new int[]{(args[8]).ToInt32()};
				int[] ValueCount = new int[]{(args[9]).ToInt32()};
				int[] MaxValueNameLength = new int[]{(args[10]).ToInt32()};
				int[] MaxValueDataLength = new int[]{(args[11]).ToInt32()};
				bool[] ForceRefresh = new bool[]{(args[12] != IntPtr.Zero)};
				bool[] Virtual = new bool[]{(args[13] != IntPtr.Zero)};
				bool[] VirtualCopy = new bool[]{(args[14] != IntPtr.Zero)};
				bool[] VirtualStoreAccess = new bool[]{(args[15] != IntPtr.Zero)};
				bool[] TransactedAccess = new bool[]{(args[16] != IntPtr.Zero)};
				bool[] WOW64Access = new bool[]{(args[17] != IntPtr.Zero)};
				bool[] Loaded = new bool[]{(args[18] != IntPtr.Zero)};
				bool[] NeedsBypass = new bool[]{(args[19] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[20]).ToInt32()};
				instance.owner.FireBeforeEnumerateKey(Context, DesiredAccess, EntryIndex, LastWriteTime, Name, Class, SubKeyCount, MaxSubKeyLength, MaxSubKeyClassLength, ValueCount, MaxValueNameLength, MaxValueDataLength, ForceRefresh, Virtual, VirtualCopy, VirtualStoreAccess, TransactedAccess, WOW64Access, Loaded, NeedsBypass, STATUS);
				Marshal.WriteInt64(args[3], ToFileTime(LastWriteTime[0]));
				lengths[4] = CopyToBuffer(Name[0], args[4], lengths[4]);
				lengths[5] = CopyToBuffer(Class[0], args[5], lengths[5]);
				args[6] = (IntPtr)SubKeyCount[0];
				args[7] = (IntPtr)MaxSubKeyLength[0];
				args[8] = (IntPtr)MaxSubKeyClassLength[0];
				args[9] = (IntPtr)ValueCount[0];
				args[10] = (IntPtr)MaxValueNameLength[0];
				args[11] = (IntPtr)MaxValueDataLength[0];
				args[12] = ForceRefresh[0] ? (IntPtr)1 : (IntPtr)0;
				args[13] = Virtual[0] ? (IntPtr)1 : (IntPtr)0;
				args[14] = VirtualCopy[0] ? (IntPtr)1 : (IntPtr)0;
				args[15] = VirtualStoreAccess[0] ? (IntPtr)1 : (IntPtr)0;
				args[16] = TransactedAccess[0] ? (IntPtr)1 : (IntPtr)0;
				args[17] = WOW64Access[0] ? (IntPtr)1 : (IntPtr)0;
				args[18] = Loaded[0] ? (IntPtr)1 : (IntPtr)0;
				args[19] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[20] = (IntPtr)STATUS[0];
			}
			break;
			// KeyName and Value are copied back into their native buffers, with lengths[3] and
			// lengths[6] updated. PreventBypass is written back as 1 or 0.
			case 18:
			{
				IntPtr Context = args[0];
				int DesiredAccess = (args[1]).ToInt32();
				int EntryIndex = (args[2]).ToInt32();
				string[] KeyName = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[3]) : Marshal.PtrToStringUni(args[3])};
				int[] KeyNameLength = new int[]{(args[4]).ToInt32()};
				long[] Type = new long[]{Marshal.ReadInt64(args[5])};
				string[] Value = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[6]) : Marshal.PtrToStringUni(args[6])};
				IntPtr ValuePointer = (args[7].ToInt64() == 0) ? IntPtr.Zero : new IntPtr(args[7].ToInt64());
				int ValueLength = (args[8]).ToInt32();
				int[] IntValue = new int[]{(args[9]).ToInt32()};
				bool[] ForceRefresh = new bool[]{(args[10] != IntPtr.Zero)};
				bool[] Virtual = new bool[]{(args[11] != IntPtr.Zero)};
				bool[] PreventBypass = new bool[]{(args[12] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[13]).ToInt32()};
				instance.owner.FireBeforeEnumerateValue(Context, DesiredAccess, EntryIndex, KeyName, KeyNameLength, Type, Value, ValuePointer, ValueLength, IntValue, ForceRefresh, Virtual, PreventBypass, STATUS);
				lengths[3] = CopyToBuffer(KeyName[0], args[3], lengths[3]);
				args[4] = (IntPtr)KeyNameLength[0];
				Marshal.WriteInt64(args[5], Type[0]);
				lengths[6] = CopyToBuffer(Value[0], args[6], lengths[6]);
				args[9] = (IntPtr)IntValue[0];
				args[10] = ForceRefresh[0] ? (IntPtr)1 : (IntPtr)0;
				args[11] = Virtual[0] ? (IntPtr)1 : (IntPtr)0;
				args[12] = PreventBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[13] = (IntPtr)STATUS[0];
			}
			break;
			// The key string and the 64-bit DesiredAccess pointer are laid out as in event 14, but
			// slot 4 carries IOStatus instead of a pointer.
			case 19:
			{
				string OriginalKey = IsNonWindows() ? Marshal.PtrToStringAnsi(args[0]) : Marshal.PtrToStringUni(args[0]);
				int Options = (args[1]).ToInt32();
				long[] DesiredAccess = new long[]{Marshal.ReadInt64(args[2])};
				IntPtr[] Key = new IntPtr[]{args[3]};
				int[] IOStatus = new int[]{(args[4]).ToInt32()};
				IntPtr[] Object = new IntPtr[]{args[5]};
				bool[] NeedsBypass = new bool[]{(args[6] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[7]).ToInt32()};
				instance.owner.FireBeforeOpenKey(OriginalKey, Options, DesiredAccess, Key, IOStatus, Object, NeedsBypass, STATUS);
				Marshal.WriteInt64(args[2], DesiredAccess[0]);
				args[3] = Key[0];
				args[4] = (IntPtr)IOStatus[0];
				args[5] = Object[0];
				args[6] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[7] = (IntPtr)STATUS[0];
			}
			break;
			// Same layout as event 17 but without EntryIndex, so every later slot index is one
			// lower.
			case 20:
			{
				IntPtr Context = args[0];
				int DesiredAccess = (args[1]).ToInt32();
				System.DateTime[] LastWriteTime = new System.DateTime[]{System.DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[2]))};
				string[] Name = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[3]) : Marshal.PtrToStringUni(args[3])};
				string[] Class = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[4]) : Marshal.PtrToStringUni(args[4])};
				int[] SubKeyCount = new int[]{(args[5]).ToInt32()};
				int[] MaxSubKeyLength = new int[]{(args[6]).ToInt32()};
				int[] MaxSubKeyClassLength = new int[]{(args[7]).ToInt32()};
				int[] ValueCount = new int[]{(args[8]).ToInt32()};
				int[] MaxValueNameLength = new int[]{(args[9]).ToInt32()};
				int[] MaxValueDataLength = new int[]{(args[10]).ToInt32()};
				bool[] ForceRefresh = new bool[]{(args[11] != IntPtr.Zero)};
				bool[] Virtual = new bool[]{(args[12] != IntPtr.Zero)};
				bool[] VirtualCopy = new bool[]{(args[13] != IntPtr.Zero)};
				bool[] VirtualStoreAccess = new bool[]{(args[14] != IntPtr.Zero)};
				bool[] TransactedAccess = new bool[]{(args[15] != IntPtr.Zero)};
				bool[] WOW64Access = new bool[]{(args[16] != IntPtr.Zero)};
				bool[] Loaded = new bool[]{(args[17] != IntPtr.Zero)};
				bool[] NeedsBypass = new bool[]{(args[18] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[19]).ToInt32()};
				instance.owner.FireBeforeQueryKey(Context, DesiredAccess, LastWriteTime, Name, Class, SubKeyCount, MaxSubKeyLength, MaxSubKeyClassLength, ValueCount, MaxValueNameLength, MaxValueDataLength, ForceRefresh, Virtual, VirtualCopy, VirtualStoreAccess, TransactedAccess, WOW64Access, Loaded, NeedsBypass, STATUS);
				Marshal.WriteInt64(args[2], ToFileTime(LastWriteTime[0]));
				lengths[3] = CopyToBuffer(Name[0], args[3], lengths[3]);
				lengths[4] = CopyToBuffer(Class[0], args[4], lengths[4]);
				args[5] = (IntPtr)SubKeyCount[0];
				args[6] = (IntPtr)MaxSubKeyLength[0];
				args[7] = (IntPtr)MaxSubKeyClassLength[0];
				args[8] = (IntPtr)ValueCount[0];
				args[9] = (IntPtr)MaxValueNameLength[0];
				args[10] = (IntPtr)MaxValueDataLength[0];
				args[11] = ForceRefresh[0] ? (IntPtr)1 : (IntPtr)0;
				args[12] = Virtual[0] ? (IntPtr)1 : (IntPtr)0;
				args[13] = VirtualCopy[0] ? (IntPtr)1 : (IntPtr)0;
				args[14] = VirtualStoreAccess[0] ? (IntPtr)1 : (IntPtr)0;
				args[15] = TransactedAccess[0] ? (IntPtr)1 : (IntPtr)0;
				args[16] = WOW64Access[0] ? (IntPtr)1 : (IntPtr)0;
				args[17] = Loaded[0] ? (IntPtr)1 : (IntPtr)0;
				args[18] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[19] = (IntPtr)STATUS[0];
			}
			break;
			// Mirrors event 9 without the DesiredAccess slot, so each slot index is one lower.
			case 21:
			{
				IntPtr Context = args[0];
				string ValueName = IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]);
				int ValueNameLength = (args[2]).ToInt32();
				int[] ValueType = new int[]{(args[3]).ToInt32()};
				long[] NumericValue = new long[]{Marshal.ReadInt64(args[4])};
				string[] BufferValue = new string[]{IsNonWindows() ? Marshal.PtrToStringAnsi(args[5]) : Marshal.PtrToStringUni(args[5])};
				IntPtr BufferPointer = (args[6].ToInt64() == 0) ? IntPtr.Zero : new IntPtr(args[6].ToInt64());
				int BufferLength = (args[7]).ToInt32();
				int[] DataLength = new int[]{(args[8]).ToInt32()};
				bool[] Virtual = new bool[]{(args[9] != IntPtr.Zero)};
				bool[] Loaded = new bool[]{(args[10] != IntPtr.Zero)};
				bool[] NeedsBypass = new bool[]{(args[11] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[12]).ToInt32()};
				instance.owner.FireBeforeQueryValue(Context, ValueName, ValueNameLength, ValueType, NumericValue, BufferValue, BufferPointer, BufferLength, DataLength, Virtual, Loaded, NeedsBypass, STATUS);
				args[3] = (IntPtr)ValueType[0];
				Marshal.WriteInt64(args[4], NumericValue[0]);
				lengths[5] = CopyToBuffer(BufferValue[0], args[5], lengths[5]);
				args[8] = (IntPtr)DataLength[0];
				args[9] = Virtual[0] ? (IntPtr)1 : (IntPtr)0;
				args[10] = Loaded[0] ? (IntPtr)1 : (IntPtr)0;
				args[11] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[12] = (IntPtr)STATUS[0];
			}
			break;
			case 22:
			{
				IntPtr Context = args[0];
				string NewName = IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]);
				bool[] NeedsBypass = new bool[]{(args[2] != IntPtr.Zero)};
				bool[] KeyNameIsEmpty = new bool[]{(args[3] != IntPtr.Zero)};
				bool[] KeyIsEmpty = new bool[]{(args[4] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[5]).ToInt32()};
				instance.owner.FireBeforeRenameKey(Context, NewName, NeedsBypass, KeyNameIsEmpty, KeyIsEmpty, STATUS);
				args[2] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[3] = KeyNameIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[4] = KeyIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[5] = (IntPtr)STATUS[0];
			}
			break;
			// LastWriteTime is passed by value and not written back; only the three flags and
			// STATUS return to the native side.
			case 23:
			{
				IntPtr Context = args[0];
				System.DateTime LastWriteTime = System.DateTime.FromFileTimeUtc(Marshal.ReadInt64(args[1]));
				bool[] NeedsBypass = new bool[]{(args[2] != IntPtr.Zero)};
				bool[] KeyNameIsEmpty = new bool[]{(args[3] != IntPtr.Zero)};
				bool[] KeyIsEmpty = new bool[]{(args[4] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[5]).ToInt32()};
				instance.owner.FireBeforeSetKey(Context, LastWriteTime, NeedsBypass, KeyNameIsEmpty, KeyIsEmpty, STATUS);
				args[2] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[3] = KeyNameIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[4] = KeyIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[5] = (IntPtr)STATUS[0];
			}
			break;
			// Value data is given to the handler read-only; only the bypass and emptiness flags
			// and STATUS are written back.
			case 24:
			{
				IntPtr Context = args[0];
				string ValueName = IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]);
				int ValueType = (args[2]).ToInt32();
				long NumericValue = Marshal.ReadInt64(args[3]);
				string BufferValue = IsNonWindows() ? Marshal.PtrToStringAnsi(args[4]) : Marshal.PtrToStringUni(args[4]);
				IntPtr BufferPointer = (args[5].ToInt64() == 0) ? IntPtr.Zero : new IntPtr(args[5].ToInt64());
				int DataLength = (args[6]).ToInt32();
				bool[] NeedsBypass = new bool[]{(args[7] != IntPtr.Zero)};
				bool[] KeyNameIsEmpty = new bool[]{(args[8] != IntPtr.Zero)};
				bool[] KeyIsEmpty = new bool[]{(args[9] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[10]).ToInt32()};
				instance.owner.FireBeforeSetValue(Context, ValueName, ValueType, NumericValue, BufferValue, BufferPointer, DataLength, NeedsBypass, KeyNameIsEmpty, KeyIsEmpty, STATUS);
				args[7] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[8] = KeyNameIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[9] = KeyIsEmpty[0] ? (IntPtr)1 : (IntPtr)0;
				args[10] = (IntPtr)STATUS[0];
			}
			break;
			case 25:
			{
				IntPtr Context = args[0];
				int[] STATUS = new int[]{(args[1]).ToInt32()};
				instance.owner.FireCleanupKeyContext(Context, STATUS);
				args[1] = (IntPtr)STATUS[0];
			}
			break;
			// Attributes, RootObject and AccessState are input only, so only NeedsBypass and
			// STATUS return to the native side.
			case 26:
			{
				IntPtr Context = args[0];
				long Attributes = Marshal.ReadInt64(args[1]);
				IntPtr RootObject = args[2];
				int AccessState = (args[3]).ToInt32();
				bool[] NeedsBypass = new bool[]{(args[4] != IntPtr.Zero)};
				int[] STATUS = new int[]{(args[5]).ToInt32()};
				instance.owner.FireCloseKeyHandle(Context, Attributes, RootObject, AccessState, NeedsBypass, STATUS);
				args[4] = NeedsBypass[0] ? (IntPtr)1 : (IntPtr)0;
				args[5] = (IntPtr)STATUS[0];
			}
			break;
			// The native message is reported to the owner; nothing is written back.
			case 27:
			{
				int TargetCode = (args[0]).ToInt32();
				string Message = IsNonWindows() ? Marshal.PtrToStringAnsi(args[1]) : Marshal.PtrToStringUni(args[1]);
				instance.owner.FireError(TargetCode, Message);
			}
			break;
			// The handler may change the thread kind value, which is written back into args[0].
			case 28:
			{
				int[] thrKind = new int[]{(args[0]).ToInt32()};
				instance.owner.FireWorkerThreadCreation(thrKind);
				args[0] = (IntPtr)thrKind[0];
			}
			break;
			case 29:
			{
				instance.owner.FireWorkerThreadTermination();
			}
			break;
			// Event 505 is accepted and does nothing. Unknown ids also fall through without
			// effect, and the callback then returns the current event error code.
			case 505:
			break;
		}
		}
		catch (Exception e)
		{
			// Any exception becomes the stored event error. A _ci keeps its code and message; any
			// other exception is reported as code -1 with its message.
			instance._ae(e as _ci ?? new _ci(-1, e.Message));
		}
		finally
		{
			System.Threading.Thread.EndThreadAffinity();
		}
		// Returns the stored event error code, so an exception from a handler reaches the native
		// caller as its code. The code stays set until something clears it through _ae.
		return instance.ReadEventErrorCode(instance.handle);
	}

	/// <summary>
	/// Reads property 2010 as a code page number and returns that encoding's BodyName. Any failure,
	/// such as an unsupported code page, returns null.
	/// </summary>
	internal unsafe string _8K()
	{
		if (handle == IntPtr.Zero)
			return(null);

		try {
			int retVal = GetInt(handle, 2010, 0, 0, null);
			// On non-Windows a 0 is replaced by code page 28591. On Windows a 0 is passed through,
			// and Encoding.GetEncoding(0) returns the runtime's default encoding.
			if ((retVal == 0) && IsNonWindows())
				retVal = 28591;
			return(Encoding.GetEncoding(retVal).BodyName);
		} catch {
			return(null);
		}
	}

	/// <summary>
	/// String property 2011 always uses the ANSI entry point, with no platform switch or id offset.
	/// </summary>
	internal unsafe string _go()
	{
		if (handle == IntPtr.Zero)
			return(null);

		IntPtr p = GetStringAnsi(handle, 2011, 0, 0, null);

		// Get* results carry the data itself, so failure is detected by querying the last error
		// code afterwards rather than from the return value.
		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(Marshal.PtrToStringAnsi(p));
	}

	/// <summary>
	/// Setters report failure through their return code, which is turned into a _ci with the native
	/// message.
	/// </summary>
	internal void _sk(string value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetStringAnsi(handle, 2011, 0, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Boolean property 1. It returns false without a native call when no handle exists, and throws
	/// _ci on a native error.
	/// </summary>
	internal unsafe bool _9k()
	{
		if (handle == IntPtr.Zero)
			return(false);

		bool value = GetBool(handle, 1, 0, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _u(bool value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetBool(handle, 1, 0, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Integer property 2, paired with the setter _De. It returns 0 when no handle exists.
	/// </summary>
	internal unsafe int _Xc()
	{
		if (handle == IntPtr.Zero)
			return(0);

		int value = GetInt(handle, 2, 0, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _De(int value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetInt(handle, 2, 0, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Integer property 3 with setter _qM, following the same get, error check and return order.
	/// </summary>
	internal unsafe int _2O()
	{
		if (handle == IntPtr.Zero)
			return(0);

		int value = GetInt(handle, 3, 0, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _qM(int value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetInt(handle, 3, 0, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Indexed integer property 4, where index selects the entry. The native side validates it, and
	/// a failure surfaces as _ci.
	/// </summary>
	internal unsafe int _mM(int index)
	{
		if (handle == IntPtr.Zero)
			return(0);

		int value = GetInt(handle, 4, index, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _Sg(int index, int value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetInt(handle, 4, index, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Indexed string property 5. On Windows it uses id 10005 with UTF-16; elsewhere it uses id 5
	/// with ANSI. It returns "" rather than null when no handle exists.
	/// </summary>
	internal unsafe string _Sp(int index)
	{
		if (handle == IntPtr.Zero)
			return "";

		IntPtr p = IsNonWindows() ? GetStringAnsi(handle, 5, index, 0, null) : GetStringUni(handle, 10005, index, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		// The pointer is decoded with the same encoding used to fetch it, so both platform tests
		// must stay in step.
		if (!IsNonWindows())
	        return Marshal.PtrToStringUni(p);
	    else
		    return Marshal.PtrToStringAnsi(p);
	}

	/// <summary>
	/// Setter for indexed string 5; the id and encoding are chosen by the same platform test as the
	/// getter.
	/// </summary>
	internal void _3p(int index, string value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = IsNonWindows() ? SetStringAnsi(handle, 5, index, value, 0) : SetStringUni(handle, 10005, index, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Integer property 6 with setter _7g.
	/// </summary>
	internal unsafe int _jC()
	{
		if (handle == IntPtr.Zero)
			return(0);

		int value = GetInt(handle, 6, 0, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _7g(int value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetInt(handle, 6, 0, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Indexed integer property 7 with setter _lF.
	/// </summary>
	internal unsafe int _Ao(int index)
	{
		if (handle == IntPtr.Zero)
			return(0);

		int value = GetInt(handle, 7, index, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _lF(int index, int value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetInt(handle, 7, index, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Indexed 64-bit property 8. The native side writes into the local variable through its
	/// pointer, which starts at 0.
	/// </summary>
	internal unsafe long _NN(int index)
	{
		if (handle == IntPtr.Zero)
			return(0L);

		long value = 0L;
		GetLong(handle, 8, index, 0, &value);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	/// <summary>
	/// The 64-bit value is passed by reference, and the native return code decides whether to
	/// throw.
	/// </summary>
	internal void _Yh(int index, long value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetLong(handle, 8, index, ref value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Indexed string property 9, or 10009 as UTF-16 on Windows, with setter _JG.
	/// </summary>
	internal unsafe string _5C(int index)
	{
		if (handle == IntPtr.Zero)
			return "";

		IntPtr p = IsNonWindows() ? GetStringAnsi(handle, 9, index, 0, null) : GetStringUni(handle, 10009, index, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (!IsNonWindows())
	        return Marshal.PtrToStringUni(p);
	    else
		    return Marshal.PtrToStringAnsi(p);
	}

	internal void _JG(int index, string value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = IsNonWindows() ? SetStringAnsi(handle, 9, index, value, 0) : SetStringUni(handle, 10009, index, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Integer property 10 with setter _UG.
	/// </summary>
	internal unsafe int _jF()
	{
		if (handle == IntPtr.Zero)
			return(0);

		int value = GetInt(handle, 10, 0, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _UG(int value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetInt(handle, 10, 0, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Indexed integer property 11 with setter _gC.
	/// </summary>
	internal unsafe int _fL(int index)
	{
		if (handle == IntPtr.Zero)
			return(0);

		int value = GetInt(handle, 11, index, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _gC(int index, int value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetInt(handle, 11, index, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Indexed 64-bit property 12, read through a pointer as in _NN, with setter _Pp.
	/// </summary>
	internal unsafe long _oe(int index)
	{
		if (handle == IntPtr.Zero)
			return(0L);

		long value = 0L;
		GetLong(handle, 12, index, 0, &value);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _Pp(int index, long value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetLong(handle, 12, index, ref value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Indexed string property 13, or 10013 on Windows, with setter _yb.
	/// </summary>
	internal unsafe string _jO(int index)
	{
		if (handle == IntPtr.Zero)
			return "";

		IntPtr p = IsNonWindows() ? GetStringAnsi(handle, 13, index, 0, null) : GetStringUni(handle, 10013, index, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (!IsNonWindows())
	        return Marshal.PtrToStringUni(p);
	    else
		    return Marshal.PtrToStringAnsi(p);
	}

	internal void _yb(int index, string value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = IsNonWindows() ? SetStringAnsi(handle, 13, index, value, 0) : SetStringUni(handle, 10013, index, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Boolean property 14 with setter _oE.
	/// </summary>
	internal unsafe bool _3j()
	{
		if (handle == IntPtr.Zero)
			return(false);

		bool value = GetBool(handle, 14, 0, 0, null);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _oE(bool value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetBool(handle, 14, 0, value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Non-indexed 64-bit property 15 with setter _vG.
	/// </summary>
	internal unsafe long _xK()
	{
		if (handle == IntPtr.Zero)
			return(0L);

		long value = 0L;
		GetLong(handle, 15, 0, 0, &value);

		int ret = GetLastErrorCode(handle);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return(value);
	}

	internal void _vG(long value)
	{
		if (handle == IntPtr.Zero)
			return;
		int ret = SetLong(handle, 15, 0, ref value, 0);
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// These three return the helper objects built in the constructor; they are never null after
	/// construction.
	/// </summary>
	internal _yo _NP()
	{
		return collectionA;
	}

	internal _aD _zE()
	{
		return collectionB;
	}

	internal _FH _ti()
	{
		return collectionC;
	}

	/// <summary>
	/// Calls native method 2 (10002 on Windows) with name, flags and value. Slot 3 receives the
	/// result, and a nonzero result means true.
	/// </summary>
	public unsafe bool _ZA(string name, int flags, string value)
	{
		// Slots 0 to 2 carry inputs and slot 3 is left for the native result. The length array is
		// zeroed because all inputs are terminated strings or plain integers.
		IntPtr *pp = stackalloc IntPtr[4];
		int *ppl = stackalloc int[4];

		for (int i = 0; i <= 3; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		pp[1] = (IntPtr)flags;
		pp[2] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(value + "\0") : Marshal.StringToHGlobalUni(value + "\0");


		// When there is no native handle the call is skipped and ret is 0.
		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 2 : 10002, 3, pp, ppl, null) : 0;

		// The unmanaged string copies are freed before the error check, so they are released on
		// failure as well as success.
		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);
		if(pp[2] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[2]);

		// A nonzero code is thrown as _ci with the native last-error message.
		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[3] == IntPtr.Zero)
			return false;
		return true;
	}
	/// <summary>
	/// Method 3 (10003 on Windows) with an integer and a flag stored as 1 or 0; it returns nothing.
	/// </summary>
	public unsafe void _Hb(int id, bool flag)
	{
		IntPtr *pp = stackalloc IntPtr[3];
		int *ppl = stackalloc int[3];

		for (int i = 0; i <= 2; ++i)
			ppl[i] = 0;

		*pp = (IntPtr)id;
		pp[1] = (IntPtr)(flag ? 1 : 0);


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 3 : 10003, 2, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}
	/// <summary>
	/// Method 4 (10004 on Windows) with a name and a flag; the name's unmanaged copy is freed after
	/// the call.
	/// </summary>
	public unsafe void _WO(string name, bool flag)
	{
		IntPtr *pp = stackalloc IntPtr[3];
		int *ppl = stackalloc int[3];

		for (int i = 0; i <= 2; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		pp[1] = (IntPtr)(flag ? 1 : 0);


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 4 : 10004, 2, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}
	/// <summary>
	/// Method 5 (10005 on Windows). The 64-bit value is placed in separately allocated unmanaged
	/// memory, because a pointer-sized slot cannot hold it on 32-bit platforms.
	/// </summary>
	public unsafe bool _gJ(string name, int flags, long value)
	{
		IntPtr *pp = stackalloc IntPtr[4];
		int *ppl = stackalloc int[4];

		for (int i = 0; i <= 3; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		pp[1] = (IntPtr)flags;
		// Allocates 8 bytes for the long; the block is freed after the call together with the
		// name.
		pp[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
		Marshal.WriteInt64(pp[2], value);

		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 5 : 10005, 3, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);
		if(pp[2] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[2]);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[3] == IntPtr.Zero)
			return false;
		return true;
	}
	/// <summary>
	/// Method 6 (10006 on Windows); same integer-and-flag shape as _Hb.
	/// </summary>
	public unsafe void _sM(int id, bool flag)
	{
		IntPtr *pp = stackalloc IntPtr[3];
		int *ppl = stackalloc int[3];

		for (int i = 0; i <= 2; ++i)
			ppl[i] = 0;

		*pp = (IntPtr)id;
		pp[1] = (IntPtr)(flag ? 1 : 0);


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 6 : 10006, 2, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}
	/// <summary>
	/// Method 7 (10007 on Windows); same name-and-flag shape as _WO.
	/// </summary>
	public unsafe void _Np(string name, bool flag)
	{
		IntPtr *pp = stackalloc IntPtr[3];
		int *ppl = stackalloc int[3];

		for (int i = 0; i <= 2; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		pp[1] = (IntPtr)(flag ? 1 : 0);


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 7 : 10007, 2, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}
	/// <summary>
	/// Method 8 (10008 on Windows); same shape as _gJ, with a 64-bit value passed through allocated
	/// memory and a boolean result in slot 3.
	/// </summary>
	public unsafe bool _kJ(string name, int flags, long value)
	{
		IntPtr *pp = stackalloc IntPtr[4];
		int *ppl = stackalloc int[4];

		for (int i = 0; i <= 3; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		pp[1] = (IntPtr)flags;
		pp[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
		Marshal.WriteInt64(pp[2], value);

		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 8 : 10008, 3, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);
		if(pp[2] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[2]);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[3] == IntPtr.Zero)
			return false;
		return true;
	}
	/// <summary>
	/// Method 9 (10009 on Windows) takes no parameters; the one-slot arrays exist only so valid
	/// pointers are passed.
	/// </summary>
	public unsafe void _pI()
	{
		IntPtr *pp = stackalloc IntPtr[1];
		int *ppl = stackalloc int[1];

		for (int i = 0; i <= 0; ++i)
			ppl[i] = 0;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 9 : 10009, 0, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// The names "LastError" and "LastErrorCode" are answered locally from the last-error
	/// functions. Any other string is sent to method 10, which has no Windows id offset and always
	/// uses ANSI.
	/// </summary>
	public unsafe string _Bb(string configurationString){
		if(configurationString == "LastError")
			return ReadLastError(handle);
		if(configurationString == "LastErrorCode")
			return "" + ReadLastErrorCode(handle);

		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = Marshal.StringToHGlobalAnsi(configurationString + "\0");

		// Slot 0 carries the configuration string and slot 1 receives a pointer to the ANSI reply.
		int ret = handle != IntPtr.Zero ? DoMethod(handle, 10, 1, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		// The reply pointer is decoded into a managed string.
		return Marshal.PtrToStringAnsi(pp[1]);
	}

	/// <summary>
	/// Method 11 (10011 on Windows) with a single string argument.
	/// </summary>
	public unsafe void _hI(string name){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 11 : 10011, 1, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Method 12 (10012 on Windows) with no inputs, so the result lands in slot 0; nonzero means
	/// true.
	/// </summary>
	public unsafe bool _5O(){
		IntPtr *pp = stackalloc IntPtr[1];
		int *ppl = stackalloc int[1];

		for (int i = 0; i <= 0; ++i)
			ppl[i] = 0;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 12 : 10012, 0, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (*pp == IntPtr.Zero)
			return false;
		return true;
	}

	/// <summary>
	/// Method 13 (10013 on Windows); same shape as _5O, with the result in slot 0.
	/// </summary>
	public unsafe bool _vN(){
		IntPtr *pp = stackalloc IntPtr[1];
		int *ppl = stackalloc int[1];

		for (int i = 0; i <= 0; ++i)
			ppl[i] = 0;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 13 : 10013, 0, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (*pp == IntPtr.Zero)
			return false;
		return true;
	}

	/// <summary>
	/// Method 14 (10014 on Windows); same two-string shape as _ZA, with the boolean result in slot
	/// 3.
	/// </summary>
	public unsafe bool _YO(string name, int flags, string value){
		IntPtr *pp = stackalloc IntPtr[4];
		int *ppl = stackalloc int[4];

		for (int i = 0; i <= 3; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		pp[1] = (IntPtr)flags;
		pp[2] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(value + "\0") : Marshal.StringToHGlobalUni(value + "\0");


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 14 : 10014, 3, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);
		if(pp[2] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[2]);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[3] == IntPtr.Zero)
			return false;
		return true;
	}

	/// <summary>
	/// Method 15 (10015 on Windows) with name, flags and a 64-bit value in allocated memory; the
	/// result is in slot 3.
	/// </summary>
	public unsafe bool _xm(string name, int flags, long value){
		IntPtr *pp = stackalloc IntPtr[4];
		int *ppl = stackalloc int[4];

		for (int i = 0; i <= 3; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		pp[1] = (IntPtr)flags;
		pp[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
		Marshal.WriteInt64(pp[2], value);

		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 15 : 10015, 3, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);
		if(pp[2] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[2]);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[3] == IntPtr.Zero)
			return false;
		return true;
	}

	/// <summary>
	/// Method 16 (10016 on Windows); same shape as _xm.
	/// </summary>
	public unsafe bool _Lb(string name, int flags, long value){
		IntPtr *pp = stackalloc IntPtr[4];
		int *ppl = stackalloc int[4];

		for (int i = 0; i <= 3; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		pp[1] = (IntPtr)flags;
		pp[2] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
		Marshal.WriteInt64(pp[2], value);

		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 16 : 10016, 3, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);
		if(pp[2] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[2]);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[3] == IntPtr.Zero)
			return false;
		return true;
	}

	/// <summary>
	/// Method 17 (10017 on Windows). With one input, the integer result is in slot 1.
	/// </summary>
	public unsafe int _VF(string name){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 17 : 10017, 1, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		// The pointer-sized result is narrowed to int.
		return (int)pp[1];
	}

	/// <summary>
	/// Method 18 (10018 on Windows) returns a 64-bit value through the result pointer rather than a
	/// slot, which keeps it whole on 32-bit platforms.
	/// </summary>
	public unsafe long _tC(string name){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		long result = 0L;

		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 18 : 10018, 1, pp, ppl, &result) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return result;
	}

	/// <summary>
	/// Method 19 (10019 on Windows) with no inputs; the integer result comes back in slot 0.
	/// </summary>
	public unsafe int _cH(){
		IntPtr *pp = stackalloc IntPtr[1];
		int *ppl = stackalloc int[1];

		for (int i = 0; i <= 0; ++i)
			ppl[i] = 0;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 19 : 10019, 0, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return (int)*pp;
	}

	/// <summary>
	/// Method 20 (10020 on Windows) returns a string pointer in slot 0, decoded as UTF-16 on
	/// Windows and ANSI elsewhere.
	/// </summary>
	public unsafe string _vo(){
		IntPtr *pp = stackalloc IntPtr[1];
		int *ppl = stackalloc int[1];

		for (int i = 0; i <= 0; ++i)
			ppl[i] = 0;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 20 : 10020, 0, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (!IsNonWindows())
	        return Marshal.PtrToStringUni(*pp);
	    else
		    return Marshal.PtrToStringAnsi(*pp);
	}

	/// <summary>
	/// Method 21 (10021 on Windows); integer result in slot 0.
	/// </summary>
	public unsafe int _kj(){
		IntPtr *pp = stackalloc IntPtr[1];
		int *ppl = stackalloc int[1];

		for (int i = 0; i <= 0; ++i)
			ppl[i] = 0;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 21 : 10021, 0, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return (int)*pp;
	}

	/// <summary>
	/// Method 22 (10022 on Windows) returns a 64-bit value through the result pointer.
	/// </summary>
	public unsafe long _1n(){
		IntPtr *pp = stackalloc IntPtr[1];
		int *ppl = stackalloc int[1];

		for (int i = 0; i <= 0; ++i)
			ppl[i] = 0;

		long result = 0L;

		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 22 : 10022, 0, pp, ppl, &result) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		return result;
	}

	/// <summary>
	/// Method 23 (10023 on Windows) with one string argument and no result.
	/// </summary>
	public unsafe void _VO(string name){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 23 : 10023, 1, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Method 24 (10024 on Windows) with three strings and flags in slots 0 to 3. All three
	/// unmanaged strings are freed before the error check.
	/// </summary>
	public unsafe bool _lk(string first, string second, string third, int flags){
		IntPtr *pp = stackalloc IntPtr[5];
		int *ppl = stackalloc int[5];

		for (int i = 0; i <= 4; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(first + "\0") : Marshal.StringToHGlobalUni(first + "\0");
		pp[1] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(second + "\0") : Marshal.StringToHGlobalUni(second + "\0");
		pp[2] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(third + "\0") : Marshal.StringToHGlobalUni(third + "\0");
		pp[3] = (IntPtr)flags;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 24 : 10024, 4, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);
		if(pp[1] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[1]);
		if(pp[2] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[2]);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		// Slot 4, after the four inputs, holds the boolean result.
		if (pp[4] == IntPtr.Zero)
			return false;
		return true;
	}

	/// <summary>
	/// Method 25 (10025 on Windows) with one integer argument.
	/// </summary>
	public unsafe void _HA(int id){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = (IntPtr)id;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 25 : 10025, 1, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Method 26 (10026 on Windows) with one string argument.
	/// </summary>
	public unsafe void _zm(string name){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 26 : 10026, 1, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Method 27 (10027 on Windows) with one integer argument.
	/// </summary>
	public unsafe void _VC(int id){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = (IntPtr)id;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 27 : 10027, 1, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Method 28 (10028 on Windows) with one string argument.
	/// </summary>
	public unsafe void _Sl(string name){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 28 : 10028, 1, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Method 29 (10029 on Windows) with one integer input; the boolean result is read from slot 1.
	/// </summary>
	public unsafe bool _wA(int id){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = (IntPtr)id;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 29 : 10029, 1, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[1] == IntPtr.Zero)
			return false;
		return true;
	}

	/// <summary>
	/// Method 30 (10030 on Windows) with a name, flags and two flags stored as 1 or 0. Only the
	/// name needs freeing, and the result is in slot 4.
	/// </summary>
	public unsafe bool _rk(string name, int flags, bool firstFlag, bool secondFlag){
		IntPtr *pp = stackalloc IntPtr[5];
		int *ppl = stackalloc int[5];

		for (int i = 0; i <= 4; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");
		pp[1] = (IntPtr)flags;
		pp[2] = (IntPtr)(firstFlag ? 1 : 0);
		pp[3] = (IntPtr)(secondFlag ? 1 : 0);


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 30 : 10030, 4, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[4] == IntPtr.Zero)
			return false;
		return true;
	}

	/// <summary>
	/// Method 31 (10031 on Windows) with one integer argument and no result.
	/// </summary>
	public unsafe void _8e(int id){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = (IntPtr)id;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 31 : 10031, 1, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Method 32 (10032 on Windows) with no parameters and no result.
	/// </summary>
	public unsafe void _tA(){
		IntPtr *pp = stackalloc IntPtr[1];
		int *ppl = stackalloc int[1];

		for (int i = 0; i <= 0; ++i)
			ppl[i] = 0;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 32 : 10032, 0, pp, ppl, null) : 0;

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
	}

	/// <summary>
	/// Method 33 (10033 on Windows) with one string input; the boolean result is in slot 1.
	/// </summary>
	public unsafe bool _dA(string name){
		IntPtr *pp = stackalloc IntPtr[2];
		int *ppl = stackalloc int[2];

		for (int i = 0; i <= 1; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(name + "\0") : Marshal.StringToHGlobalUni(name + "\0");


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 33 : 10033, 1, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[1] == IntPtr.Zero)
			return false;
		return true;
	}

	/// <summary>
	/// Method 34 (10034 on Windows); same three-strings-and-flags shape as _lk, with the boolean
	/// result in slot 4.
	/// </summary>
	public unsafe bool _Nh(string first, string second, string third, int flags){
		IntPtr *pp = stackalloc IntPtr[5];
		int *ppl = stackalloc int[5];

		for (int i = 0; i <= 4; ++i)
			ppl[i] = 0;

		*pp = IsNonWindows() ? Marshal.StringToHGlobalAnsi(first + "\0") : Marshal.StringToHGlobalUni(first + "\0");
		pp[1] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(second + "\0") : Marshal.StringToHGlobalUni(second + "\0");
		pp[2] = IsNonWindows() ? Marshal.StringToHGlobalAnsi(third + "\0") : Marshal.StringToHGlobalUni(third + "\0");
		pp[3] = (IntPtr)flags;


		int ret = handle != IntPtr.Zero ? DoMethod(handle, IsNonWindows() ? 34 : 10034, 4, pp, ppl, null) : 0;

		if(*pp != IntPtr.Zero)
			Marshal.FreeHGlobal(*pp);
		if(pp[1] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[1]);
		if(pp[2] != IntPtr.Zero)
			Marshal.FreeHGlobal(pp[2]);

		if(ret != 0)
			throw new _ci(ret, ReadLastError(handle));
		if (pp[4] == IntPtr.Zero)
			return false;
		return true;
	}

}

}
