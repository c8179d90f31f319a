/*
 * Wraps each inner _nM object in a read-only FileFilterRule whose nine getters read their values
 * from that object. It also presents an untyped IList of such objects as a typed, optionally
 * read-only list. Writes go through Unwrap, which stores the inner object, and reads go through
 * Wrap, which builds a fresh FileFilterRule around it. Typed enumeration uses
 * FileFilterRuleEnumerator, while the non-generic interface uses _yN; both receive the list's
 * static Wrap as their conversion callback. The read-only flag is fixed by the internal
 * constructor and carried into clones.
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
/// <summary>
/// Has no setters, so a rule's values can only change through its inner object. Each getter
/// re-reads from that object on every call.
/// </summary>
public class FileFilterRule : System.ICloneable, IDisposable, cbf200__P._le  {
  private cbf200__P._nM obj;
  internal FileFilterRule(cbf200__P._nM obj) {
    this.obj = obj;
  }

  internal cbf200__P._nM Unwrap() {
    return obj;
  }

  /// <summary>
  /// Every getter here converts a _ci failure into CBFSFilterException, so callers never see the
  /// inner exception type directly.
  /// </summary>
  [DefaultValue(0)] public int AccessFlags {
    get {
      try { return obj._PA(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long ControlFlags {
    get {
      try { return obj._7N(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue("")] public string EaName {
    get {
      try { return obj._8f(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long ExcludedAttributes {
    get {
      try { return obj._vL(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long IncludedAttributes {
    get {
      try { return obj._MC(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue("")] public string Mask {
    get {
      try { return obj._we(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long MaxSize {
    get {
      try { return obj._5i(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long MinSize {
    get {
      try { return obj._HN(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long NotifyFlags {
    get {
      try { return obj._vd(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  /// <summary>
  /// Getters called after this run against a null inner object, because the reference is cleared
  /// whether or not it was disposable.
  /// </summary>
  public void Dispose() {
    if ((this.obj != null) && this.obj is IDisposable) { ((IDisposable)this.obj).Dispose(); }
    this.obj = null;
  }

  /// <summary>
  /// Wraps whatever the inner object's _sb returns, cast to _nM. A result of any other type makes
  /// the cast throw InvalidCastException.
  /// </summary>
  public object Clone() {
    return new FileFilterRule((cbf200__P._nM)obj._sb());
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps() {
    if (this.obj is cbf200__P._le) { return ((cbf200__P._le)this.obj).GetDescriptiveProps(); }
    return new string[] { } ;
  }

  /// <summary>
  /// Returns false when the inner object does not implement _le, including after Dispose when that
  /// object is null.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public bool GetShouldSerialize() {
    return ((this.obj is cbf200__P._le) && ((cbf200__P._le)this.obj).GetShouldSerialize());
  }

}
/// <summary>
/// Acts as an adapter: it owns no storage of its own, and Count, IsFixedSize, IsSynchronized and
/// SyncRoot all come straight from m_List.
/// </summary>
public sealed class FileFilterRuleList : System.ICloneable, IList<FileFilterRule>, ICollection<FileFilterRule>, System.Collections.Generic.IEnumerable<FileFilterRule>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection {
  private System.Collections.IList m_List;
  private bool readOnly;
  internal FileFilterRuleList(System.Collections.IList list, bool readOnly) {
    m_List = list; this.readOnly = readOnly;
  }

  public void Add(FileFilterRule value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(FileFilterRule value) {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(FileFilterRule value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, FileFilterRule value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  /// <summary>
  /// Returns whether the inner object was present before removal, so a fresh wrapper of a stored
  /// inner object reports true.
  /// </summary>
  public bool Remove(FileFilterRule value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool found = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return found;
  }

  /// <summary>
  /// Stops at the array's end rather than throwing. For example, 4 elements copied from index 1
  /// into an array of length 3 fill slots 1 and 2 and drop the rest.
  /// </summary>
  public void CopyTo(FileFilterRule[] array, int index) {
    IEnumerator enumerator = this.GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) { array.SetValue(WrapHelper(enumerator.Current), index++); }
  }

  public System.Collections.Generic.IEnumerator<FileFilterRule> GetEnumerator() {
    return new FileFilterRuleEnumerator(m_List.GetEnumerator(), new cbf200__P._tn(Wrap));
  }

  /// <summary>
  /// The index returned is whatever the backing list's Add reports.
  /// </summary>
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

  /// <summary>
  /// Walks the backing list's raw enumerator and wraps each element here, unlike the typed
  /// overload, which receives wrappers already.
  /// </summary>
  public void CopyTo(System.Array array, int index) {
    IEnumerator enumerator = m_List.GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) { array.SetValue(WrapHelper(enumerator.Current), index++); }
  }

  /// <summary>
  /// Static so it can be handed to enumerators as a callback without holding a reference to the
  /// list.
  /// </summary>
  private static object Wrap(object o) {
    if (o is FileFilterRule) { return o; }
    return new FileFilterRule((cbf200__P._nM)o);
  }

  /// <summary>
  /// A stored wrapper, as found in cloned lists, yields its inner object. Any type other than _nM
  /// or FileFilterRule throws InvalidCastException.
  /// </summary>
  private static object Unwrap(object o) {
    if (o is cbf200__P._nM) { return o; }
    return ((FileFilterRule)o).Unwrap();
  }

  /// <summary>
  /// Null passes through both helpers unchanged, so null entries never get a wrapper built around
  /// them.
  /// </summary>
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

  int System.Collections.Generic.ICollection<FileFilterRule>.Count {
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

  /// <summary>
  /// Each source rule is cloned before being added, so the two lists share no wrappers. If this
  /// list is read-only, Add throws on the first element.
  /// </summary>
  public void AddRange(FileFilterRuleList coll) {
    foreach (FileFilterRule item in coll) { this.Add((FileFilterRule)item.Clone()); }
  }

  public void Clear() {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Clear();
  }

  void System.Collections.Generic.ICollection<FileFilterRule>.Clear() {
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

  bool System.Collections.Generic.ICollection<FileFilterRule>.IsReadOnly {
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

  void System.Collections.Generic.IList<FileFilterRule>.RemoveAt(int index) {
    this.RemoveAt(index);
  }

  void System.Collections.IList.RemoveAt(int index) {
    this.RemoveAt(index);
  }

  public FileFilterRule this[int index] {
    get {
      return (FileFilterRule)WrapHelper(m_List[index]);
    }set {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List[index] = UnwrapHelper(value);
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return new cbf200__P._yN(m_List.GetEnumerator(), new cbf200__P._tn(Wrap));
  }

  /// <summary>
  /// Each element is read through the indexer, so it is wrapped first and then cloned. The new
  /// backing list therefore holds FileFilterRule objects rather than _nM objects.
  /// </summary>
  public object Clone() {
    cbf200__L._HP obj = new cbf200__L._HP();
    for (int i = 0; i < Count; i++){ obj.Add(((FileFilterRule)this[i]).Clone()); }
    return new FileFilterRuleList(obj, readOnly);
  }

}
public class FileFilterRuleEnumerator : IEnumerator<FileFilterRule> {
  private System.Collections.IEnumerator m_Enumerator;
  private cbf200__P._tn Wrap;
  internal FileFilterRuleEnumerator(System.Collections.IEnumerator enumerator, cbf200__P._tn wrap) {
    m_Enumerator = enumerator;
    this.Wrap = wrap;
  }

  protected object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    return null;
  }

  /// <summary>
  /// A null element yields null rather than a wrapper.
  /// </summary>
  public FileFilterRule Current {
    get {
      return (FileFilterRule)WrapHelper(m_Enumerator.Current);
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
  /// After this, MoveNext and Current would dereference a null field; the inner enumerator itself
  /// is not disposed.
  /// </summary>
  public void Dispose() {
    m_Enumerator = null;
  }

}
}
