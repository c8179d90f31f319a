/*
 * Declares a reduced form of the filter-event contract. It pairs an unsafe callback delegate,
 * using the same raw-pointer parameter list as the other callback delegates, with an interface
 * whose methods each match one in IFilterEventFirer by name and signature. Besides the Notify
 * methods, it keeps only volume attach and detach, start, stop, error and worker-thread events.
 * Apart from resultCode, the only value an implementer can write back is skipVolume.
 */
namespace cbf200__P {
  using System;
  using callback.CBFSFilter;

  using System.Runtime.InteropServices;
#region Delegates
  /// <summary>
  /// Matches FilterEventCallback parameter for parameter, so one handler method converts to either
  /// delegate type.
  /// </summary>
  internal unsafe delegate int MonitorEventCallback(IntPtr pObj, int event_id, int cparam, IntPtr* param, int* cbparam);
#endregion
#region Fire interface
  /// <summary>
  /// Because these signatures match IFilterEventFirer, one class can implement both interfaces with
  /// a single set of methods. If a class does so, a change to a shared signature must be made in
  /// both interfaces.
  /// </summary>
  internal interface IMonitorEventFirer {
    void FireAfterFilterAttachToVolume(string volumeName, int[] resultCode);
    void FireAfterFilterDetachFromVolume(string volumeName, int[] resultCode);
    void FireBeforeFilterAttachToVolume(string volumeName, [In, Out] bool[] skipVolume, int[] resultCode);
    void FireError(int errorCode, string description);
    void FireFilterStart(int[] resultCode);
    void FireFilterStop(int[] resultCode);
    /// <summary>
    /// Each Notify method receives status and every request value as plain parameters, so
    /// resultCode is its only writable array.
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
    void FireWorkerThreadCreation(int[] resultCode);
    void FireWorkerThreadTermination();
  }
#endregion

}
