/*
 * Wraps a native process and thread filter object in a managed class. The constructor creates the
 * native instance and passes a GCHandle to itself as the callback context. Typed getters and
 * setters read and write numbered native properties. The public operations pack their arguments
 * into pointer-sized slots for one generic invoke entry point. Native events come back through
 * EventCallback, which recovers this instance from the context, unpacks the slots, forwards them
 * to the owner's Fire methods and writes any handler changes back. A failing call throws _ci with
 * the native last-error text. A handler exception is stored as the native event error and returned
 * to native code. Dispose destroys the native object and frees the self handle.
 */
using System;
using System.Runtime.InteropServices;

namespace cbf200__P {
    internal class ProcessFilterNative : IDisposable {
        /// <summary>
        /// Native instance handle. It is zero before a successful create and after Dispose. Each
        /// property accessor and each NativeDo call checks it before calling into native code.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;
        /// <summary>
        /// Delegate handed to NativeCreate as the event entry point. Native code keeps only its
        /// function pointer, so holding it in a field keeps the delegate reachable for as long as
        /// this object lives.
        /// </summary>
        private unsafe _1l _callback = new _1l(EventCallback);
        /// <summary>
        /// Normal GCHandle to this instance. Its value is passed as the native context so that
        /// EventCallback can turn the context back into the object. It is freed in Dispose.
        /// </summary>
        private GCHandle _selfHandle;
        /// <summary>
        /// Receives every event forwarded from EventCallback. The constructor casts its owner
        /// argument to this type as its first step, so an owner of another type fails there with
        /// InvalidCastException before any native object exists.
        /// </summary>
        private _kL _owner;
        private const string LibraryName = "cbfsfilter20";
        private Boolean _disposed = false;
        /// <summary>
        /// Only SetEnabled writes it and only IsEnabled reads it.
        /// </summary>
        private Boolean _enabled = true;

        /// <summary>
        /// Lazily filled cache of the platform test. It stays null until IsNotWindows first runs.
        /// </summary>
        private static Boolean? _isNotWindows;

        /// <summary>
        /// Every entry point below takes the instance handle first. Several managed signatures bind
        /// to the same Get and Set exports, so each property type can be passed or returned in its
        /// own shape. propertyId picks the property.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Create",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr NativeCreate(_1l callback, IntPtr context, String reserved, Int32 mode);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Destroy",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeDestroy(IntPtr handle);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_CheckIndex",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeCheckIndex(IntPtr handle, Int32 propertyId, Int32 index);
        /// <summary>
        /// These Get overloads share one export. A scalar comes back either as the return value or
        /// through the Int64 pointer, as GetValue5 shows. Failure is reported afterwards through
        /// NativeGetLastErrorCode, not through the return value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Get",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static unsafe extern Int32 NativeGetInt(IntPtr handle, Int32 propertyId, Int32 index, Int32 length, Int64* value);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Get",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static unsafe extern Int32 NativeGetEnum(IntPtr handle, Int32 propertyId, Int32 index, Int32 length, Int64* value);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Get",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static unsafe extern Int32 NativeGetBitmask(IntPtr handle, Int32 propertyId, Int32 index, Int32 length, Int64* value);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Get",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static unsafe extern IntPtr NativeGetLong(IntPtr handle, Int32 propertyId, Int32 index, Int32 length, Int64* value);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Get",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static unsafe extern Boolean NativeGetBool(IntPtr handle, Int32 propertyId, Int32 index, Int32 length, Int64* value);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Get",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static unsafe extern IntPtr NativeGetString(IntPtr handle, Int32 propertyId, Int32 index, Int32 length, Int64* value);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Get",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static unsafe extern IntPtr NativeGetStringUnicode(IntPtr handle, Int32 propertyId, Int32 index, Int32 length, Int64* value);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Get",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static unsafe extern IntPtr NativeGetBytes(IntPtr handle, Int32 propertyId, Int32 index, Int32* length, Int64* value);
        /// <summary>
        /// The Set overloads return a status code directly. Zero means success, and each setter in
        /// this class throws when the status is nonzero.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Set",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetInt(IntPtr handle, Int32 propertyId, Int32 index, Int32 value, Int32 length);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Set",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetEnum(IntPtr handle, Int32 propertyId, Int32 index, Int32 value, Int32 length);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Set",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetBitmask(IntPtr handle, Int32 propertyId, Int32 index, Int32 value, Int32 length);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Set",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetObject(IntPtr handle, Int32 propertyId, Int32 index, Object value, Int32 length);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Set",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetLong(IntPtr handle, Int32 propertyId, Int32 index, ref Int64 value, Int32 length);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Set",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetBool(IntPtr handle, Int32 propertyId, Int32 index, Boolean value, Int32 length);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Set",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetString(IntPtr handle, Int32 propertyId, Int32 index, String value, Int32 length);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Set",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetStringUnicode(IntPtr handle, Int32 propertyId, Int32 index, String value, Int32 length);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Set",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetPointer(IntPtr handle, Int32 propertyId, Int32 index, IntPtr value, Int32 length);
        /// <summary>
        /// Generic method invoker. methodId picks the operation and paramCount says how many
        /// leading slots of parameters are inputs. The wrappers below read outputs either from the
        /// slot right after the inputs or through the result pointer. Every public operation here
        /// goes through it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_Do",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static unsafe extern Int32 NativeDo(IntPtr handle, Int32 methodId, Int32 paramCount, IntPtr* parameters, Int32* lengths, Int64* result);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_EvtStr",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr NativeEventStringAnsi(IntPtr eventString, Int32 index, String value, Int32 option);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_EvtStr",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr NativeEventStringUnicode(IntPtr eventString, Int32 index, String value, Int32 option);
        /// <summary>
        /// Last-error accessors for ordinary calls. They are separate from the event-error pair
        /// below, which carries failures out of event handlers.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_GetLastErrorCode",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeGetLastErrorCode(IntPtr handle);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_GetLastError",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr NativeGetLastError(IntPtr handle);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_SetLastErrorAndCode",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetLastErrorAndCode(IntPtr handle, Int32 code, String message);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_GetEventErrorCode",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeGetEventErrorCode(IntPtr handle);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_GetEventError",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr NativeGetEventError(IntPtr handle);
        [System.Runtime.InteropServices.DllImport(LibraryName, EntryPoint = "CBFSFilter_CBProcess_SetEventErrorAndCode",
            CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Int32 NativeSetEventErrorAndCode(IntPtr handle, Int32 code, String message);

        private static IntPtr GetEventString(IntPtr eventString, Int32 index, String value, Int32 option) {
            switch (option) {
                case 1: {
                    return NativeEventStringAnsi(eventString, index, value, option);
                }
                case 2: {
                    return NativeEventStringUnicode(eventString, index, value, option);
                }
                default: {
                    throw new _ci(-1, "Fatal error: invalid EvtStr option.");
                }
            }
        }

        private static unsafe Int32 WriteStringToBuffer(String text, IntPtr buffer, Int32 size) {
            if (String.IsNullOrEmpty(text) || (buffer == IntPtr.Zero)) {
                return (0);
            }
            Int32 written;
            if (IsNotWindows()) {
                fixed (Char* utf8Source = text) {
                    written = System.Text.Encoding.UTF8.GetBytes(utf8Source, text.Length, (Byte*)(void*)buffer, size);
                }
            }
            else {
                if (text.Length > size) {
                    throw new System.ArgumentException("Cannot marshal string, too large for destination buffer.");
                }
                fixed (Char* unicodeSource = text) {
                    System.Text.Encoding.Unicode.GetBytes(unicodeSource, text.Length, (Byte*)(void*)buffer, size * 2);
                }
                written = text.Length;
            }
            return (written);
        }

        private static Int64 ToFileTimeOrZero(DateTime value) {
            if ((value.Kind == DateTimeKind.Local) || (value.Year < 1601)) {
                if ((value.Kind != DateTimeKind.Local) || value.ToUniversalTime().Year < 1601) {
                    return (0);
                }
            }
            return (value.ToFileTimeUtc());
        }

        /// <summary>
        /// Returns the message of the most recent failing native call on this handle. Every
        /// exception thrown after a nonzero status uses it as its text.
        /// </summary>
        private String GetLastErrorText(IntPtr handle) {
            return string.Copy(System.Runtime.InteropServices.Marshal.PtrToStringAnsi(NativeGetLastError(handle)));
        }

        private Int32 GetLastErrorCode(IntPtr handle) {
            return (NativeGetLastErrorCode(handle));
        }

        private String GetEventErrorText(IntPtr handle) {
            return string.Copy(System.Runtime.InteropServices.Marshal.PtrToStringAnsi(NativeGetEventError(handle)));
        }

        private Int32 GetEventErrorCode(IntPtr handle) {
            return (NativeGetEventErrorCode(handle));
        }

        /// <summary>
        /// Stores an event error on the native side. Passing null clears it by writing code 0 and a
        /// null message. EventCallback calls this when a handler throws, and then returns the
        /// stored code read back through GetEventErrorCode.
        /// </summary>
        public void SetEventError(_ci error) {
            if (error == null) {
                NativeSetEventErrorAndCode(_handle, 0, null);
            }
            else {
                NativeSetEventErrorAndCode(_handle, error._cg(), error._YB());
            }
        }

        /// <summary>
        /// Reads a pending event error, clears it, then throws it. Clearing happens before the
        /// throw, so the same stored error does not surface again on a later check.
        /// </summary>
        private void ThrowPendingEventError() {
            _ci error = GetEventException();
            if (error != null) {
                SetEventError(null);
                throw error;
            }
        }

        /// <summary>
        /// Returns null when there is no native object or the stored event code is 0. Otherwise it
        /// builds _ci from the native event code and message.
        /// </summary>
        protected _ci GetEventException() {
            if (_handle == IntPtr.Zero) {
                return (null);
            }
            Int32 code = GetEventErrorCode(_handle);
            if (code != 0) {
                return new _ci(code, GetEventErrorText(_handle));
            }
            return (null);
        }

        private System.Collections.Generic.Dictionary<Int32, System.IO.Stream> _streams = new System.Collections.Generic.Dictionary<int, System.IO.Stream>();

        /// <summary>
        /// Order matters here. The self handle must exist before NativeCreate because its value
        /// becomes the callback context. The mode argument is 0 off Windows and 1 on Windows. A
        /// zero handle means creation failed, and the constructor throws. The key is then written
        /// to property 249, and that status is not checked.
        /// </summary>
        public unsafe ProcessFilterNative(Object owner, Object reserved, String key) {
            _owner = (_kL)(owner);
            _selfHandle = GCHandle.Alloc(this);
            _handle = NativeCreate(_callback, (IntPtr)_selfHandle, null, IsNotWindows() ? 0 : 1);
            if (_handle == IntPtr.Zero) {
                throw new _ci(-1, "Fatal error: cannot create internal object.");
            }
            NativeSetString(_handle, 249, 0, key, 0);
        }

        /// <summary>
        /// Finalizer path. It runs the same cleanup with disposing set to false.
        /// </summary>
        ~ProcessFilterNative() {
            Dispose(false);
        }

        /// <summary>
        /// Type initializer. Any exception while preloading libraries is caught by the empty catch,
        /// so a missing library does not stop the type from initialising.
        /// </summary>
        static ProcessFilterNative() {
            try {
                PreloadNativeLibraries();
            }
            catch {
                ;
            }
        }

        /// <summary>
        /// Does something only under Mono on Unix or macOS. There it calls one entry point each in
        /// zlib, libcrypto and libssl. A P/Invoke call makes the runtime resolve and load that
        /// library at this moment. On every other runtime or platform it returns without any call.
        /// </summary>
        private static void PreloadNativeLibraries() {
            Boolean monoRuntime = (Type.GetType("Mono.Runtime") != null);
            if (monoRuntime && ((Environment.OSVersion.Platform == PlatformID.Unix) || (Environment.OSVersion.Platform == PlatformID.MacOSX))) {
                // inflateEnd given a null stream only returns an error status in zlib, and the
                // result is ignored here.
                ZlibInflateEnd(IntPtr.Zero);
                CryptoTrustCleanup();
                SslLoadErrorStrings();
            }
        }

        [System.Runtime.InteropServices.DllImport("crypto", EntryPoint = "X509_TRUST_cleanup")]
        protected static extern void CryptoTrustCleanup();
        [System.Runtime.InteropServices.DllImport("ssl", EntryPoint = "SSL_load_error_strings")]
        protected static extern void SslLoadErrorStrings();
        [System.Runtime.InteropServices.DllImport("libz", EntryPoint = "inflateEnd")]
        protected static extern Int32 ZlibInflateEnd(IntPtr stream);

        /// <summary>
        /// The platform is tested once and the answer is cached. Two threads racing on the first
        /// call both compute the same value, so the cache ends up the same either way.
        /// </summary>
        private static Boolean IsNotWindows() {
            if (!_isNotWindows.HasValue) {
                _isNotWindows = !System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);
            }
            return (_isNotWindows.Value);
        }

        /// <summary>
        /// Standard dispose pattern. Suppressing finalization stops the finalizer from running the
        /// cleanup a second time.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _disposed, so repeated calls after the first do nothing. Afterwards _handle
        /// is zero, so the property accessors return their defaults and every NativeDo call is
        /// skipped.
        /// </summary>
        public void Dispose(Boolean disposing) {
            if (!_disposed) {
                lock (this) {
                    if (_handle != IntPtr.Zero) {
                        NativeDestroy(_handle);
                    }
                    _handle = IntPtr.Zero;
                    // Freed only after NativeDestroy, so native code is done with the context
                    // before the handle it refers to is released.
                    _selfHandle.Free();
                }
            }
            _disposed = true;
        }

        internal System.IO.Stream GetStreamAt(IntPtr idPointer) {
            return (GetStream(System.Runtime.InteropServices.Marshal.ReadInt32(idPointer)));
        }

        internal System.IO.Stream GetStream(Int32 id) {
            System.IO.Stream stream = null;
            _streams.TryGetValue(id, out stream);
            return (stream);
        }

        /// <summary>
        /// Native code calls this for each event. context is the GCHandle value from the
        /// constructor. parameters is an array of pointer-sized slots whose meaning depends on
        /// eventId: integers sit directly in a slot and strings arrive as pointers. The return
        /// value is the stored event error code, so a handler exception reaches the native caller
        /// as a nonzero code.
        /// </summary>
        internal static unsafe Int32 EventCallback(IntPtr context, Int32 eventId, Int32 paramCount, IntPtr* parameters, Int32* lengths) {
            ProcessFilterNative self = (ProcessFilterNative)((GCHandle)context).Target;
            // With no live target or no owner there is nobody to notify, and 0 reports success to
            // native code.
            if ((self == null) || (self._owner == null)) {
                return (0);
            }
            // Thread affinity is held while the owner's handlers run, and it is released on every
            // path. An exception from a handler is stored as the event error.
            System.Threading.Thread.BeginThreadAffinity();
            try {
            switch (eventId) {
                case 500: {
                    System.IO.Stream stream = self.GetStreamAt(*parameters);
                    Byte[] buffer = new Byte[lengths[1]];
                    lengths[1] = stream.Read(buffer, 0, buffer.Length);
                    System.Runtime.InteropServices.Marshal.Copy(buffer, 0, parameters[1], buffer.Length);
                    break;
                }
                case 501: {
                    System.IO.Stream stream = self.GetStreamAt(*parameters);
                    Byte[] buffer = new Byte[lengths[1]];
                    System.Runtime.InteropServices.Marshal.Copy(parameters[1], buffer, 0, lengths[1]);
                    stream.Write(buffer, 0, buffer.Length);
                    lengths[1] = buffer.Length;
                    break;
                }
                case 502: {
                    System.IO.Stream stream = self.GetStreamAt(*parameters);
                    Int64 offset = System.Runtime.InteropServices.Marshal.ReadInt64(parameters[1]);
                    System.IO.SeekOrigin origin = (System.IO.SeekOrigin)System.Runtime.InteropServices.Marshal.ReadInt32(parameters[2]);
                    System.Runtime.InteropServices.Marshal.WriteIntPtr(parameters[1], (IntPtr)stream.Seek(offset, origin));
                    break;
                }
                case 503: {
                    System.IO.Stream stream = self.GetStreamAt(*parameters);
                    stream.Flush();
                    break;
                }
                case 504: {
                    System.IO.Stream stream = self.GetStreamAt(*parameters);
                    if (stream != null) {
                        stream.Close();
                    }
                    break;
                }
                case 506: {
                    System.IO.Stream stream = self.GetStreamAt(*parameters);
                    System.Runtime.InteropServices.Marshal.WriteIntPtr(parameters[1], (IntPtr)(stream.Length));
                    break;
                }
                case 1: {
                    /*// EvtError */
                    var errorCode = (Int32)(IntPtr)(*parameters);
                    // Strings are read as ANSI off Windows and as UTF-16 on Windows. This is the
                    // same platform split the operations below use for the strings they pass to
                    // NativeDo.
                    var description = IsNotWindows() ? System.Runtime.InteropServices.Marshal.PtrToStringAnsi(parameters[1]) : System.Runtime.InteropServices.Marshal.PtrToStringUni(parameters[1]);
                    self._owner.FireError(errorCode, description);
                    break;
                }
                // Slots 0 to 3 hold ids. Slots 4, 5 and 7 are string pointers, and slot 6 is a
                // flag that counts as true when nonzero. Slot 8 is the result code, which the
                // handler receives in a form it can change.
                case 2: {
                    /*// EvtProcessCreation */
                    var processId = (Int32)(IntPtr)(*parameters);
                    var parentProcessId = (Int32)(IntPtr)(parameters[1]);
                    var creatingProcessId = (Int32)(IntPtr)(parameters[2]);
                    var creatingThreadId = (Int32)(IntPtr)(parameters[3]);
                    var processName = IsNotWindows() ? System.Runtime.InteropServices.Marshal.PtrToStringAnsi(parameters[4]) : System.Runtime.InteropServices.Marshal.PtrToStringUni(parameters[4]);
                    var imageFileName = IsNotWindows() ? System.Runtime.InteropServices.Marshal.PtrToStringAnsi(parameters[5]) : System.Runtime.InteropServices.Marshal.PtrToStringUni(parameters[5]);
                    var fileOpenNameAvailable = (parameters[6] != IntPtr.Zero);
                    var commandLine = IsNotWindows() ? System.Runtime.InteropServices.Marshal.PtrToStringAnsi(parameters[7]) : System.Runtime.InteropServices.Marshal.PtrToStringUni(parameters[7]);
                    // Wrapped in a one-element array so the handler can replace the value. The
                    // line after the call copies it back into slot 8 for the native side. For
                    // example, a handler that sets resultCode[0] = 5 leaves (IntPtr)5 in slot 8.
                    var resultCode = new Int32[] { (Int32)(IntPtr)parameters[8] };
                    self._owner.FireProcessCreation(processId, parentProcessId, creatingProcessId, creatingThreadId, processName, imageFileName, fileOpenNameAvailable, commandLine, resultCode);
                    parameters[8] = (IntPtr)resultCode[0];
                    break;
                }
                case 3: {
                    /*// EvtProcessHandleOperation */
                    var duplication = *parameters != IntPtr.Zero;
                    var originatorProcessId = (Int32)(IntPtr)(parameters[1]);
                    var originatorThreadId = (Int32)(IntPtr)(parameters[2]);
                    var targetProcessId = (Int32)(IntPtr)(parameters[3]);
                    var sourceProcessId = (Int32)(IntPtr)(parameters[4]);
                    var targetHandleProcessId = (Int32)(IntPtr)(parameters[5]);
                    var originalDesiredAccess = (Int32)(IntPtr)(parameters[6]);
                    var desiredAccess = new Int32[] { (Int32)(IntPtr)parameters[7] };
                    var resultCode = new Int32[] { (Int32)(IntPtr)parameters[8] };
                    self._owner.FireProcessHandleOperation(duplication, originatorProcessId, originatorThreadId, targetProcessId, sourceProcessId, targetHandleProcessId, originalDesiredAccess, desiredAccess, resultCode);
                    parameters[7] = (IntPtr)desiredAccess[0];
                    parameters[8] = (IntPtr)resultCode[0];
                    break;
                }
                // Process id in slot 0 and name pointer in slot 1. Slot 2 is the in-out result
                // code, written back after the handler returns.
                case 4: {
                    /*// EvtProcessTermination */
                    var processId = (Int32)(IntPtr)(*parameters);
                    var processName = IsNotWindows() ? System.Runtime.InteropServices.Marshal.PtrToStringAnsi(parameters[1]) : System.Runtime.InteropServices.Marshal.PtrToStringUni(parameters[1]);
                    var resultCode = new Int32[] { (Int32)(IntPtr)parameters[2] };
                    self._owner.FireProcessTermination(processId, processName, resultCode);
                    parameters[2] = (IntPtr)resultCode[0];
                    break;
                }
                // Slots 0 to 3 are ids. Slot 4 is the in-out result code.
                case 5: {
                    /*// EvtThreadCreation */
                    var processId = (Int32)(IntPtr)(*parameters);
                    var threadId = (Int32)(IntPtr)(parameters[1]);
                    var creatingProcessId = (Int32)(IntPtr)(parameters[2]);
                    var creatingThreadId = (Int32)(IntPtr)(parameters[3]);
                    var resultCode = new Int32[] { (Int32)(IntPtr)parameters[4] };
                    self._owner.FireThreadCreation(processId, threadId, creatingProcessId, creatingThreadId, resultCode);
                    parameters[4] = (IntPtr)resultCode[0];
                    break;
                }
                // Same layout as the process handle case plus a target thread id in slot 4. That
                // shifts the in-out desiredAccess and resultCode to slots 8 and 9.
                case 6: {
                    /*// EvtThreadHandleOperation */
                    var duplication = *parameters != IntPtr.Zero;
                    var originatorProcessId = (Int32)(IntPtr)(parameters[1]);
                    var originatorThreadId = (Int32)(IntPtr)(parameters[2]);
                    var targetProcessId = (Int32)(IntPtr)(parameters[3]);
                    var targetThreadId = (Int32)(IntPtr)(parameters[4]);
                    var sourceProcessId = (Int32)(IntPtr)(parameters[5]);
                    var targetHandleProcessId = (Int32)(IntPtr)(parameters[6]);
                    var originalDesiredAccess = (Int32)(IntPtr)(parameters[7]);
                    var desiredAccess = new Int32[] { (Int32)(IntPtr)parameters[8] };
                    var resultCode = new Int32[] { (Int32)(IntPtr)parameters[9] };
                    self._owner.FireThreadHandleOperation(duplication, originatorProcessId, originatorThreadId, targetProcessId, targetThreadId, sourceProcessId, targetHandleProcessId, originalDesiredAccess, desiredAccess, resultCode);
                    parameters[8] = (IntPtr)desiredAccess[0];
                    parameters[9] = (IntPtr)resultCode[0];
                    break;
                }
                // Process and thread ids in slots 0 and 1. Slot 2 is the in-out result code.
                case 7: {
                    /*// EvtThreadTermination */
                    var processId = (Int32)(IntPtr)(*parameters);
                    var threadId = (Int32)(IntPtr)(parameters[1]);
                    var resultCode = new Int32[] { (Int32)(IntPtr)parameters[2] };
                    self._owner.FireThreadTermination(processId, threadId, resultCode);
                    parameters[2] = (IntPtr)resultCode[0];
                    break;
                }
                // The single slot is the in-out result code. It is read from slot 0 and written
                // back to slot 0.
                case 8: {
                    /*// EvtWorkerThreadCreation */
                    var resultCode = new Int32[] { (Int32)(IntPtr)(*parameters) };
                    self._owner.FireWorkerThreadCreation(resultCode);
                    *parameters = (IntPtr)resultCode[0];
                    break;
                }
                // No slot is read or written for this event.
                case 9: {
                    /*// EvtWorkerThreadTermination */
                    self._owner.FireWorkerThreadTermination();
                    break;
                }
                // Acknowledged without any action. It returns through the normal path below.
                case 505: {
                    break;
                }
            }
            }
            catch (Exception ex) {
                self.SetEventError((ex as _ci) ?? new _ci(-1, ex.Message));
            }
            finally {
                System.Threading.Thread.EndThreadAffinity();
            }
            // Returns the event error code stored at this point. It is 0 when no handler failed
            // and no earlier error was left set, and nonzero otherwise. This is the only way
            // native code learns that a handler failed.
            return (self.GetEventErrorCode(self._handle));
        }
        /// <summary>
        /// Reads property 2010 as a code page number and returns that encoding's BodyName. A zero
        /// value off Windows is replaced with 28591. Any failure returns null instead of throwing,
        /// including a code page the runtime cannot supply.
        /// </summary>
        internal unsafe String GetCodePageName() {
            if (_handle == IntPtr.Zero) {
                return null;
            }
            try {
                Int32 result = NativeGetInt(_handle, 2010, 0, 0, null);
                if ((result == 0) && (IsNotWindows())) {
                    result = 28591;
                }
                return System.Text.Encoding.GetEncoding(result).BodyName;
            }
            catch {
                return null;
            }
        }
        /// <summary>
        /// String property 2011, read as ANSI. The native read reports failure only through the
        /// last-error code, so that code is checked before the pointer is decoded.
        /// </summary>
        internal unsafe String GetStringProperty() {
            if (_handle == IntPtr.Zero) {
                return (null);
            }
            IntPtr p = NativeGetString(_handle, 2011, 0, 0, null);
            Int32 err = NativeGetLastErrorCode(_handle);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
            return (System.Runtime.InteropServices.Marshal.PtrToStringAnsi(p));
        }
        /// <summary>
        /// Setter for the same property. Here failure comes back as the returned status.
        /// </summary>
        internal void SetStringProperty(String value) {
            if (_handle == IntPtr.Zero) {
                return;
            }
            Int32 err = NativeSetString(_handle, 2011, 0, value, 0);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
        }
        /// <summary>
        /// Boolean property 1. Without a native object it returns false. Otherwise a nonzero
        /// last-error code after the read throws, which separates a real false from a failed read.
        /// </summary>
        internal unsafe Boolean GetFlag1() {
            if (_handle == IntPtr.Zero) {
                return (false);
            }
            Boolean result = NativeGetBool(_handle, 1, 0, 0, null);
            Int32 err = NativeGetLastErrorCode(_handle);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
            return (result);
        }
        /// <summary>
        /// Throws with the last-error text when the returned status is nonzero. Without a native
        /// object it does nothing.
        /// </summary>
        internal void SetFlag1(Boolean value) {
            if (_handle == IntPtr.Zero) {
                return;
            }
            Int32 err = NativeSetBool(_handle, 1, 0, value, 0);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
        }
        /// <summary>
        /// Integer property 2, with the same last-error check after the read. It returns 0 without
        /// a native object.
        /// </summary>
        internal unsafe Int32 GetNumber2() {
            if (_handle == IntPtr.Zero) {
                return (0);
            }
            Int32 result = NativeGetInt(_handle, 2, 0, 0, null);
            Int32 err = NativeGetLastErrorCode(_handle);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
            return (result);
        }
        /// <summary>
        /// Setter for property 2. The status check matches the other setters.
        /// </summary>
        internal void SetNumber2(Int32 value) {
            if (_handle == IntPtr.Zero) {
                return;
            }
            Int32 err = NativeSetInt(_handle, 2, 0, value, 0);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
        }
        /// <summary>
        /// Boolean property 3. It follows the same false-default and last-error pattern as property
        /// 1.
        /// </summary>
        internal unsafe Boolean GetFlag3() {
            if (_handle == IntPtr.Zero) {
                return (false);
            }
            Boolean result = NativeGetBool(_handle, 3, 0, 0, null);
            Int32 err = NativeGetLastErrorCode(_handle);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
            return (result);
        }
        /// <summary>
        /// Setter for property 3.
        /// </summary>
        internal void SetFlag3(Boolean value) {
            if (_handle == IntPtr.Zero) {
                return;
            }
            Int32 err = NativeSetBool(_handle, 3, 0, value, 0);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
        }
        /// <summary>
        /// Boolean property 4, same pattern.
        /// </summary>
        internal unsafe Boolean GetFlag4() {
            if (_handle == IntPtr.Zero) {
                return (false);
            }
            Boolean result = NativeGetBool(_handle, 4, 0, 0, null);
            Int32 err = NativeGetLastErrorCode(_handle);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
            return (result);
        }
        /// <summary>
        /// Setter for property 4.
        /// </summary>
        internal void SetFlag4(Boolean value) {
            if (_handle == IntPtr.Zero) {
                return;
            }
            Int32 err = NativeSetBool(_handle, 4, 0, value, 0);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
        }
        /// <summary>
        /// Property 5 is 64-bit, so the value arrives through the pointer argument and the IntPtr
        /// return value is ignored. A failed read is detected by the last-error code.
        /// </summary>
        internal unsafe Int64 GetValue5() {
            if (_handle == IntPtr.Zero) {
                return (0);
            }
            Int64 value = 0;
            NativeGetLong(_handle, 5, 0, 0, &value);
            Int32 err = NativeGetLastErrorCode(_handle);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
            return (value);
        }
        /// <summary>
        /// Passed by reference so the full 64-bit value reaches native code.
        /// </summary>
        internal void SetValue5(Int64 value) {
            if (_handle == IntPtr.Zero) {
                return;
            }
            Int32 err = NativeSetLong(_handle, 5, 0, ref value, 0);
            if (err != 0) {
                throw new _ci(err, GetLastErrorText(_handle));
            }
        }
        /// <summary>
        /// Method ids depend on the platform. Off Windows the id is used as is, and on Windows it
        /// is offset by 10000, so this call uses 2 or 10002. Two input slots hold the process id
        /// and the flag as 0 or 1. All lengths are zero for these scalar inputs.
        /// </summary>
        public unsafe void AddFilteredProcessById(Int32 processId, Boolean includeChildren) {
            IntPtr* args = stackalloc IntPtr[3];
            Int32* lengths = stackalloc Int32[3];
            Int32 result;
            for (Int32 i = 0; i <= 2; i++)
                lengths[i] = 0;
            args[0] = (IntPtr)processId;
            args[1] = (IntPtr)(includeChildren ? 1 : 0);
            // Without a native object the call is skipped and result stays 0, so the method
            // returns as if it had succeeded.
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 2 : 10002, 2, args, lengths, null) : 0;
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// The name is copied into unmanaged memory, as ANSI off Windows and UTF-16 on Windows. The
        /// "\0" appended to the string puts a second terminator after the one the marshaller
        /// already adds.
        /// </summary>
        public unsafe void AddFilteredProcessByName(String processName, Boolean includeChildren) {
            IntPtr* args = stackalloc IntPtr[3];
            Int32* lengths = stackalloc Int32[3];
            Int32 result;
            for (Int32 i = 0; i <= 2; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(processName + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(processName + "\0"));
            args[1] = (IntPtr)(includeChildren ? 1 : 0);
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 3 : 10003, 2, args, lengths, null) : 0;
            // The copy is freed before the status check, so a failing call does not leave it
            // allocated.
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// Same slot layout as AddFilteredProcessById, using id 4 or 10004.
        /// </summary>
        public unsafe void AddProtectedProcessById(Int32 processId, Boolean includeChildren) {
            IntPtr* args = stackalloc IntPtr[3];
            Int32* lengths = stackalloc Int32[3];
            Int32 result;
            for (Int32 i = 0; i <= 2; i++)
                lengths[i] = 0;
            args[0] = (IntPtr)processId;
            args[1] = (IntPtr)(includeChildren ? 1 : 0);
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 4 : 10004, 2, args, lengths, null) : 0;
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// Same slot layout and freeing as AddFilteredProcessByName, using id 5 or 10005.
        /// </summary>
        public unsafe void AddProtectedProcessByName(String processName, Boolean includeChildren) {
            IntPtr* args = stackalloc IntPtr[3];
            Int32* lengths = stackalloc Int32[3];
            Int32 result;
            for (Int32 i = 0; i <= 2; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(processName + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(processName + "\0"));
            args[1] = (IntPtr)(includeChildren ? 1 : 0);
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 5 : 10005, 2, args, lengths, null) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// Two names are answered from the last-error state without calling NativeDo. For example,
        /// "LastErrorCode" returns the code as decimal text, such as "0". Any other string is sent
        /// as ANSI on every platform, under method id 6 with no Windows offset. The reply is read
        /// from the slot after the single input.
        /// </summary>
        public unsafe String Config(String configurationString) {
            if (configurationString == "LastError") {
                return (GetLastErrorText(_handle));
            }
            if (configurationString == "LastErrorCode") {
                return (GetLastErrorCode(_handle).ToString());
            }
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(configurationString + "\0");
            result = _handle != IntPtr.Zero ? NativeDo(_handle, 6, 1, args, lengths, null) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
            return (System.Runtime.InteropServices.Marshal.PtrToStringAnsi(args[1]));
        }

        /// <summary>
        /// One string input in slot 0, using id 7 or 10007. The status comes back as an integer in
        /// slot 1.
        /// </summary>
        public unsafe Int32 GetDriverStatus(String productGuid) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(productGuid + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(productGuid + "\0"));
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 7 : 10007, 1, args, lengths, null) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
            return (args[1].ToInt32());
        }

        /// <summary>
        /// The version is written as a full Int64 through the result pointer instead of a slot,
        /// using id 8 or 10008.
        /// </summary>
        public unsafe Int64 GetDriverVersion(String productGuid) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(productGuid + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(productGuid + "\0"));
            Int64 value = 0;
            Int32 result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 8 : 10008, 1, args, lengths, &value) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
            return (value);
        }

        /// <summary>
        /// No inputs. The id comes back through the result pointer, using method id 9 or 10009.
        /// </summary>
        public unsafe Int64 GetOriginatorProcessId() {
            IntPtr* args = stackalloc IntPtr[1];
            Int32* lengths = stackalloc Int32[1];
            for (Int32 i = 0; i <= 0; i++)
                lengths[i] = 0;
            Int64 value = 0;
            Int32 result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 9 : 10009, 0, args, lengths, &value) : 0;
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
            return (value);
        }

        /// <summary>
        /// The process id goes in slot 0. Slot 1 receives a pointer to the name, which is decoded
        /// with the same platform split used for inputs.
        /// </summary>
        public unsafe String GetProcessName(Int32 processId) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IntPtr)processId;
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 10 : 10010, 1, args, lengths, null) : 0;
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
            return (IsNotWindows() ? System.Runtime.InteropServices.Marshal.PtrToStringAnsi(args[1]) : System.Runtime.InteropServices.Marshal.PtrToStringUni(args[1]));
        }

        /// <summary>
        /// One string input, using id 11 or 10011. There is no output, and failure throws with the
        /// last-error text.
        /// </summary>
        public unsafe void Initialize(String productGuid) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(productGuid + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(productGuid + "\0"));
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 11 : 10011, 1, args, lengths, null) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// Three strings and the flags fill slots 0 to 3. All three string copies are freed after
        /// the call. Slot 4 carries the Boolean outcome, true when nonzero.
        /// </summary>
        public unsafe Boolean Install(String cabFileName, String productGuid, String pathToInstall, Int32 flags) {
            IntPtr* args = stackalloc IntPtr[5];
            Int32* lengths = stackalloc Int32[5];
            Int32 result;
            for (Int32 i = 0; i <= 4; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(cabFileName + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(cabFileName + "\0"));
            args[1] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(productGuid + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(productGuid + "\0"));
            args[2] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pathToInstall + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(pathToInstall + "\0"));
            args[3] = (IntPtr)flags;
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 12 : 10012, 4, args, lengths, null) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (args[1] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[1]);
            if (args[2] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[2]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
            return ((args[4] != IntPtr.Zero) ? true : false);
        }

        /// <summary>
        /// Counterpart of AddFilteredProcessById with only the id in slot 0, using id 13 or 10013.
        /// </summary>
        public unsafe void RemoveFilteredProcessById(Int32 processId) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IntPtr)processId;
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 13 : 10013, 1, args, lengths, null) : 0;
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// Counterpart of AddFilteredProcessByName with only the name, using id 14 or 10014. The
        /// copy is freed before the status check.
        /// </summary>
        public unsafe void RemoveFilteredProcessByName(String processName) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(processName + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(processName + "\0"));
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 14 : 10014, 1, args, lengths, null) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// Counterpart of AddProtectedProcessById with only the id, using id 15 or 10015.
        /// </summary>
        public unsafe void RemoveProtectedProcessById(Int32 processId) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IntPtr)processId;
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 15 : 10015, 1, args, lengths, null) : 0;
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// Counterpart of AddProtectedProcessByName with only the name, using id 16 or 10016.
        /// </summary>
        public unsafe void RemoveProtectedProcessByName(String processName) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(processName + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(processName + "\0"));
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 16 : 10016, 1, args, lengths, null) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// The timeout goes in slot 0, using id 17 or 10017. Slot 1 returns the Boolean answer,
        /// true when nonzero.
        /// </summary>
        public unsafe Boolean ResetTimeout(Int32 timeout) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IntPtr)timeout;
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 17 : 10017, 1, args, lengths, null) : 0;
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
            return ((args[1] != IntPtr.Zero) ? true : false);
        }

        /// <summary>
        /// The prompt string, the timeout and the two flags as 0 or 1 fill slots 0 to 3, using id
        /// 18 or 10018. Slot 4 is the Boolean outcome.
        /// </summary>
        public unsafe Boolean ShutdownSystem(String shutdownPrompt, Int32 timeout, Boolean forceCloseApps, Boolean reboot) {
            IntPtr* args = stackalloc IntPtr[5];
            Int32* lengths = stackalloc Int32[5];
            Int32 result;
            for (Int32 i = 0; i <= 4; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(shutdownPrompt + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(shutdownPrompt + "\0"));
            args[1] = (IntPtr)timeout;
            args[2] = (IntPtr)(forceCloseApps ? 1 : 0);
            args[3] = (IntPtr)(reboot ? 1 : 0);
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 18 : 10018, 4, args, lengths, null) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
            return ((args[4] != IntPtr.Zero) ? true : false);
        }

        /// <summary>
        /// The timeout goes in slot 0, using id 19 or 10019. A nonzero status throws with the
        /// last-error text.
        /// </summary>
        public unsafe void StartFilter(Int32 timeout) {
            IntPtr* args = stackalloc IntPtr[2];
            Int32* lengths = stackalloc Int32[2];
            Int32 result;
            for (Int32 i = 0; i <= 1; i++)
                lengths[i] = 0;
            args[0] = (IntPtr)timeout;
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 19 : 10019, 1, args, lengths, null) : 0;
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// No inputs, using id 20 or 10020.
        /// </summary>
        public unsafe void StopFilter() {
            IntPtr* args = stackalloc IntPtr[1];
            Int32* lengths = stackalloc Int32[1];
            Int32 result;
            for (Int32 i = 0; i <= 0; i++)
                lengths[i] = 0;
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 20 : 10020, 0, args, lengths, null) : 0;
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
        }

        /// <summary>
        /// Same slot layout and freeing as Install, using id 21 or 10021. Slot 4 is the Boolean
        /// outcome.
        /// </summary>
        public unsafe Boolean Uninstall(String cabFileName, String productGuid, String installedPath, Int32 flags) {
            IntPtr* args = stackalloc IntPtr[5];
            Int32* lengths = stackalloc Int32[5];
            Int32 result;
            for (Int32 i = 0; i <= 4; i++)
                lengths[i] = 0;
            args[0] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(cabFileName + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(cabFileName + "\0"));
            args[1] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(productGuid + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(productGuid + "\0"));
            args[2] = (IsNotWindows() ? System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(installedPath + "\0") : System.Runtime.InteropServices.Marshal.StringToHGlobalUni(installedPath + "\0"));
            args[3] = (IntPtr)flags;
            result = _handle != IntPtr.Zero ? NativeDo(_handle, IsNotWindows() ? 21 : 10021, 4, args, lengths, null) : 0;
            if (args[0] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[0]);
            if (args[1] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[1]);
            if (args[2] != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(args[2]);
            if (result != 0) {
                throw new _ci(result, GetLastErrorText(_handle));
            }
            return ((args[4] != IntPtr.Zero) ? true : false);
        }

        /// <summary>
        /// Only stores the flag. IsEnabled is the only other member that reads it.
        /// </summary>
        public void SetEnabled(Boolean value) {
            _enabled = value;
        }

        public Boolean IsEnabled() {
            return (_enabled);
        }
    }
}
