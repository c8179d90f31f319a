/*
 * Declares the contract for registry key events in the same form as the file filter: an unsafe
 * callback delegate taking raw pointers, and an interface whose Fire methods receive typed
 * arguments and pass changes back through array parameters. Keys are tracked through an IntPtr
 * keyContext. Only FireBeforeCreateKey and FireBeforeOpenKey receive it as a writable array; every
 * other method gets it as a plain value that it can read but not replace.
 */
namespace cbf200__P {
  using System;
  using callback.CBFSFilter;

  using System.Runtime.InteropServices;
#region Delegates
  /// <summary>
  /// Has the same parameter list and int result as FilterEventCallback, so a single handler method
  /// of this shape converts to either delegate type.
  /// </summary>
  internal unsafe delegate int RegistryEventCallback(IntPtr pObj, int event_id, int cparam, IntPtr* param, int* cbparam);
#endregion
#region Fire interface
  /// <summary>
  /// Before methods other than the close, create and open ones take processed and fireAfterEvent as
  /// arrays, and every Before method takes stopFiltering as an array. Every After method except
  /// FireAfterCloseKey takes status as an int[], so the reported outcome can be replaced.
  /// </summary>
  internal interface IRegistryEventFirer {
    void FireAfterCloseKey(IntPtr keyContext, int[] resultCode);
    /// <summary>
    /// keyHandle, keyHandleContext and grantedAccess are arrays, so the implementer can substitute
    /// the handle and its context in the After step.
    /// </summary>
    void FireAfterCreateKey(IntPtr keyContext, int[] status, long[] keyHandle, IntPtr[] keyHandleContext, int[] grantedAccess, bool[] stopFiltering, int[] resultCode);
    void FireAfterDeleteKey(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode);
    void FireAfterDeleteValue(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode);
    /// <summary>
    /// index and validFields are plain ints, while each returned field is an [In, Out] array, so
    /// the name, class, counts, maxima and flags can be rewritten individually.
    /// FireBeforeEnumerateKey takes the same fields, with requestedFields in place of validFields.
    /// </summary>
    void FireAfterEnumerateKey(IntPtr keyContext, int[] status, int index, int validFields, [In, Out] DateTime[] lastWriteTime, [In, Out] string[] name, [In, Out] string[] className, [In, Out] int[] subKeys, [In, Out] int[] maxNameLength, [In, Out] int[] maxClassNameLength, [In, Out] int[] values, [In, Out] int[] maxValueNameLength, [In, Out] int[] maxValueDataSize, [In, Out] bool[] virtualizationCandidate, [In, Out] bool[] virtualizationEnabled, [In, Out] bool[] virtualTarget, [In, Out] bool[] virtualStore, [In, Out] bool[] virtualSource, [In, Out] bool[] processed, [In, Out] bool[] stopFiltering, int[] resultCode);
    /// <summary>
    /// binaryValue is a fixed raw pointer passed with maxBinaryValueSize. The size actually used
    /// goes back through binaryValueSize, alongside valueType, integerValue and stringValue.
    /// </summary>
    void FireAfterEnumerateValue(IntPtr keyContext, int[] status, int index, int validFields, [In, Out] string[] valueName, [In, Out] int[] valueType, [In, Out] long[] integerValue, [In, Out] string[] stringValue, IntPtr binaryValue, int maxBinaryValueSize, [In, Out] int[] binaryValueSize, [In, Out] bool[] processed, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireAfterOpenKey(IntPtr keyContext, int[] status, long[] keyHandle, IntPtr[] keyHandleContext, int[] grantedAccess, bool[] stopFiltering, int[] resultCode);
    void FireAfterQueryKey(IntPtr keyContext, int[] status, int validFields, [In, Out] DateTime[] lastWriteTime, [In, Out] string[] name, [In, Out] string[] className, [In, Out] int[] subKeys, [In, Out] int[] maxNameLength, [In, Out] int[] maxClassNameLength, [In, Out] int[] values, [In, Out] int[] maxValueNameLength, [In, Out] int[] maxValueDataSize, [In, Out] bool[] virtualizationCandidate, [In, Out] bool[] virtualizationEnabled, [In, Out] bool[] virtualTarget, [In, Out] bool[] virtualStore, [In, Out] bool[] virtualSource, [In, Out] bool[] processed, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireAfterQueryValue(IntPtr keyContext, int[] status, string valueName, int validFields, [In, Out] int[] valueType, [In, Out] long[] integerValue, [In, Out] string[] stringValue, IntPtr binaryValue, int maxBinaryValueSize, [In, Out] int[] binaryValueSize, [In, Out] bool[] processed, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireAfterRenameKey(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode);
    void FireAfterSetKey(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode);
    void FireAfterSetValue(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode);
    void FireBeforeCloseKey(IntPtr keyContext, [In, Out] bool[] stopFiltering, int[] resultCode);
    /// <summary>
    /// One of the two methods that receive keyContext as a writable IntPtr[]. Here grantedAccess is
    /// a long[], whereas FireBeforeOpenKey and FireAfterCreateKey use int[].
    /// </summary>
    void FireBeforeCreateKey(string fullName, int desiredAccess, [In, Out] long[] keyHandle, [In, Out] IntPtr[] keyHandleContext, long[] grantedAccess, [In, Out] IntPtr[] keyContext, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeDeleteKey(IntPtr keyContext, [In, Out] bool[] processed, bool[] fireAfterEvent, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeDeleteValue(IntPtr keyContext, string valueName, [In, Out] bool[] processed, [In, Out] bool[] fireAfterEvent, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeEnumerateKey(IntPtr keyContext, int index, int requestedFields, [In, Out] DateTime[] lastWriteTime, [In, Out] string[] name, [In, Out] string[] className, [In, Out] int[] subKeys, [In, Out] int[] maxNameLength, [In, Out] int[] maxClassNameLength, [In, Out] int[] values, [In, Out] int[] maxValueNameLength, [In, Out] int[] maxValueDataSize, [In, Out] bool[] virtualizationCandidate, [In, Out] bool[] virtualizationEnabled, [In, Out] bool[] virtualTarget, [In, Out] bool[] virtualStore, [In, Out] bool[] virtualSource, [In, Out] bool[] processed, [In, Out] bool[] fireAfterEvent, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeEnumerateValue(IntPtr keyContext, int index, int requestedFields, [In, Out] string[] valueName, [In, Out] int[] valueType, [In, Out] long[] integerValue, [In, Out] string[] stringValue, IntPtr binaryValue, int maxBinaryValueSize, [In, Out] int[] binaryValueSize, [In, Out] bool[] processed, [In, Out] bool[] fireAfterEvent, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeOpenKey(string fullName, int desiredAccess, [In, Out] long[] keyHandle, [In, Out] IntPtr[] keyHandleContext, int[] grantedAccess, [In, Out] IntPtr[] keyContext, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeQueryKey(IntPtr keyContext, int requestedFields, [In, Out] DateTime[] lastWriteTime, [In, Out] string[] name, [In, Out] string[] className, [In, Out] int[] subKeys, [In, Out] int[] maxNameLength, [In, Out] int[] maxClassNameLength, [In, Out] int[] values, [In, Out] int[] maxValueNameLength, [In, Out] int[] maxValueDataSize, [In, Out] bool[] virtualizationCandidate, [In, Out] bool[] virtualizationEnabled, [In, Out] bool[] virtualTarget, [In, Out] bool[] virtualStore, [In, Out] bool[] virtualSource, [In, Out] bool[] processed, [In, Out] bool[] fireAfterEvent, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeQueryValue(IntPtr keyContext, string valueName, int requestedFields, [In, Out] int[] valueType, [In, Out] long[] integerValue, [In, Out] string[] stringValue, IntPtr binaryValue, int maxBinaryValueSize, [In, Out] int[] binaryValueSize, [In, Out] bool[] processed, [In, Out] bool[] fireAfterEvent, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeRenameKey(IntPtr keyContext, string newName, [In, Out] bool[] processed, [In, Out] bool[] fireAfterEvent, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeSetKey(IntPtr keyContext, DateTime lastWriteTime, [In, Out] bool[] processed, [In, Out] bool[] fireAfterEvent, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireBeforeSetValue(IntPtr keyContext, string valueName, int valueType, long integerValue, string stringValue, IntPtr binaryValue, int binaryValueSize, [In, Out] bool[] processed, [In, Out] bool[] fireAfterEvent, [In, Out] bool[] stopFiltering, int[] resultCode);
    void FireCleanupKeyContext(IntPtr keyContext, int[] resultCode);
    /// <summary>
    /// keyContext, keyHandle, keyHandleContext and error all arrive as plain values, so processed
    /// and resultCode are the only values this method can return.
    /// </summary>
    void FireCloseKeyHandle(IntPtr keyContext, long keyHandle, IntPtr keyHandleContext, int error, [In, Out] bool[] processed, int[] resultCode);
    /// <summary>
    /// As in the file interface, this method and FireWorkerThreadTermination are the only ones with
    /// no resultCode array.
    /// </summary>
    void FireError(int errorCode, string description);
    void FireWorkerThreadCreation(int[] resultCode);
    void FireWorkerThreadTermination();
  }
#endregion

}
