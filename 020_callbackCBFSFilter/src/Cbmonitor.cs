/*
 * Exposes a filesystem monitoring filter as a .NET Component. Settings, rules and commands are
 * forwarded to the object held in obj, and any _ci thrown there is rethrown as
 * CBFSFilterCbmonitorException. Notifications travel the other way through the public Fire
 * methods. Each one copies its arguments into a fresh event-args object, raises the matching
 * event, and copies the result code back through a single-element array; the before-attach event
 * also returns a skip flag this way. A handler that throws is wrapped in a _ci with code -1,
 * reported to OnError through ReportEventError and then passed to obj._TA. Every member
 * dereferences obj, so a constructor must have completed first, and Dispose releases obj before
 * the base Component.
 */
using System;
using System.ComponentModel;
using cbf200__P;

namespace callback.CBFSFilter
{
	/// <summary>
	/// Keeps no filter settings in fields of its own: each property reads and writes through obj on
	/// every access, so the values a caller sees are whatever obj reports at that moment.
	/// </summary>
	public class Cbmonitor : Component, _jg
	{
		/// <summary>
		/// Assigned once in the string constructor and never replaced. Every property, method and
		/// Fire method goes through it, and MyDispose releases it.
		/// </summary>
		private _xJ obj;
		/// <summary>
		/// A new lock object per instance, created only to be handed to obj's constructor. Nothing
		/// in this class locks on it.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Set only by the constructor that takes an object. It stays null when either of the other
		/// constructors is used.
		/// </summary>
		private object uiContext;

		/// <summary>
		/// Same as passing an empty runtime licence string to the string constructor.
		/// </summary>
		public Cbmonitor()
			: this("")
		{
		}

		/// <summary>
		/// Chains to the string constructor with an empty key, so obj and its defaults already
		/// exist before the context is stored. A null argument simply leaves the field null.
		/// </summary>
		public Cbmonitor(object context)
			: this("")
		{
			this.uiContext = context;
		}

		private string asyncMethodName = "";

		/// <summary>
		/// Builds obj and then applies the starting settings. Each value matches the DefaultValue
		/// attribute of the property whose setter makes the same call: FireVolumeEvents 0,
		/// ProcessCachedIORequests false, ProcessFailedRequests false, SerializeEvents false, Tag
		/// 0.
		/// </summary>
		public Cbmonitor(string rtk)
		{
			try {
				// Must exist before obj is built, because obj's constructor takes it.
				this.syncObj = new object();
				this.obj = new _xJ(this, this.syncObj, rtk);
				// Same call the FireVolumeEvents setter makes. The four lines after it match the
				// setters of ProcessCachedIORequests, ProcessFailedRequests, SerializeEvents and
				// Tag, in that order.
				this.obj._KM(0);
				this.obj._eH(false);
				this.obj._4f(false);
				this.obj._DB(false);
				this.obj._Kn(0L);
			}
			catch (_ci ex) {
				// Only _ci is translated. Any other exception type thrown during construction or
				// while applying defaults escapes unchanged.
				throw new CBFSFilterCbmonitorException(ex);
			}
		}

		/// <summary>
		/// Releases obj and nothing else. The uiContext and syncObj references are left as they
		/// are.
		/// </summary>
		private void MyDispose()
		{
			this.obj.Dispose();
		}

		/// <summary>
		/// Releases obj whether disposing is true or false. The finally block runs the base
		/// Component cleanup even when obj.Dispose throws, and the exception then still propagates.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try {
				this.MyDispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}

		[DefaultValue("")]
		[Category("CBMonitor")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense
		{
			// A null from _2c reads as an empty string, so the getter never returns null. The
			// setter hands value on as given, null included.
			get { return this.obj._2c() ?? ""; }
			set { this.obj._xg(value); }
		}

		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("CBFS Filter 2020 - www.vendor.example")]
		public string About
		{
			// Fixed text. The setter below discards whatever is assigned, so reading the property
			// always returns this string.
			get { return "CBFS Filter 2020 [Build 8351]"; }
			set { }
		}

		[Description("Fires after the filter attaches to a newly-mounted filesystem volume.")]
		public event OnAfterFilterAttachToVolumeHandler OnAfterFilterAttachToVolume;

		/// <summary>
		/// Raises OnAfterFilterAttachToVolume. resultCode is an in/out slot: element 0 is loaded
		/// into e before handlers run and overwritten from e afterwards. Example: the caller passes
		/// {0}, a handler sets the result code to 5, and the caller then reads 5 from
		/// resultCode[0]. With no subscribers nothing happens and the slot keeps its incoming
		/// value.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireAfterFilterAttachToVolume(string volumeName, int[] resultCode)
		{
			// The null check comes before any array access. An empty or null resultCode therefore
			// only throws when there is at least one subscriber.
			if (this.OnAfterFilterAttachToVolume != null) {
				CbmonitorAfterFilterAttachToVolumeEventArgs e = new CbmonitorAfterFilterAttachToVolumeEventArgs();
				// Charset is read from obj on every call, so handlers see the value current when
				// the event fires rather than one cached at subscription.
				e.Charset = this.obj._2d();
				e._VolumeName = volumeName;
				e._ResultCode = resultCode[0];
				// All handlers attached to the event run in turn on the same e, so a later handler
				// sees result codes set by an earlier one. If one throws, the remaining handlers
				// do not run.
				try {
					this.OnAfterFilterAttachToVolume(this, e);
				}
				catch (Exception inner) {
					// The handler's exception becomes the inner exception of a _ci with code -1
					// and a message that names this event and repeats the original message.
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the AfterFilterAttachToVolume event handler: " + inner.Message);
					// OnError subscribers are told first, then obj._TA receives the same _ci
					// object. The exception is not rethrown here, so the caller continues to the
					// write-back below.
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				// Sits after the try/catch, so it also runs after a handler exception. Whatever
				// result code e held when the handler stopped is returned.
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires after the filter detaches from a filesystem volume.")]
		public event OnAfterFilterDetachFromVolumeHandler OnAfterFilterDetachFromVolume;

		/// <summary>
		/// Same flow as the attach case: resultCode[0] goes into e and comes back after the
		/// handlers, even when a handler failed. volumeName is input only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireAfterFilterDetachFromVolume(string volumeName, int[] resultCode)
		{
			if (this.OnAfterFilterDetachFromVolume != null) {
				CbmonitorAfterFilterDetachFromVolumeEventArgs e = new CbmonitorAfterFilterDetachFromVolumeEventArgs();
				e.Charset = this.obj._2d();
				e._VolumeName = volumeName;
				e._ResultCode = resultCode[0];
				try {
					this.OnAfterFilterDetachFromVolume(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the AfterFilterDetachFromVolume event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires before the filter attaches to a newly-mounted filesystem volume.")]
		public event OnBeforeFilterAttachToVolumeHandler OnBeforeFilterAttachToVolume;

		/// <summary>
		/// Has two in/out slots, skipVolume[0] and resultCode[0], both loaded into e and both
		/// written back. Example: the caller passes skipVolume {false}, a handler sets the skip
		/// flag to true, and skipVolume[0] reads true after the call.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireBeforeFilterAttachToVolume(string volumeName, bool[] skipVolume, int[] resultCode)
		{
			if (this.OnBeforeFilterAttachToVolume != null) {
				CbmonitorBeforeFilterAttachToVolumeEventArgs e = new CbmonitorBeforeFilterAttachToVolumeEventArgs();
				e.Charset = this.obj._2d();
				e._VolumeName = volumeName;
				e._SkipVolume = skipVolume[0];
				e._ResultCode = resultCode[0];
				try {
					this.OnBeforeFilterAttachToVolume(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the BeforeFilterAttachToVolume event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				// Both write-backs follow the catch block, so each slot reflects e even when a
				// handler threw partway through.
				skipVolume[0] = e._SkipVolume;
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires if an unhandled error occurs during an event.")]
		public event OnErrorHandler OnError;

		/// <summary>
		/// Raises OnError for errors reported from outside this class. There is no result slot, so
		/// nothing flows back to the caller.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
			if (this.OnError != null) {
				CbmonitorErrorEventArgs e = new CbmonitorErrorEventArgs();
				e.Charset = this.obj._2d();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					this.OnError(this, e);
				}
				catch (Exception inner) {
					// There is no ReportEventError call here, because the failing handler is the
					// OnError handler itself. The wrapped exception goes only to obj._TA instead
					// of re-entering OnError.
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the Error event handler: " + inner.Message);
					this.obj._TA(ce);
				}
			}
		}

		[Description("Fires once the filter has attached and filtering has started.")]
		public event OnFilterStartHandler OnFilterStart;

		/// <summary>
		/// Carries only the in/out result code. It follows the same no-subscriber and write-back
		/// rules as the other Fire methods.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFilterStart(int[] resultCode)
		{
			if (this.OnFilterStart != null) {
				CbmonitorFilterStartEventArgs e = new CbmonitorFilterStartEventArgs();
				e.Charset = this.obj._2d();
				e._ResultCode = resultCode[0];
				try {
					this.OnFilterStart(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the FilterStart event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires once filtering has stopped and the filter has detached.")]
		public event OnFilterStopHandler OnFilterStop;

		/// <summary>
		/// Mirrors FireFilterStart with its own event. Only resultCode[0] is read and returned.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFilterStop(int[] resultCode)
		{
			if (this.OnFilterStop != null) {
				CbmonitorFilterStopEventArgs e = new CbmonitorFilterStopEventArgs();
				e.Charset = this.obj._2d();
				e._ResultCode = resultCode[0];
				try {
					this.OnFilterStop(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the FilterStop event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when the OS marks a file or directory for deletion or removes such a mark.")]
		public event OnNotifyCanFileBeDeletedHandler OnNotifyCanFileBeDeleted;

		/// <summary>
		/// canDelete and status are copied into e but never read back. Handlers can affect only the
		/// result code returned through resultCode[0].
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyCanFileBeDeleted(string fileName, bool canDelete, int status, int[] resultCode)
		{
			if (this.OnNotifyCanFileBeDeleted != null) {
				CbmonitorNotifyCanFileBeDeletedEventArgs e = new CbmonitorNotifyCanFileBeDeletedEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._CanDelete = canDelete;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyCanFileBeDeleted(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyCanFileBeDeleted event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file or directory handle has been closed.")]
		public event OnNotifyCleanupFileHandler OnNotifyCleanupFile;

		/// <summary>
		/// Only fileName and the result slot. The same exception reporting and write-back order
		/// applies.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyCleanupFile(string fileName, int[] resultCode)
		{
			if (this.OnNotifyCleanupFile != null) {
				CbmonitorNotifyCleanupFileEventArgs e = new CbmonitorNotifyCleanupFileEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyCleanupFile(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyCleanupFile event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file or directory has been closed.")]
		public event OnNotifyCloseFileHandler OnNotifyCloseFile;

		/// <summary>
		/// Same shape as FireNotifyCleanupFile, raising the close event instead.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyCloseFile(string fileName, int[] resultCode)
		{
			if (this.OnNotifyCloseFile != null) {
				CbmonitorNotifyCloseFileEventArgs e = new CbmonitorNotifyCloseFileEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyCloseFile(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyCloseFile event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file or directory has been created.")]
		public event OnNotifyCreateFileHandler OnNotifyCreateFile;

		/// <summary>
		/// The six integers after fileName are copied into e exactly as received. No bits are
		/// decoded here, and none of them is written back.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyCreateFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int status, int[] resultCode)
		{
			if (this.OnNotifyCreateFile != null) {
				CbmonitorNotifyCreateFileEventArgs e = new CbmonitorNotifyCreateFileEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._DesiredAccess = desiredAccess;
				e._Attributes = attributes;
				e._ShareMode = shareMode;
				e._Options = options;
				e._CreateDisposition = createDisposition;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyCreateFile(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyCreateFile event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a hard link has been created.")]
		public event OnNotifyCreateHardLinkHandler OnNotifyCreateHardLink;

		/// <summary>
		/// fileName and linkName are copied as given, with no check that either is non-null or
		/// non-empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyCreateHardLink(string fileName, string linkName, int status, int[] resultCode)
		{
			if (this.OnNotifyCreateHardLink != null) {
				CbmonitorNotifyCreateHardLinkEventArgs e = new CbmonitorNotifyCreateHardLinkEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._LinkName = linkName;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyCreateHardLink(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyCreateHardLink event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file or directory has been deleted.")]
		public event OnNotifyDeleteFileHandler OnNotifyDeleteFile;

		/// <summary>
		/// Only the file name and the result slot. An exception from a handler is reported and
		/// absorbed, as in the other Fire methods.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyDeleteFile(string fileName, int[] resultCode)
		{
			if (this.OnNotifyDeleteFile != null) {
				CbmonitorNotifyDeleteFileEventArgs e = new CbmonitorNotifyDeleteFileEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyDeleteFile(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyDeleteFile event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a directory entry has been returned during directory enumeration.")]
		public event OnNotifyEnumerateDirectoryHandler OnNotifyEnumerateDirectory;

		/// <summary>
		/// The four DateTime values and the three long values are copied into e unchanged. This
		/// method applies no time zone conversion and no range check, and only resultCode returns
		/// to the caller.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyEnumerateDirectory(string directoryName, string fileName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size, long allocationSize, long fileId, int attributes, int status, int[] resultCode)
		{
			if (this.OnNotifyEnumerateDirectory != null) {
				CbmonitorNotifyEnumerateDirectoryEventArgs e = new CbmonitorNotifyEnumerateDirectoryEventArgs();
				e.Charset = this.obj._2d();
				e._DirectoryName = directoryName;
				e._FileName = fileName;
				e._CreationTime = creationTime;
				e._LastAccessTime = lastAccessTime;
				e._LastWriteTime = lastWriteTime;
				e._ChangeTime = changeTime;
				e._Size = size;
				e._AllocationSize = allocationSize;
				e._FileId = fileId;
				e._Attributes = attributes;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyEnumerateDirectory(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyEnumerateDirectory event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when the filter has been attached to a newly-mounted filesystem volume.")]
		public event OnNotifyFilterAttachToVolumeHandler OnNotifyFilterAttachToVolume;

		/// <summary>
		/// Same in/out result handling as the attach events above, for the notification variant.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyFilterAttachToVolume(string volumeName, int[] resultCode)
		{
			if (this.OnNotifyFilterAttachToVolume != null) {
				CbmonitorNotifyFilterAttachToVolumeEventArgs e = new CbmonitorNotifyFilterAttachToVolumeEventArgs();
				e.Charset = this.obj._2d();
				e._VolumeName = volumeName;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyFilterAttachToVolume(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyFilterAttachToVolume event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when the filter has been detached from a filesystem volume.")]
		public event OnNotifyFilterDetachFromVolumeHandler OnNotifyFilterDetachFromVolume;

		/// <summary>
		/// Counterpart of FireNotifyFilterAttachToVolume for detach, with identical argument flow.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyFilterDetachFromVolume(string volumeName, int[] resultCode)
		{
			if (this.OnNotifyFilterDetachFromVolume != null) {
				CbmonitorNotifyFilterDetachFromVolumeEventArgs e = new CbmonitorNotifyFilterDetachFromVolumeEventArgs();
				e.Charset = this.obj._2d();
				e._VolumeName = volumeName;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyFilterDetachFromVolume(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyFilterDetachFromVolume event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when an IRP_MJ_FILE_SYSTEM_CONTROL operation has occurred.")]
		public event OnNotifyFsctlHandler OnNotifyFsctl;

		/// <summary>
		/// The buffers arrive as IntPtr, so e receives the addresses and not copies of the bytes; a
		/// handler reading them touches the caller's memory directly. The lengths and valid-byte
		/// counts are separate integers, and nothing here checks them against each other.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyFsctl(string fileName, int fsControlCode, IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int outBufferValidBytes, int status, int[] resultCode)
		{
			if (this.OnNotifyFsctl != null) {
				CbmonitorNotifyFsctlEventArgs e = new CbmonitorNotifyFsctlEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._FsControlCode = fsControlCode;
				e._InBuffer = inBuffer;
				e._InBufferLength = inBufferLength;
				e._InBufferValidBytes = inBufferValidBytes;
				e._OutBuffer = outBuffer;
				e._OutBufferLength = outBufferLength;
				e._OutBufferValidBytes = outBufferValidBytes;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyFsctl(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyFsctl event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file or directory's security attributes have been retrieved.")]
		public event OnNotifyGetFileSecurityHandler OnNotifyGetFileSecurity;

		/// <summary>
		/// securityDescriptor is passed through as a raw address with its length alongside. Neither
		/// is validated or copied, and only the result code comes back.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyGetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int status, int[] resultCode)
		{
			if (this.OnNotifyGetFileSecurity != null) {
				CbmonitorNotifyGetFileSecurityEventArgs e = new CbmonitorNotifyGetFileSecurityEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._SecurityInformation = securityInformation;
				e._SecurityDescriptor = securityDescriptor;
				e._Length = length;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyGetFileSecurity(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyGetFileSecurity event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file's size information has been retrieved.")]
		public event OnNotifyGetFileSizesHandler OnNotifyGetFileSizes;

		/// <summary>
		/// size and allocationSize are 64-bit values copied straight into e. Neither is written
		/// back.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyGetFileSizes(string fileName, long size, long allocationSize, int status, int[] resultCode)
		{
			if (this.OnNotifyGetFileSizes != null) {
				CbmonitorNotifyGetFileSizesEventArgs e = new CbmonitorNotifyGetFileSizesEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._Size = size;
				e._AllocationSize = allocationSize;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyGetFileSizes(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyGetFileSizes event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when an IRP_MJ_DEVICE_CONTROL operation has occurred.")]
		public event OnNotifyIoctlHandler OnNotifyIoctl;

		/// <summary>
		/// Same pointer and length pass-through as FireNotifyFsctl, with ioControlCode in place of
		/// the filesystem control code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyIoctl(string fileName, int ioControlCode, IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int outBufferValidBytes, int status, int[] resultCode)
		{
			if (this.OnNotifyIoctl != null) {
				CbmonitorNotifyIoctlEventArgs e = new CbmonitorNotifyIoctlEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._IoControlCode = ioControlCode;
				e._InBuffer = inBuffer;
				e._InBufferLength = inBufferLength;
				e._InBufferValidBytes = inBufferValidBytes;
				e._OutBuffer = outBuffer;
				e._OutBufferLength = outBufferLength;
				e._OutBufferValidBytes = outBufferValidBytes;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyIoctl(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyIoctl event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a range of bytes in a file has been locked.")]
		public event OnNotifyLockHandler OnNotifyLock;

		/// <summary>
		/// offset, length and key are 64-bit. The two flags are copied as booleans, and none of
		/// these values is returned to the caller.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyLock(string fileName, long offset, long length, long key, bool failImmediately, bool exclusiveLock, int status, int[] resultCode)
		{
			if (this.OnNotifyLock != null) {
				CbmonitorNotifyLockEventArgs e = new CbmonitorNotifyLockEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._Offset = offset;
				e._Length = length;
				e._Key = key;
				e._FailImmediately = failImmediately;
				e._ExclusiveLock = exclusiveLock;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyLock(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyLock event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file or directory has been opened.")]
		public event OnNotifyOpenFileHandler OnNotifyOpenFile;

		/// <summary>
		/// Argument flow is identical to FireNotifyCreateFile, so a change to one parameter list
		/// usually needs the same change in the other.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyOpenFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int status, int[] resultCode)
		{
			if (this.OnNotifyOpenFile != null) {
				CbmonitorNotifyOpenFileEventArgs e = new CbmonitorNotifyOpenFileEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._DesiredAccess = desiredAccess;
				e._Attributes = attributes;
				e._ShareMode = shareMode;
				e._Options = options;
				e._CreateDisposition = createDisposition;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyOpenFile(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyOpenFile event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when information about a file or directory has been retrieved.")]
		public event OnNotifyQueryFileInfoHandler OnNotifyQueryFileInfo;

		/// <summary>
		/// buffer, bufferLength and validBytes are passed through untouched. fileInformationClass
		/// is not interpreted here.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyQueryFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int validBytes, int status, int[] resultCode)
		{
			if (this.OnNotifyQueryFileInfo != null) {
				CbmonitorNotifyQueryFileInfoEventArgs e = new CbmonitorNotifyQueryFileInfoEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._FileInformationClass = fileInformationClass;
				e._Buffer = buffer;
				e._BufferLength = bufferLength;
				e._ValidBytes = validBytes;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyQueryFileInfo(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyQueryFileInfo event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when data has been read from a file.")]
		public event OnNotifyReadFileHandler OnNotifyReadFile;

		/// <summary>
		/// position is a 64-bit value, while the byte counts are 32-bit ints. direction is copied
		/// through without interpretation.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyReadFile(string fileName, long position, int bytesToRead, int direction, int bytesRead, int status, int[] resultCode)
		{
			if (this.OnNotifyReadFile != null) {
				CbmonitorNotifyReadFileEventArgs e = new CbmonitorNotifyReadFileEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._Position = position;
				e._BytesToRead = bytesToRead;
				e._Direction = direction;
				e._BytesRead = bytesRead;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyReadFile(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyReadFile event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file or directory has been renamed or moved.")]
		public event OnNotifyRenameOrMoveFileHandler OnNotifyRenameOrMoveFile;

		/// <summary>
		/// Both names are copied as given. Only resultCode[0] is written back after the handlers.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyRenameOrMoveFile(string fileName, string newFileName, int status, int[] resultCode)
		{
			if (this.OnNotifyRenameOrMoveFile != null) {
				CbmonitorNotifyRenameOrMoveFileEventArgs e = new CbmonitorNotifyRenameOrMoveFileEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._NewFileName = newFileName;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyRenameOrMoveFile(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyRenameOrMoveFile event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file's allocation size has been changed.")]
		public event OnNotifySetAllocationSizeHandler OnNotifySetAllocationSize;

		/// <summary>
		/// Only allocationSize and status accompany the file name. Neither is returned.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifySetAllocationSize(string fileName, long allocationSize, int status, int[] resultCode)
		{
			if (this.OnNotifySetAllocationSize != null) {
				CbmonitorNotifySetAllocationSizeEventArgs e = new CbmonitorNotifySetAllocationSizeEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._AllocationSize = allocationSize;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifySetAllocationSize(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifySetAllocationSize event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file or directory's attributes and/or times have been changed.")]
		public event OnNotifySetFileAttributesHandler OnNotifySetFileAttributes;

		/// <summary>
		/// Same timestamp pass-through as the directory enumeration event, plus attributes and
		/// status.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifySetFileAttributes(string fileName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, int attributes, int status, int[] resultCode)
		{
			if (this.OnNotifySetFileAttributes != null) {
				CbmonitorNotifySetFileAttributesEventArgs e = new CbmonitorNotifySetFileAttributesEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._CreationTime = creationTime;
				e._LastAccessTime = lastAccessTime;
				e._LastWriteTime = lastWriteTime;
				e._ChangeTime = changeTime;
				e._Attributes = attributes;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifySetFileAttributes(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifySetFileAttributes event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when information about a file or directory has been changed.")]
		public event OnNotifySetFileInfoHandler OnNotifySetFileInfo;

		/// <summary>
		/// Mirrors FireNotifyQueryFileInfo: the buffer address and its lengths go into e as given.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifySetFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int validBytes, int status, int[] resultCode)
		{
			if (this.OnNotifySetFileInfo != null) {
				CbmonitorNotifySetFileInfoEventArgs e = new CbmonitorNotifySetFileInfoEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._FileInformationClass = fileInformationClass;
				e._Buffer = buffer;
				e._BufferLength = bufferLength;
				e._ValidBytes = validBytes;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifySetFileInfo(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifySetFileInfo event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file or directory's security attributes have been changed.")]
		public event OnNotifySetFileSecurityHandler OnNotifySetFileSecurity;

		/// <summary>
		/// Mirrors FireNotifyGetFileSecurity for the set operation, with the descriptor passed by
		/// address.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifySetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int status, int[] resultCode)
		{
			if (this.OnNotifySetFileSecurity != null) {
				CbmonitorNotifySetFileSecurityEventArgs e = new CbmonitorNotifySetFileSecurityEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._SecurityInformation = securityInformation;
				e._SecurityDescriptor = securityDescriptor;
				e._Length = length;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifySetFileSecurity(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifySetFileSecurity event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a file has been resized.")]
		public event OnNotifySetFileSizeHandler OnNotifySetFileSize;

		/// <summary>
		/// A single 64-bit size with status. Only the result code comes back.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifySetFileSize(string fileName, long size, int status, int[] resultCode)
		{
			if (this.OnNotifySetFileSize != null) {
				CbmonitorNotifySetFileSizeEventArgs e = new CbmonitorNotifySetFileSizeEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._Size = size;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifySetFileSize(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifySetFileSize event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when all locked byte ranges in a file have been unlocked.")]
		public event OnNotifyUnlockAllHandler OnNotifyUnlockAll;

		/// <summary>
		/// Only the file name and status are supplied. The result slot behaves as in every other
		/// Fire method.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyUnlockAll(string fileName, int status, int[] resultCode)
		{
			if (this.OnNotifyUnlockAll != null) {
				CbmonitorNotifyUnlockAllEventArgs e = new CbmonitorNotifyUnlockAllEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyUnlockAll(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyUnlockAll event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when all locked byte ranges in a file, associated with a particular key, have been unlocked.")]
		public event OnNotifyUnlockAllByKeyHandler OnNotifyUnlockAllByKey;

		/// <summary>
		/// Adds the 64-bit key to the unlock-all shape. The key is not written back.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyUnlockAllByKey(string fileName, long key, int status, int[] resultCode)
		{
			if (this.OnNotifyUnlockAllByKey != null) {
				CbmonitorNotifyUnlockAllByKeyEventArgs e = new CbmonitorNotifyUnlockAllByKeyEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._Key = key;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyUnlockAllByKey(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyUnlockAllByKey event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a particular locked byte range in a file has been unlocked.")]
		public event OnNotifyUnlockSingleHandler OnNotifyUnlockSingle;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyUnlockSingle(string fileName, long offset, long length, long key, int status, int[] resultCode)
		{
			if (this.OnNotifyUnlockSingle != null) {
				CbmonitorNotifyUnlockSingleEventArgs e = new CbmonitorNotifyUnlockSingleEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._Offset = offset;
				e._Length = length;
				e._Key = key;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyUnlockSingle(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyUnlockSingle event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when data has been written to a file.")]
		public event OnNotifyWriteFileHandler OnNotifyWriteFile;

		/// <summary>
		/// Mirror of FireNotifyReadFile for writes: the byte counts are int, the position is long,
		/// and direction passes through uninterpreted.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotifyWriteFile(string fileName, long position, int bytesToWrite, int direction, int bytesWritten, int status, int[] resultCode)
		{
			if (this.OnNotifyWriteFile != null) {
				CbmonitorNotifyWriteFileEventArgs e = new CbmonitorNotifyWriteFileEventArgs();
				e.Charset = this.obj._2d();
				e._FileName = fileName;
				e._Position = position;
				e._BytesToWrite = bytesToWrite;
				e._Direction = direction;
				e._BytesWritten = bytesWritten;
				e._Status = status;
				e._ResultCode = resultCode[0];
				try {
					this.OnNotifyWriteFile(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the NotifyWriteFile event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires just after a new worker thread is created.")]
		public event OnWorkerThreadCreationHandler OnWorkerThreadCreation;

		/// <summary>
		/// No event data besides Charset and the in/out result slot.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireWorkerThreadCreation(int[] resultCode)
		{
			if (this.OnWorkerThreadCreation != null) {
				CbmonitorWorkerThreadCreationEventArgs e = new CbmonitorWorkerThreadCreationEventArgs();
				e.Charset = this.obj._2d();
				e._ResultCode = resultCode[0];
				try {
					this.OnWorkerThreadCreation(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the WorkerThreadCreation event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires just before a worker thread is terminated.")]
		public event OnWorkerThreadTerminationHandler OnWorkerThreadTermination;

		/// <summary>
		/// The only Fire method without an in/out slot. A handler failure is still reported to
		/// OnError and passed to obj._TA.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireWorkerThreadTermination()
		{
			if (this.OnWorkerThreadTermination != null) {
				CbmonitorWorkerThreadTerminationEventArgs e = new CbmonitorWorkerThreadTerminationEventArgs();
				e.Charset = this.obj._2d();
				try {
					this.OnWorkerThreadTermination(this, e);
				}
				catch (Exception inner) {
					_ci ce = new _ci(inner, -1, "An unhandled error occurred in the WorkerThreadTermination event handler: " + inner.Message);
					this.ReportEventError(ce);
					this.obj._TA(ce);
				}
			}
		}

		/// <summary>
		/// Turns a _ci into OnError args using the values from _cg and _YB, and does nothing when
		/// OnError has no subscribers. An exception from an OnError handler here is not caught, so
		/// it leaves the calling Fire method before obj._TA and the write-back run.
		/// </summary>
		private void ReportEventError(_ci ce)
		{
			if (this.OnError != null) {
				CbmonitorErrorEventArgs e = new CbmonitorErrorEventArgs();
				e._ErrorCode = ce._cg();
				e._Description = ce._YB();
				this.OnError(this, e);
			}
		}

		[Category("CBMonitor")]
		[Description("Whether the component is active and processing requests.")]
		[DefaultValue(false)]
		public bool Active
		{
			// Read-only. Each read asks obj, so the value can differ between two reads with no
			// call on this instance in between.
			get {
				try {
					return this.obj._Rk();
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
		}

		[Category("CBMonitor")]
		[Description("The altitude the component's system driver should use when operating in minifilter mode.")]
		[DefaultValue(-1)]
		public int Altitude
		{
			// No range check in this class. The value goes straight to obj, and a _ci raised there
			// surfaces as CBFSFilterCbmonitorException.
			get {
				try {
					return this.obj._sK();
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
			set {
				try {
					this.obj._Zb(value);
				}
				catch (_ci e2) {
					throw new CBFSFilterCbmonitorException(e2);
				}
			}
		}

		[Category("CBMonitor")]
		[Description("The filter mode the component's system driver should use.")]
		[DefaultValue(1)]
		public int FilterMode
		{
			// Reads and writes obj directly. The DefaultValue of 1 is only a designer hint, since
			// the constructor does not set this property.
			get {
				try {
					return this.obj._HF();
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
			set {
				try {
					this.obj._sC(value);
				}
				catch (_ci e2) {
					throw new CBFSFilterCbmonitorException(e2);
				}
			}
		}

		[Category("CBMonitor")]
		[Description("Collection of filter rules.")]
		public FileFilterRuleList FilterRules
		{
			get {
				try {
					// Each read wraps the value from _6e in a new FileFilterRuleList, so two reads
					// give two distinct list objects. Take one reference when iterating
					// repeatedly.
					return new FileFilterRuleList(this.obj._6e(), true);
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
		}

		[Category("CBMonitor")]
		[Description("The events that should be fired when a filesystem volume is mounted to or unmounted from the system.")]
		[DefaultValue(0)]
		public int FireVolumeEvents
		{
			// The setter makes the same _KM call the constructor uses to start this at 0.
			get {
				try {
					return this.obj._LD();
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
			set {
				try {
					this.obj._KM(value);
				}
				catch (_ci e2) {
					throw new CBFSFilterCbmonitorException(e2);
				}
			}
		}

		[Category("CBMonitor")]
		[Description("Collection of passthrough rules.")]
		public FilePassthroughRuleList PassthroughRules
		{
			get {
				try {
					// Like FilterRules, every read builds a new FilePassthroughRuleList around the
					// value from _Qn.
					return new FilePassthroughRuleList(this.obj._Qn(), true);
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
		}

		[Category("CBMonitor")]
		[Description("Whether cached file read/write requests should be processed.")]
		[DefaultValue(false)]
		public bool ProcessCachedIORequests
		{
			// Starts false because the constructor calls the same setter with false.
			get {
				try {
					return this.obj._Gf();
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
			set {
				try {
					this.obj._eH(value);
				}
				catch (_ci e2) {
					throw new CBFSFilterCbmonitorException(e2);
				}
			}
		}

		[Category("CBMonitor")]
		[Description("Whether failed requests should be processed.")]
		[DefaultValue(false)]
		public bool ProcessFailedRequests
		{
			// Initialised to false by the constructor's _4f(false) call. The getter reports obj's
			// current value.
			get {
				try {
					return this.obj._Wf();
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
			set {
				try {
					this.obj._4f(value);
				}
				catch (_ci e2) {
					throw new CBFSFilterCbmonitorException(e2);
				}
			}
		}

		[Category("CBMonitor")]
		[Description("Whether events should be fired on a single worker thread, or many.")]
		[DefaultValue(false)]
		public bool SerializeEvents
		{
			// Initialised to false in the constructor through the same _DB call this setter uses.
			get {
				try {
					return this.obj._0N();
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
			set {
				try {
					this.obj._DB(value);
				}
				catch (_ci e2) {
					throw new CBFSFilterCbmonitorException(e2);
				}
			}
		}

		[Category("CBMonitor")]
		[Description("Stores application-defined data specific to this instance of the component.")]
		[DefaultValue(0L)]
		public long Tag
		{
			// Stored in obj rather than in a field here. It starts at 0 from the constructor, and
			// any 64-bit value is forwarded unchanged.
			get {
				try {
					return this.obj._YA();
				}
				catch (_ci e) {
					throw new CBFSFilterCbmonitorException(e);
				}
			}
			set {
				try {
					this.obj._Kn(value);
				}
				catch (_ci e2) {
					throw new CBFSFilterCbmonitorException(e2);
				}
			}
		}

		/// <summary>
		/// Returns obj's boolean as is. Only a _ci is translated, so a false result is not turned
		/// into an exception.
		/// </summary>
		public bool AddFilterRule(string mask, long notifyFlags)
		{
			try {
				return this.obj._8J(mask, notifyFlags);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Extended form of AddFilterRule. All seven arguments go through in order with no checks
		/// here, so minSize and maxSize are not compared with each other.
		/// </summary>
		public bool AddFilterRuleEx(string mask, string eaName, long notifyFlags, long minSize, long maxSize, long includedAttributes, long excludedAttributes)
		{
			try {
				return this.obj._ND(mask, eaName, notifyFlags, minSize, maxSize, includedAttributes, excludedAttributes);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Passthrough counterpart of AddFilterRule, with the same return and exception handling.
		/// </summary>
		public bool AddPassthroughRule(string mask, long notifyFlags)
		{
			try {
				return this.obj._8j(mask, notifyFlags);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Passthrough counterpart of AddFilterRuleEx. The arguments are forwarded in the same
		/// order.
		/// </summary>
		public bool AddPassthroughRuleEx(string mask, string eaName, long notifyFlags, long minSize, long maxSize, long includedAttributes, long excludedAttributes)
		{
			try {
				return this.obj._fJ(mask, eaName, notifyFlags, minSize, maxSize, includedAttributes, excludedAttributes);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Sends a configuration string to obj and returns its reply, except for one key that is
		/// answered locally.
		/// </summary>
		public string Config(string configurationString)
		{
			// The comparison is exact and case-sensitive. "NodeID" is answered by _Mo._Ae()
			// without touching obj, while "nodeid" or "NodeID=1" go to obj._YI.
			if (configurationString == "NodeID") {
				// This branch sits outside the try, so a _ci thrown by _Mo._Ae() is not converted
				// to the public exception type.
				return _Mo._Ae();
			}
			try {
				return this.obj._YI(configurationString);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Returns obj's boolean directly. The result is not checked here.
		/// </summary>
		public bool DeleteAllFilterRules()
		{
			try {
				return this.obj._8o();
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Passthrough counterpart of DeleteAllFilterRules.
		/// </summary>
		public bool DeleteAllPassthroughRules()
		{
			try {
				return this.obj._2N();
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// mask and notifyFlags are forwarded unchanged. Which rule they select is decided by obj,
		/// not here.
		/// </summary>
		public bool DeleteFilterRule(string mask, long notifyFlags)
		{
			try {
				return this.obj._hh(mask, notifyFlags);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Passthrough counterpart of DeleteFilterRule, with identical argument order.
		/// </summary>
		public bool DeletePassthroughRule(string mask, long notifyFlags)
		{
			try {
				return this.obj._OM(mask, notifyFlags);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Forwards mask, fileName and caseSensitive to obj. This class does no string matching of
		/// its own.
		/// </summary>
		public bool FileMatchesMask(string mask, string fileName, bool caseSensitive)
		{
			try {
				return this.obj._4J(mask, fileName, caseSensitive);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// No arguments. The boolean from obj is returned as is.
		/// </summary>
		public bool FlushNotificationQueue()
		{
			try {
				return this.obj._yC();
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// productGUID is passed as a plain string with no format check in this class.
		/// </summary>
		public int GetDriverStatus(string productGUID)
		{
			try {
				return this.obj._vn(productGUID);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Returns the long from obj unchanged. No splitting into parts happens here.
		/// </summary>
		public long GetDriverVersion(string productGUID)
		{
			try {
				return this.obj._0B(productGUID);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// These three originator queries take no arguments and return obj's answer for the call in
		/// progress on obj's side.
		/// </summary>
		public int GetOriginatorProcessId()
		{
			try {
				return this.obj._RA();
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		public string GetOriginatorProcessName()
		{
			try {
				return this.obj._FA();
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		public int GetOriginatorThreadId()
		{
			try {
				return this.obj._cK();
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Returns obj's string unchanged, including null if obj yields one.
		/// </summary>
		public string GetVolumeGUID()
		{
			try {
				return this.obj._2h();
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Returns nothing. Failure can only show up as an exception, with a _ci converted to
		/// CBFSFilterCbmonitorException.
		/// </summary>
		public void Initialize(string productGUID)
		{
			try {
				this.obj._iP(productGUID);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// All six arguments pass through unchanged. filterMode and altitude here are separate from
		/// the FilterMode and Altitude properties and are not copied into them.
		/// </summary>
		public bool Install(string cabFileName, string productGUID, string pathToInstall, int filterMode, int altitude, int flags)
		{
			try {
				return this.obj._wc(cabFileName, productGUID, pathToInstall, filterMode, altitude, flags);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Converts through obj. This class holds no mapping table of its own.
		/// </summary>
		public int NtStatusToWin32Error(int status)
		{
			try {
				return this.obj._1N(status);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// The prompt, timeout and both flags go straight to obj. The boolean result is returned
		/// without inspection.
		/// </summary>
		public bool ShutdownSystem(string shutdownPrompt, int timeout, bool forceCloseApps, bool reboot)
		{
			try {
				return this.obj._3e(shutdownPrompt, timeout, forceCloseApps, reboot);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Forwards to obj with no arguments. Success is signalled only by the absence of an
		/// exception.
		/// </summary>
		public void StartFilter()
		{
			try {
				this.obj._7F();
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// waitForDetach is passed straight through, and nothing in this class waits itself.
		/// </summary>
		public void StopFilter(bool waitForDetach)
		{
			try {
				this.obj._Fp(waitForDetach);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Mirrors Install's argument style with the installed path and flags. The boolean from obj
		/// is returned as is.
		/// </summary>
		public bool Uninstall(string cabFileName, string productGUID, string installedPath, int flags)
		{
			try {
				return this.obj._eM(cabFileName, productGUID, installedPath, flags);
			}
			catch (_ci e) {
				throw new CBFSFilterCbmonitorException(e);
			}
		}

		/// <summary>
		/// Handler signatures for the events above. Every Fire method passes this as sender and a
		/// freshly built args object as e.
		/// </summary>
		public delegate void OnAfterFilterAttachToVolumeHandler(object sender, CbmonitorAfterFilterAttachToVolumeEventArgs e);

		public delegate void OnAfterFilterDetachFromVolumeHandler(object sender, CbmonitorAfterFilterDetachFromVolumeEventArgs e);

		public delegate void OnBeforeFilterAttachToVolumeHandler(object sender, CbmonitorBeforeFilterAttachToVolumeEventArgs e);

		/// <summary>
		/// Also the signature ReportEventError invokes when it converts a handler failure into
		/// error args.
		/// </summary>
		public delegate void OnErrorHandler(object sender, CbmonitorErrorEventArgs e);

		public delegate void OnFilterStartHandler(object sender, CbmonitorFilterStartEventArgs e);

		public delegate void OnFilterStopHandler(object sender, CbmonitorFilterStopEventArgs e);

		public delegate void OnNotifyCanFileBeDeletedHandler(object sender, CbmonitorNotifyCanFileBeDeletedEventArgs e);

		public delegate void OnNotifyCleanupFileHandler(object sender, CbmonitorNotifyCleanupFileEventArgs e);

		public delegate void OnNotifyCloseFileHandler(object sender, CbmonitorNotifyCloseFileEventArgs e);

		public delegate void OnNotifyCreateFileHandler(object sender, CbmonitorNotifyCreateFileEventArgs e);

		public delegate void OnNotifyCreateHardLinkHandler(object sender, CbmonitorNotifyCreateHardLinkEventArgs e);

		public delegate void OnNotifyDeleteFileHandler(object sender, CbmonitorNotifyDeleteFileEventArgs e);

		public delegate void OnNotifyEnumerateDirectoryHandler(object sender, CbmonitorNotifyEnumerateDirectoryEventArgs e);

		public delegate void OnNotifyFilterAttachToVolumeHandler(object sender, CbmonitorNotifyFilterAttachToVolumeEventArgs e);

		public delegate void OnNotifyFilterDetachFromVolumeHandler(object sender, CbmonitorNotifyFilterDetachFromVolumeEventArgs e);

		public delegate void OnNotifyFsctlHandler(object sender, CbmonitorNotifyFsctlEventArgs e);

		public delegate void OnNotifyGetFileSecurityHandler(object sender, CbmonitorNotifyGetFileSecurityEventArgs e);

		public delegate void OnNotifyGetFileSizesHandler(object sender, CbmonitorNotifyGetFileSizesEventArgs e);

		public delegate void OnNotifyIoctlHandler(object sender, CbmonitorNotifyIoctlEventArgs e);

		public delegate void OnNotifyLockHandler(object sender, CbmonitorNotifyLockEventArgs e);

		public delegate void OnNotifyOpenFileHandler(object sender, CbmonitorNotifyOpenFileEventArgs e);

		public delegate void OnNotifyQueryFileInfoHandler(object sender, CbmonitorNotifyQueryFileInfoEventArgs e);

		public delegate void OnNotifyReadFileHandler(object sender, CbmonitorNotifyReadFileEventArgs e);

		public delegate void OnNotifyRenameOrMoveFileHandler(object sender, CbmonitorNotifyRenameOrMoveFileEventArgs e);

		public delegate void OnNotifySetAllocationSizeHandler(object sender, CbmonitorNotifySetAllocationSizeEventArgs e);

		public delegate void OnNotifySetFileAttributesHandler(object sender, CbmonitorNotifySetFileAttributesEventArgs e);

		public delegate void OnNotifySetFileInfoHandler(object sender, CbmonitorNotifySetFileInfoEventArgs e);

		public delegate void OnNotifySetFileSecurityHandler(object sender, CbmonitorNotifySetFileSecurityEventArgs e);

		public delegate void OnNotifySetFileSizeHandler(object sender, CbmonitorNotifySetFileSizeEventArgs e);

		public delegate void OnNotifyUnlockAllByKeyHandler(object sender, CbmonitorNotifyUnlockAllByKeyEventArgs e);

		public delegate void OnNotifyUnlockAllHandler(object sender, CbmonitorNotifyUnlockAllEventArgs e);

		public delegate void OnNotifyUnlockSingleHandler(object sender, CbmonitorNotifyUnlockSingleEventArgs e);

		public delegate void OnNotifyWriteFileHandler(object sender, CbmonitorNotifyWriteFileEventArgs e);

		public delegate void OnWorkerThreadCreationHandler(object sender, CbmonitorWorkerThreadCreationEventArgs e);

		/// <summary>
		/// The termination handler's args carry only Charset, matching the slot-free
		/// FireWorkerThreadTermination.
		/// </summary>
		public delegate void OnWorkerThreadTerminationHandler(object sender, CbmonitorWorkerThreadTerminationEventArgs e);
	}
}
