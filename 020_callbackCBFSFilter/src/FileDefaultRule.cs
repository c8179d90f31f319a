/*
 * Exposes read-only rule objects that each hold one inner _Tk object, plus a list and an
 * enumerator that present an untyped IList as a typed rule collection. Values entering the list
 * pass through Unwrap, so the backing list normally stores inner objects rather than wrappers.
 * Values leaving it pass through Wrap, which builds a new FileDefaultRule on each read.
 * Comparisons run on the unwrapped values, so a wrapper returned by the indexer is found again by
 * Contains, IndexOf and Remove even though it is a different instance. A read-only flag set at
 * construction gates every mutating list member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using cbf200__L = callback.CBFSFilter.CBFSFilter_Utils.PosixList;
using cbf200__P = callback.CBFSFilter.CBFSFilter_Utils;
namespace callback.CBFSFilter {
public class FileDefaultRule : System.ICloneable, IDisposable, cbf200__P._le  {
  /// <summary>
  /// Set only by the constructor and cleared by Dispose. The list's Unwrap hands this object to the
  /// backing list in place of the wrapper.
  /// </summary>
  private cbf200__P._Tk obj;
  internal FileDefaultRule(cbf200__P._Tk obj) {
    this.obj = obj;
  }

  internal cbf200__P._Tk Unwrap() {
    return obj;
  }

  /// <summary>
  /// Reads from the inner object on every call, with no caching. A _ci thrown there is rethrown as
  /// CBFSFilterException so callers handle one public exception type; Mask follows the same
  /// pattern.
  /// </summary>
  [DefaultValue(0)] public int AccessFlags {
    get {
      try { return obj._VJ(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue("")] public string Mask {
    get {
      try { return obj._wC(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  /// <summary>
  /// The inner object is disposed only if it implements IDisposable, but the reference is dropped
  /// in either case.
  /// </summary>
  public void Dispose() {
    if ((this.obj != null) && this.obj is IDisposable) { ((IDisposable)this.obj).Dispose(); }
    this.obj = null;
  }

  public object Clone() {
    return new FileDefaultRule((cbf200__P._Tk)obj._Sk());
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps() {
    if (this.obj is cbf200__P._le) { return ((cbf200__P._le)this.obj).GetDescriptiveProps(); }
    return new string[] { } ;
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public bool GetShouldSerialize() {
    return ((this.obj is cbf200__P._le) && ((cbf200__P._le)this.obj).GetShouldSerialize());
  }

}
/// <summary>
/// Elements are stored unwrapped and wrapped again on each read. Two reads of the same index
/// therefore give distinct FileDefaultRule instances that share one inner object.
/// </summary>
public sealed class FileDefaultRuleList : System.ICloneable, IList<FileDefaultRule>, ICollection<FileDefaultRule>, System.Collections.Generic.IEnumerable<FileDefaultRule>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection {
  private System.Collections.IList m_List;
  /// <summary>
  /// Every mutating member checks this before touching m_List. AddRange relies on that check
  /// through Add.
  /// </summary>
  private bool readOnly;
  internal FileDefaultRuleList(System.Collections.IList list, bool readOnly) {
    m_List = list; this.readOnly = readOnly;
  }

  public void Add(FileDefaultRule value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(FileDefaultRule value) {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(FileDefaultRule value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, FileDefaultRule value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  /// <summary>
  /// Presence is checked first because IList.Remove returns nothing. Both calls compare the
  /// unwrapped inner object, so any wrapper around the same inner object matches.
  /// </summary>
  public bool Remove(FileDefaultRule value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool found = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return found;
  }

  /// <summary>
  /// GetEnumerator already yields wrappers, so WrapHelper returns them unchanged. Copying stops
  /// silently once the array is full: with 3 elements, an array of length 5 and index 3, only the
  /// first two are copied.
  /// </summary>
  public void CopyTo(FileDefaultRule[] array, int index) {
    IEnumerator enumerator = this.GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) { array.SetValue(WrapHelper(enumerator.Current), index++); }
  }

  public System.Collections.Generic.IEnumerator<FileDefaultRule> GetEnumerator() {
    return new FileDefaultRuleEnumerator(m_List.GetEnumerator(), new cbf200__P._tn(Wrap));
  }

  public int Add(object value){
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    return m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(object value) {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(object value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, object value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  object System.Collections.IList.this[int index] {
    get {
      return WrapHelper(m_List[index]);
    }set {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List[index] = UnwrapHelper(value);
    }
  }

  public void Remove(object value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Remove(UnwrapHelper(value));
  }

  public void CopyTo(System.Array array, int index) {
    IEnumerator enumerator = m_List.GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) { array.SetValue(WrapHelper(enumerator.Current), index++); }
  }

  /// <summary>
  /// Existing wrappers are returned as they are because a list built by Clone holds FileDefaultRule
  /// objects. Any other non-null value must be a _Tk or the cast throws InvalidCastException.
  /// </summary>
  private static object Wrap(object o) {
    if (o is FileDefaultRule) { return o; }
    return new FileDefaultRule((cbf200__P._Tk)o);
  }

  private static object Unwrap(object o) {
    if (o is cbf200__P._Tk) { return o; }
    return ((FileDefaultRule)o).Unwrap();
  }

  private object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    return null;
  }

  private object UnwrapHelper(object o) {
    if (o != null) return Unwrap(o);
    return null;
  }

  public int Count {
    get {
      return m_List.Count;
    }
  }

  int System.Collections.Generic.ICollection<FileDefaultRule>.Count {
    get {
      return this.Count;
    }
  }

  int System.Collections.ICollection.Count {
    get {
      return this.Count;
    }
  }

  public bool IsSynchronized {
    get {
      return m_List.IsSynchronized;
    }
  }

  public object SyncRoot {
    get {
      return m_List.SyncRoot;
    }
  }

  public void AddRange(FileDefaultRuleList coll) {
    foreach (FileDefaultRule item in coll) { this.Add((FileDefaultRule)item.Clone()); }
  }

  public void Clear() {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Clear();
  }

  void System.Collections.Generic.ICollection<FileDefaultRule>.Clear() {
    this.Clear();
  }

  void System.Collections.IList.Clear() {
    this.Clear();
  }

  public bool IsFixedSize {
    get {
      return m_List.IsFixedSize;
    }
  }

  public bool IsReadOnly {
    get {
      return readOnly;
    }
  }

  bool System.Collections.Generic.ICollection<FileDefaultRule>.IsReadOnly {
    get {
      return this.IsReadOnly;
    }
  }

  bool System.Collections.IList.IsReadOnly {
    get {
      return this.IsReadOnly;
    }
  }

  public void RemoveAt(int index) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.RemoveAt(index);
  }

  void System.Collections.Generic.IList<FileDefaultRule>.RemoveAt(int index) {
    this.RemoveAt(index);
  }

  void System.Collections.IList.RemoveAt(int index) {
    this.RemoveAt(index);
  }

  public FileDefaultRule this[int index] {
    get {
      return (FileDefaultRule)WrapHelper(m_List[index]);
    }set {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List[index] = UnwrapHelper(value);
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return new cbf200__P._yN(m_List.GetEnumerator(), new cbf200__P._tn(Wrap));
  }

  /// <summary>
  /// The copy's backing list is filled with cloned wrappers, not inner objects, which is why Wrap
  /// and Unwrap each accept both forms. The copy keeps this list's read-only flag.
  /// </summary>
  public object Clone() {
    cbf200__L._HP obj = new cbf200__L._HP();
    for (int i = 0; i < Count; i++){ obj.Add(((FileDefaultRule)this[i]).Clone()); }
    return new FileDefaultRuleList(obj, readOnly);
  }

}
public class FileDefaultRuleEnumerator : IEnumerator<FileDefaultRule> {
  private System.Collections.IEnumerator m_Enumerator;
  private cbf200__P._tn Wrap;
  internal FileDefaultRuleEnumerator(System.Collections.IEnumerator enumerator, cbf200__P._tn wrap) {
    m_Enumerator = enumerator;
    this.Wrap = wrap;
  }

  protected object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    return null;
  }

  /// <summary>
  /// A new wrapper is built on every read, so reading Current twice at one position yields two
  /// distinct objects.
  /// </summary>
  public FileDefaultRule Current {
    get {
      return (FileDefaultRule)WrapHelper(m_Enumerator.Current);
    }
  }

  object System.Collections.IEnumerator.Current {
    get {
      return WrapHelper(m_Enumerator.Current);
    }
  }

  public bool MoveNext() {
    return m_Enumerator.MoveNext();
  }

  public void Reset() {
    m_Enumerator.Reset();
  }

  /// <summary>
  /// Only the reference is dropped; the underlying enumerator's own Dispose is not called.
  /// </summary>
  public void Dispose() {
    m_Enumerator = null;
  }

}
}
