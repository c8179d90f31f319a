/*
 * Converts a pointer to a native list of null-terminated strings into one managed string that
 * keeps the separators; a zero pointer gives an empty string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenroRio.Extensions
{
    public static class IntPtrExtension
    {
        public static string ToDoubleNull(this IntPtr inputPtr)
        {
            if (inputPtr == IntPtr.Zero)
            {
                return string.Empty;
            }
            
            var result = new StringBuilder();
            string currentString;
            long currentPointer = inputPtr.ToInt64();
            do
            {
                // Each string is read up to its null, then the pointer skips its UTF-16 bytes plus
                // the two-byte null, so after "ab" the next read starts 6 bytes later. An empty
                // string ends the loop and one more null is appended, so "ab" and "c" give
                // "ab\0c\0\0".
                currentString = Marshal.PtrToStringAuto(new IntPtr(currentPointer));

                if (string.IsNullOrEmpty(currentString))
                {
                    break;
                }

                result.Append(currentString + "\0");

                currentPointer += Encoding.Unicode.GetByteCount(currentString) + 2; //Count + the size of the null (UniChar)
            } while (!string.IsNullOrEmpty(currentString));
            result.Append("\0"); //Add the final double Null
            return result.ToString();
        }
    }
}
