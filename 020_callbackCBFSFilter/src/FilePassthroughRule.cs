/*
 * Presents each inner _Hk object as a read-only FilePassthroughRule and exposes an untyped IList
 * of them as a typed list. The list converts at its boundary: Unwrap strips wrappers before any
 * add, insert, search or removal, and Wrap builds a new wrapper whenever an element is read or
 * enumerated. The nine rule getters read from the inner object on each call and translate its _ci
 * exceptions into CBFSFilterException. Mutations are refused with NotSupportedException when the
 * list was built read-only, and Clone produces a list of cloned rules with the same flag.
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
/// Holds one inner object for its whole life; nothing besides Dispose replaces it.
/// </summary>
public class FilePassthroughRule : System.ICloneable, IDisposable, cbf200__P._le  {
  /// <summary>
  /// Returned unchanged by Unwrap, so the backing list stores this same object rather than a copy.
  /// </summary>
  private cbf200__P._Hk obj;
  internal FilePassthroughRule(cbf200__P._Hk obj) {
    this.obj = obj;
  }

  internal cbf200__P._Hk Unwrap() {
    return obj;
  }

  /// <summary>
  /// The try/catch wraps only the inner call, so exceptions other than _ci propagate unchanged.
  /// </summary>
  [DefaultValue(0)] public int AccessFlags {
    get {
      try { return obj._NL(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long ControlFlags {
    get {
      try { return obj._Bm(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue("")] public string EaName {
    get {
      try { return obj._NB(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long ExcludedAttributes {
    get {
      try { return obj._Vp(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long IncludedAttributes {
    get {
      try { return obj._SI(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue("")] public string Mask {
    get {
      try { return obj._Vm(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long MaxSize {
    get {
      try { return obj._ZG(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long MinSize {
    get {
      try { return obj._jf(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  [DefaultValue(0)] public long NotifyFlags {
    get {
      try { return obj._JC(); }catch (cbf200__P._ci e) { throw new CBFSFilterException(e); }
    }
  }

  /// <summary>
  /// Disposing a rule obtained from the list also disposes the inner object that the list still
  /// stores, because wrappers share it.
  /// </summary>
  public void Dispose() {
    if ((this.obj != null) && this.obj is IDisposable) { ((IDisposable)this.obj).Dispose(); }
    this.obj = null;
  }

  /// <summary>
  /// The new rule wraps the value returned by _IF, cast to _Hk, and does not share this rule's
  /// wrapper.
  /// </summary>
  public object Clone() {
    return new FilePassthroughRule((cbf200__P._Hk)obj._IF());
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
/// Mutators all route values through UnwrapHelper before reaching m_List. Readers route them
/// through WrapHelper, so callers only ever see FilePassthroughRule or null.
/// </summary>
public sealed class FilePassthroughRuleList : System.ICloneable, IList<FilePassthroughRule>, ICollection<FilePassthroughRule>, System.Collections.Generic.IEnumerable<FilePassthroughRule>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection {
  private System.Collections.IList m_List;
  /// <summary>
  /// Reported by both explicit IsReadOnly implementations and copied into clones.
  /// </summary>
  private bool readOnly;
  internal FilePassthroughRuleList(System.Collections.IList list, bool readOnly) {
    m_List = list; this.readOnly = readOnly;
  }

  public void Add(FilePassthroughRule value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  /// <summary>
  /// Compares unwrapped values, so the result depends on how the inner objects compare, not on
  /// wrapper identity.
  /// </summary>
  public bool Contains(FilePassthroughRule value) {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(FilePassthroughRule value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, FilePassthroughRule value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  /// <summary>
  /// The inner object is unwrapped twice; both calls return the same stored reference.
  /// </summary>
  public bool Remove(FilePassthroughRule value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool found = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return found;
  }

  /// <summary>
  /// Writes stop when index reaches array.Length, so a short array receives only a prefix without
  /// any error.
  /// </summary>
  public void CopyTo(FilePassthroughRule[] array, int index) {
    IEnumerator enumerator = this.GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) { array.SetValue(WrapHelper(enumerator.Current), index++); }
  }

  public System.Collections.Generic.IEnumerator<FilePassthroughRule> GetEnumerator() {
    return new FilePassthroughRuleEnumerator(m_List.GetEnumerator(), new cbf200__P._tn(Wrap));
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

  /// <summary>
  /// Iterates m_List directly and wraps each raw element before storing it in the array.
  /// </summary>
  public void CopyTo(System.Array array, int index) {
    IEnumerator enumerator = m_List.GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) { array.SetValue(WrapHelper(enumerator.Current), index++); }
  }

  /// <summary>
  /// If the element is already a FilePassthroughRule, as in lists built by Clone, it is returned
  /// as-is rather than wrapped twice.
  /// </summary>
  private static object Wrap(object o) {
    if (o is FilePassthroughRule) { return o; }
    return new FilePassthroughRule((cbf200__P._Hk)o);
  }

  /// <summary>
  /// Any value that is neither _Hk nor FilePassthroughRule makes the cast throw
  /// InvalidCastException.
  /// </summary>
  private static object Unwrap(object o) {
    if (o is cbf200__P._Hk) { return o; }
    return ((FilePassthroughRule)o).Unwrap();
  }

  private object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    return null;
  }

  /// <summary>
  /// Null is kept as null, so Contains(null) and IndexOf(null) search the backing list for null.
  /// </summary>
  private object UnwrapHelper(object o) {
    if (o != null) return Unwrap(o);
    return null;
  }

  public int Count {
    get {
      return m_List.Count;
    }
  }

  int System.Collections.Generic.ICollection<FilePassthroughRule>.Count {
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
  /// Each element is cloned before Add, so later disposal of a source rule does not touch the
  /// copies' inner objects.
  /// </summary>
  public void AddRange(FilePassthroughRuleList coll) {
    foreach (FilePassthroughRule item in coll) { this.Add((FilePassthroughRule)item.Clone()); }
  }

  public void Clear() {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Clear();
  }

  void System.Collections.Generic.ICollection<FilePassthroughRule>.Clear() {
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

  bool System.Collections.Generic.ICollection<FilePassthroughRule>.IsReadOnly {
    get {
      return this.IsReadOnly;
    }
  }

  bool System.Collections.IList.IsReadOnly {
    get {
      return this.IsReadOnly;
    }
  }

  /// <summary>
  /// The read-only check runs first; an invalid index is left to m_List to reject.
  /// </summary>
  public void RemoveAt(int index) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.RemoveAt(index);
  }

  void System.Collections.Generic.IList<FilePassthroughRule>.RemoveAt(int index) {
    this.RemoveAt(index);
  }

  void System.Collections.IList.RemoveAt(int index) {
    this.RemoveAt(index);
  }

  /// <summary>
  /// The getter wraps fresh on each call, and the setter stores the unwrapped inner object.
  /// </summary>
  public FilePassthroughRule this[int index] {
    get {
      return (FilePassthroughRule)WrapHelper(m_List[index]);
    }set {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List[index] = UnwrapHelper(value);
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return new cbf200__P._yN(m_List.GetEnumerator(), new cbf200__P._tn(Wrap));
  }

  /// <summary>
  /// Count is re-read on each loop pass, and each element is wrapped by the indexer, then cloned
  /// before being added to the new backing list.
  /// </summary>
  public object Clone() {
    cbf200__L._HP obj = new cbf200__L._HP();
    for (int i = 0; i < Count; i++){ obj.Add(((FilePassthroughRule)this[i]).Clone()); }
    return new FilePassthroughRuleList(obj, readOnly);
  }

}
/// <summary>
/// Wraps each element as it is read through the callback supplied by the list, so the raw
/// enumerator never needs to know the wrapper type.
/// </summary>
public class FilePassthroughRuleEnumerator : IEnumerator<FilePassthroughRule> {
  private System.Collections.IEnumerator m_Enumerator;
  private cbf200__P._tn Wrap;
  internal FilePassthroughRuleEnumerator(System.Collections.IEnumerator enumerator, cbf200__P._tn wrap) {
    m_Enumerator = enumerator;
    this.Wrap = wrap;
  }

  protected object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    return null;
  }

  /// <summary>
  /// A non-null element that is neither FilePassthroughRule nor _Hk makes the cast inside Wrap
  /// throw.
  /// </summary>
  public FilePassthroughRule Current {
    get {
      return (FilePassthroughRule)WrapHelper(m_Enumerator.Current);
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

  /// <summary>
  /// Forwards to the inner enumerator, which decides whether resetting is supported.
  /// </summary>
  public void Reset() {
    m_Enumerator.Reset();
  }

  /// <summary>
  /// Only clears the field; the wrapped enumerator is left for the garbage collector.
  /// </summary>
  public void Dispose() {
    m_Enumerator = null;
  }

}
}
