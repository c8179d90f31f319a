/*
 * Declares the contract for file-system filter events: an unsafe callback delegate that receives
 * an event as an int id plus raw pointers, and an interface of Fire methods that take each event's
 * arguments as managed types such as string, DateTime and bool. Any argument an implementer may
 * change is passed as an array, so a value written into an element is visible to the caller once
 * the method returns; plain scalars can only be read. Every method except FireError and
 * FireWorkerThreadTermination ends with an int[] resultCode through which a result can be handed
 * back.
 */
namespace cbf200__P {
  using System;
  using callback.CBFSFilter;

  using System.Runtime.InteropServices;
#region Delegates
  /// <summary>
  /// pObj is an opaque pointer, event_id and cparam are ints, and param and cbparam point to
  /// unmanaged IntPtr and int storage, so a handler must read them in an unsafe context. The int
  /// return value is what the callback hands back to its caller. Like any delegate passed to
  /// unmanaged code, an instance must stay referenced for as long as unmanaged code may call it, or
  /// the garbage collector can reclaim it.
  /// </summary>
  internal unsafe delegate int FilterEventCallback(IntPtr pObj, int event_id, int cparam, IntPtr* param, int* cbparam);
  /// <summary>
  /// Takes any object, null included, and returns an object; the signature puts no constraint on
  /// either type.
  /// </summary>
  internal delegate object ObjectTransformer(object o);
#endregion
#region Fire interface
  /// <summary>
  /// Each array parameter works as an in-out slot: the implementer reads the incoming element and
  /// may overwrite it, and the caller sees the change because the array object is shared. [In, Out]
  /// also asks the interop marshaler to copy array contents both ways when a call crosses into
  /// unmanaged code.
  /// </summary>
  internal interface IFilterEventFirer {
    /// <summary>
    /// After methods take the request's original values as plain parameters, so those can be read
    /// but not changed. Here canDelete is a plain bool, while status, fileContext, handleContext
    /// and resultCode are arrays the implementer can overwrite.
    /// </summary>
    void FireAfterCanFileBeDeleted(string fileName, bool canDelete, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterCleanupFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    /// <summary>
    /// enumerationContext arrives as a plain IntPtr, unlike the IntPtr[] in
    /// FireAfterEnumerateDirectory, so it cannot be replaced here.
    /// </summary>
    void FireAfterCloseEnumeration(string directoryName, IntPtr enumerationContext, int[] resultCode);
    void FireAfterCloseFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterCreateFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterCreateHardLink(string fileName, string linkName, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterDeleteFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    /// <summary>
    /// The only After method with a processRequest array. Each entry field (times, sizes, fileId,
    /// attributes) is an [In, Out] array, so an implementer can rewrite the entry's metadata as
    /// well as status and the three context slots.
    /// </summary>
    void FireAfterEnumerateDirectory(string directoryName, string fileName, [In, Out] DateTime[] creationTime, [In, Out] DateTime[] lastAccessTime, [In, Out] DateTime[] lastWriteTime, [In, Out] DateTime[] changeTime, [In, Out] long[] size, [In, Out] long[] allocationSize, [In, Out] long[] fileId, [In, Out] int[] attributes, int[] status, IntPtr[] directoryContext, IntPtr[] handleContext, IntPtr[] enumerationContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireAfterFilterAttachToVolume(string volumeName, int[] resultCode);
    void FireAfterFilterDetachFromVolume(string volumeName, int[] resultCode);
    /// <summary>
    /// inBuffer and outBuffer are raw pointers passed with their lengths. Bytes written through
    /// outBuffer land directly in that memory, and outBufferValidBytes, status and resultCode are
    /// the only values that can be reported back.
    /// </summary>
    void FireAfterFsctl(string fileName, int fsControlCode, [In, Out] IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, [In, Out] int[] outBufferValidBytes, int[] status, int[] resultCode);
    void FireAfterGetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, [In, Out] int[] lengthNeeded, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterGetFileSizes(string fileName, [In, Out] long[] size, [In, Out] long[] allocationSize, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterIoctl(string fileName, int ioControlCode, [In, Out] IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, [In, Out] int[] outBufferValidBytes, int[] status, int[] resultCode);
    void FireAfterLock(string fileName, long offset, long length, long key, bool failImmediately, bool exclusiveLock, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterOpenFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterQueryFileInfo(string fileName, int fileInformationClass, [In, Out] IntPtr buffer, int bufferLength, [In, Out] int[] validBytes, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    /// <summary>
    /// bytesRead is writable, so an implementer that changes the data behind buffer can also change
    /// how many bytes count as read.
    /// </summary>
    void FireAfterReadFile(string fileName, long position, IntPtr buffer, int bufferLength, int bytesToRead, int direction, [In, Out] int[] bytesRead, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterRenameOrMoveFile(string fileName, string newFileName, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterSetAllocationSize(string fileName, long allocationSize, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterSetFileAttributes(string fileName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, int attributes, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterSetFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int validBytes, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterSetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterSetFileSize(string fileName, long size, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterUnlockAll(string fileName, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterUnlockAllByKey(string fileName, long key, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterUnlockSingle(string fileName, long offset, long length, long key, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireAfterWriteFile(string fileName, long position, IntPtr buffer, int bufferLength, int bytesToWrite, int direction, [In, Out] int[] bytesWritten, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    /// <summary>
    /// Before methods can alter the request itself: canDelete is a bool[] here, not the plain bool
    /// seen in FireAfterCanFileBeDeleted.
    /// </summary>
    void FireBeforeCanFileBeDeleted(string fileName, [In, Out] bool[] canDelete, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode);
    void FireBeforeCleanupFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireBeforeCloseFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    /// <summary>
    /// Unlike FireAfterCreateFile, this method has no fileContext or handleContext parameters.
    /// Every request field, plus virtualFile and processRequest, is an array, so access,
    /// attributes, sharing, options and disposition can all be replaced.
    /// </summary>
    void FireBeforeCreateFile(string fileName, [In, Out] int[] desiredAccess, [In, Out] int[] attributes, [In, Out] int[] shareMode, [In, Out] int[] options, [In, Out] int[] createDisposition, [In, Out] bool[] virtualFile, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeCreateHardLink(string fileName, string linkName, bool[] replaceIfExists, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeDeleteFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    void FireBeforeFilterAttachToVolume(string volumeName, [In, Out] bool[] skipVolume, int[] resultCode);
    void FireBeforeFsctl(string fileName, int fsControlCode, [In, Out] IntPtr inBuffer, int inBufferLength, [In, Out] int[] inBufferValidBytes, [In, Out] IntPtr outBuffer, int outBufferLength, [In, Out] int[] outBufferValidBytes, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeGetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, [In, Out] int[] lengthNeeded, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeIoctl(string fileName, int ioControlCode, [In, Out] IntPtr inBuffer, int inBufferLength, [In, Out] int[] inBufferValidBytes, [In, Out] IntPtr outBuffer, int outBufferLength, [In, Out] int[] outBufferValidBytes, [In, Out] bool[] processRequest, int[] resultCode);
    /// <summary>
    /// offset, length, failImmediately and exclusiveLock are writable arrays, but key is a plain
    /// long and cannot be changed here.
    /// </summary>
    void FireBeforeLock(string fileName, [In, Out] long[] offset, [In, Out] long[] length, long key, [In, Out] bool[] failImmediately, [In, Out] bool[] exclusiveLock, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeOpenFile(string fileName, [In, Out] int[] desiredAccess, [In, Out] int[] attributes, [In, Out] int[] shareMode, [In, Out] int[] options, [In, Out] int[] createDisposition, [In, Out] bool[] virtualFile, bool[] processRequest, int[] resultCode);
    void FireBeforeQueryFileInfo(string fileName, int fileInformationClass, [In, Out] IntPtr buffer, int bufferLength, [In, Out] int[] validBytes, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    /// <summary>
    /// position and bytesToRead can be rewritten, while direction and bufferLength are read-only.
    /// Because buffer is a raw pointer, its contents can be edited in place, but the pointer itself
    /// cannot be swapped.
    /// </summary>
    void FireBeforeReadFile(string fileName, [In, Out] long[] position, [In, Out] IntPtr buffer, int bufferLength, [In, Out] int[] bytesToRead, int direction, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeRenameOrMoveFile(string fileName, string newFileName, [In, Out] bool[] replaceIfExists, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeSetAllocationSize(string fileName, [In, Out] long[] allocationSize, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    /// <summary>
    /// All four timestamps and the attributes are separate arrays, so each can be replaced on its
    /// own.
    /// </summary>
    void FireBeforeSetFileAttributes(string fileName, [In, Out] DateTime[] creationTime, [In, Out] DateTime[] lastAccessTime, [In, Out] DateTime[] lastWriteTime, [In, Out] DateTime[] changeTime, [In, Out] int[] attributes, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeSetFileInfo(string fileName, int fileInformationClass, [In, Out] IntPtr buffer, int bufferLength, [In, Out] int[] validBytes, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeSetFileSecurity(string fileName, int securityInformation, [In, Out] IntPtr securityDescriptor, int length, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeSetFileSize(string fileName, [In, Out] long[] size, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeUnlockAll(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeUnlockAllByKey(string fileName, long key, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeUnlockSingle(string fileName, [In, Out] long[] offset, [In, Out] long[] length, long key, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    void FireBeforeWriteFile(string fileName, [In, Out] long[] position, [In, Out] IntPtr buffer, int bufferLength, [In, Out] int[] bytesToWrite, int direction, IntPtr[] fileContext, IntPtr[] handleContext, [In, Out] bool[] processRequest, int[] resultCode);
    /// <summary>
    /// fileContext and handleContext are plain IntPtr values here, so this method can read them but
    /// has no slot to replace them.
    /// </summary>
    void FireCleanupContext(IntPtr fileContext, IntPtr handleContext, int[] resultCode);
    void FireDeleteVirtualFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode);
    /// <summary>
    /// This method and FireWorkerThreadTermination are the only ones without a resultCode array, so
    /// they cannot report a result back.
    /// </summary>
    void FireError(int errorCode, string description);
    void FireFilterStart(int[] resultCode);
    void FireFilterStop(int[] resultCode);
    /// <summary>
    /// Notify methods receive every value, status included, as a plain parameter. resultCode is
    /// their only array and therefore the only value they can hand back.
    /// </summary>
    void FireNotifyCanFileBeDeleted(string fileName, bool canDelete, int status, int[] resultCode);
    void FireNotifyCleanupFile(string fileName, int[] resultCode);
    void FireNotifyCloseFile(string fileName, int[] resultCode);
    void FireNotifyCreateFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int status, int[] resultCode);
    void FireNotifyCreateHardLink(string fileName, string linkName, int status, int[] resultCode);
    void FireNotifyDeleteFile(string fileName, int[] resultCode);
    void FireNotifyEnumerateDirectory(string directoryName, string fileName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size, long allocationSize, long fileId, int attributes, int status, int[] resultCode);
    void FireNotifyFilterAttachToVolume(string volumeName, int[] resultCode);
    void FireNotifyFilterDetachFromVolume(string volumeName, int[] resultCode);
    void FireNotifyFsctl(string fileName, int fsControlCode, IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int outBufferValidBytes, int status, int[] resultCode);
    void FireNotifyGetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int status, int[] resultCode);
    void FireNotifyGetFileSizes(string fileName, long size, long allocationSize, int status, int[] resultCode);
    void FireNotifyIoctl(string fileName, int ioControlCode, IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int outBufferValidBytes, int status, int[] resultCode);
    void FireNotifyLock(string fileName, long offset, long length, long key, bool failImmediately, bool exclusiveLock, int status, int[] resultCode);
    void FireNotifyOpenFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int status, int[] resultCode);
    void FireNotifyQueryFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int validBytes, int status, int[] resultCode);
    /// <summary>
    /// Unlike FireAfterReadFile, no buffer pointer is passed here, only the requested and actual
    /// byte counts.
    /// </summary>
    void FireNotifyReadFile(string fileName, long position, int bytesToRead, int direction, int bytesRead, int status, int[] resultCode);
    void FireNotifyRenameOrMoveFile(string fileName, string newFileName, int status, int[] resultCode);
    void FireNotifySetAllocationSize(string fileName, long allocationSize, int status, int[] resultCode);
    void FireNotifySetFileAttributes(string fileName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, int attributes, int status, int[] resultCode);
    void FireNotifySetFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int validBytes, int status, int[] resultCode);
    void FireNotifySetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int status, int[] resultCode);
    void FireNotifySetFileSize(string fileName, long size, int status, int[] resultCode);
    void FireNotifyUnlockAll(string fileName, int status, int[] resultCode);
    void FireNotifyUnlockAllByKey(string fileName, long key, int status, int[] resultCode);
    void FireNotifyUnlockSingle(string fileName, long offset, long length, long key, int status, int[] resultCode);
    void FireNotifyWriteFile(string fileName, long position, int bytesToWrite, int direction, int bytesWritten, int status, int[] resultCode);
    /// <summary>
    /// reparsedFileName is read-only, while newFileName is a string[] the implementer can fill to
    /// supply a replacement name.
    /// </summary>
    void FireReparseFileName(string fileName, int desiredAccess, string reparsedFileName, string[] newFileName, int[] resultCode);
    /// <summary>
    /// reparseBuffer is a raw pointer passed with reparseBufferLength. Besides resultCode, only
    /// reissueIO can be written back.
    /// </summary>
    void FireReparseWithTag(string fileName, int reparseTag, IntPtr reparseBuffer, int reparseBufferLength, bool[] reissueIO, int[] resultCode);
    void FireWorkerThreadCreation(int[] resultCode);
    void FireWorkerThreadTermination();
  }

  /// <summary>
  /// Public, unlike the internal delegates and interfaces beside it.
  /// </summary>
  public interface IDescriptiveProperties {
    string[] GetDescriptiveProps();
    bool GetShouldSerialize();
  }
#endregion

}
