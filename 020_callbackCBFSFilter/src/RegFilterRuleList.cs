/*
 * Presents an IList of RegFilterRuleData objects as a typed list of RegFilterRule wrappers. Items
 * are unwrapped to data objects on the way in and wrapped on the way out, so this class only ever
 * stores data objects or null. A read-only flag chosen at construction makes each mutating member
 * throw, and explicit interface members delegate to the public members so no path skips that
 * check. Clone builds a new list from per-rule clones and keeps the read-only flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using callback.CBFSFilter.Internal.Collections;
using callback.CBFSFilter.Internal;

namespace callback.CBFSFilter
{
	/// <summary>
    /// Represents a list of registry rules used in registry filtering.
	/// </summary>
	public sealed class RegFilterRuleList : ICloneable, IList<RegFilterRule>, IList
	{
		/// <summary>
		/// Contains data objects, so lookups and removals compare data objects, not wrapper
		/// instances.
		/// </summary>
		private IList m_List;
        /// <summary>
        /// Fixed at construction; while true, every mutating member throws NotSupportedException.
        /// </summary>
        private bool readOnly;

		internal RegFilterRuleList(IList list, bool readOnly)
		{
			m_List = list;
            this.readOnly = readOnly;
		}

		public void Add(RegFilterRule value)
		{
            if (readOnly)
                throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
        }

		public bool Contains(RegFilterRule value)
		{
			// Distinct wrappers of the same data object are treated as equal here, since only the
			// data object is compared.
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(RegFilterRule value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, RegFilterRule value)
		{
            if (readOnly)
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));
        }

		public bool Remove(RegFilterRule value)
		{
			if (readOnly)
                throw new NotSupportedException("Operation prohibited: list is read-only.");
			// Membership is tested first because IList.Remove returns nothing; the result reports
			// whether a matching item was present.
			bool contains = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return contains;
		}

		public void CopyTo(RegFilterRule[] array, int index)
		{
			IEnumerator enumerator = GetEnumerator();
			// The loop ends once the array fills: four items into a length-2 array at index 0 fill
			// slots 0 and 1 and skip the other two without an exception.
			while (enumerator.MoveNext() && index < array.Length) 
			{
				// Items from the typed enumerator are already wrappers, so WrapHelper hands them
				// back unchanged.
				array.SetValue(WrapHelper(enumerator.Current), index++);
			}
		}

		public IEnumerator<RegFilterRule> GetEnumerator()
		{
			// Every call starts a new enumeration over the inner list, wrapping each data object
			// when it is read.
			return new RegFilterRuleEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
		}

		public int Add(object value)
		{
			if (readOnly)
                throw new NotSupportedException("Operation prohibited: list is read-only.");
			return m_List.Add(UnwrapHelper(value));
		}

		public bool Contains(object value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(object value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, object value)
		{
            if (readOnly)
                throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		object IList.this[int index]
		{
			get 
			{ 
				// Same wrapping as the typed indexer, without a Synchronized lock.
				return WrapHelper(m_List[index]);
			}
			set 
			{ 
				if (readOnly)
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		public void Remove(object value)
		{
			if (readOnly)
                throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Remove(UnwrapHelper(value));
		}

		public void CopyTo(Array array, int index)
		{
			// Uses the inner list's enumerator directly, so each data object is wrapped once on
			// its way into the array.
			IEnumerator enumerator = m_List.GetEnumerator();
			while (enumerator.MoveNext() && index < array.Length) 
			{
				array.SetValue(WrapHelper(enumerator.Current), index++);
			}
		}

		// wrap/unwrap helpers

		private static object Wrap(object o)
		{
			// An existing wrapper passes through; otherwise the value must be a RegFilterRuleData,
			// or the cast throws InvalidCastException.
			return o is RegFilterRule ? o : new RegFilterRule((RegFilterRuleData)o);
		}


		private static object Unwrap(object o)
		{
			// Accepts a data object or a wrapper and returns the data object; any other type
			// throws InvalidCastException.
			return o is RegFilterRuleData ? o : ((RegFilterRule)o).Unwrap();
		}


		private object WrapHelper(object o)
		{
			return o == null ? null : Wrap(o);
		}


		private object UnwrapHelper(object o)
		{
			// Null is kept as null instead of being cast.
			return o == null ? null : Unwrap(o);
		}

        #region ICollection implementation

		#region IList implementation
        public int Count
        {
            // Synchronized locks on this list instance for as long as the getter runs.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
				return m_List.Count;
            }
        }

        void IList.Clear()
        {
            // Goes through the public Clear so the read-only check also holds via IList.
            Clear();
        }

        void ICollection<RegFilterRule>.Clear()
        {
            Clear();
        }

        int ICollection<RegFilterRule>.Count
        {
            get
            {
                return Count;
            }
        }

        int ICollection.Count
        {
            get
            {
                return Count;
            }
        }

        public bool IsSynchronized
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
				// Taken from the inner list, unrelated to the Synchronized attributes on this
				// class.
				return m_List.IsSynchronized;
            }
        }


        public Object SyncRoot
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
				// The inner list's SyncRoot, not this wrapper, is returned.
				return m_List.SyncRoot;
            }
        }

        public void AddRange(RegFilterRuleList coll)
        {
            foreach (RegFilterRule elem in coll)
            {
                // The element is cloned and the clone is added, so this list gets the clone's data
                // object; a read-only target throws on the first Add, before any item is added.
                this.Add((RegFilterRule)elem.Clone());
            }
        }

        public void Clear()
        {
            if (readOnly)
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Clear();
        }

        public bool IsFixedSize
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Reports the inner list; IsReadOnly reports only the constructor flag.
                return m_List.IsFixedSize;
            }
        }

        public bool IsReadOnly
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return readOnly;
            }
        }


        bool ICollection<RegFilterRule>.IsReadOnly
        {
            get
            {
                return IsReadOnly;
            }
        }

        bool IList.IsReadOnly
        {
            get
            {
                return IsReadOnly;
            }
        }


        public void RemoveAt(int index)
        {
            if (readOnly)
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.RemoveAt(index);
        }


        void IList<RegFilterRule>.RemoveAt(int index)
        {
            RemoveAt(index);
        }


        void IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

		public RegFilterRule this[int index]
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			get 
			{ 
				// A new wrapper is built on every read, so repeated reads of one index return
				// different instances backed by the same data object.
				return (RegFilterRule)WrapHelper(m_List[index]);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set 
			{ 
				if (readOnly)
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

        #endregion // IList implementation

        #endregion // ICollection implementation

        #region IEnumerable implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Non-generic enumeration uses WrappingEnumerator with the same Wrap, so it also
            // yields wrappers.
            return new WrappingEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
        }
        #endregion // IEnumerable implementation

        #region ICloneable implementation
        public object Clone()
        {
            ObjectList arr = new ObjectList();
            for (Int32 i = 0; i < this.Count; i++)
            {
                // Reads a wrapper through the typed indexer, clones it, and keeps only the clone's
                // data object for the new inner list.
                arr.Add(UnwrapHelper(this[i].Clone()));
            }
            // The new list carries over the read-only flag.
            return new RegFilterRuleList(arr, this.readOnly);
        }
        #endregion // ICloneable implementation
	}
}
