/*
 * Adapts an untyped enumerator over raw rule data into a typed FileReparseRule enumerator.
 * MoveNext and Reset pass straight through, while both Current properties run the item through the
 * wrap delegate supplied by the owning list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using callback.CBFSFilter;
using callback.CBFSFilter.Internal;

namespace callback.CBFSFilter
{
	/// <summary>
	/// Custom enumerator for component arrays
	/// </summary>
	public class FileReparseRuleEnumerator : IEnumerator<FileReparseRule>
    {
		private IEnumerator m_Enumerator;
		private WrapFunc Wrap;


		internal FileReparseRuleEnumerator(IEnumerator enumerator, WrapFunc wrap)
		{
			m_Enumerator = enumerator;
            Wrap = wrap;
		}


		protected object WrapHelper(object o)
		{
			// Null items stay null instead of reaching the delegate; otherwise the delegate runs
			// on every read of Current.
			return o == null ? null : Wrap(o);
		}


		public FileReparseRule Current
		{
			get 
			{ 
				return (FileReparseRule)WrapHelper(m_Enumerator.Current);
			}
		}


		object IEnumerator.Current
		{
			get 
			{ 
				return WrapHelper(m_Enumerator.Current);
			}
		}


		public bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}


		public void Reset()
		{
			m_Enumerator.Reset();
		}

        #region IDisposable implementation

        public void Dispose()
        {
            // Drops the reference to the underlying enumerator without calling anything on it;
            // this instance cannot be enumerated afterwards.
            m_Enumerator = null;

        }

        #endregion
    }
}
