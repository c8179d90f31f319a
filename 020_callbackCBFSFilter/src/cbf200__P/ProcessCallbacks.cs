/*
 * Declares the process and thread event contract: an unsafe callback delegate with the shared
 * raw-pointer signature and an interface of typed Fire methods. Apart from resultCode, the only
 * writable argument is desiredAccess on the two handle-operation methods.
 */
namespace cbf200__P {
  using System;
  using callback.CBFSFilter;

  using System.Runtime.InteropServices;
#region Delegates
  internal unsafe delegate int ProcessEventCallback(IntPtr pObj, int event_id, int cparam, IntPtr* param, int* cbparam);
#endregion
#region Fire interface
  internal interface IProcessEventFirer {
    void FireError(int errorCode, string description);
    void FireProcessCreation(int processId, int parentProcessId, int creatingProcessId, int creatingThreadId, string processName, string imageFileName, bool fileOpenNameAvailable, string commandLine, int[] resultCode);
    /// <summary>
    /// originalDesiredAccess stays read-only while desiredAccess is an int[] the implementer can
    /// overwrite, so the requested and the replaced values are both visible.
    /// </summary>
    void FireProcessHandleOperation(bool duplication, int processId, int originatorProcessId, int originatorThreadId, int sourceProcessId, int targetProcessId, int originalDesiredAccess, [In, Out] int[] desiredAccess, int[] resultCode);
    void FireProcessTermination(int processId, string processName, int[] resultCode);
    void FireThreadCreation(int processId, int threadId, int creatingProcessId, int creatingThreadId, int[] resultCode);
    void FireThreadHandleOperation(bool duplication, int processId, int threadId, int originatorProcessId, int originatorThreadId, int sourceProcessId, int targetProcessId, int originalDesiredAccess, [In, Out] int[] desiredAccess, int[] resultCode);
    void FireThreadTermination(int processId, int threadId, int[] resultCode);
    void FireWorkerThreadCreation(int[] resultCode);
    void FireWorkerThreadTermination();
  }
#endregion

}
