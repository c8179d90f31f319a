/*
 * Owns one block of unmanaged memory and frees it with the routine matching how it was allocated,
 * either on Dispose or, if that is skipped, from the finalizer. It converts implicitly to IntPtr
 * so it can be passed straight to marshaling calls.
 */
using System;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    internal sealed class UnmanagedPointer : IDisposable
    {
        private IntPtr m_ptr;
        private AllocMethod m_meth;

        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }

        ~UnmanagedPointer()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                if (m_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (m_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }
                // Zeroing the field makes a second Dispose do nothing, and the implicit conversion
                // then yields IntPtr.Zero.
                m_ptr = IntPtr.Zero;
            }
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr.m_ptr;
        }

        #endregion
    }
}
