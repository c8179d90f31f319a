/*
 * Converts Windows paths between short (8.3) and long form through the native GetShortPathName and
 * GetLongPathName calls, storing converted paths in two concurrent dictionaries keyed by the
 * lowercased input, so inputs differing only in case share an entry. Both methods follow the Win32
 * two-call pattern: a first call reports the needed buffer size, a second fills a buffer of that
 * size. On failure each logs the last Win32 error, but they fall back differently: GetLongPath
 * returns its input, GetShortPath returns an empty string.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using ZenroRio.Util.Native;

namespace ZenroRio.Util
{
    public static class FsPath
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly ConcurrentDictionary<string, string> ShortCache =
            new ConcurrentDictionary<string, string>();

        private static readonly ConcurrentDictionary<string, string> LongCache =
            new ConcurrentDictionary<string, string>();

        //https://docs.microsoft.com/en-us/windows/win32/api/fileapi/nf-fileapi-getlongpathnamea
        public static string GetLongPath(string shortPath)
        {
            // Null or empty input returns an empty string without calling the native API.
            if (string.IsNullOrEmpty(shortPath)) return string.Empty;

            string key = shortPath.ToLower();

            if (LongCache.ContainsKey(key))
                return LongCache[key];

            int length = 0;
            var longBuffer = new StringBuilder(length);
            // With a zero-size buffer the call only reports the required size, including the
            // terminating null; zero here means failure rather than a size.
            length = NativeMethods.GetLongPathName(shortPath, longBuffer, length);

            if (length == 0)
            {
                Logger.Error("Error getting long path name for path: " + shortPath + ". Error: " +
                             Marshal.GetLastWin32Error());
                // Falling back to the unchanged input lets callers keep working with the short
                // form.
                return shortPath;
            }

            longBuffer = new StringBuilder(length);
            // With a buffer of the reported size the call copies the path and returns its length
            // without the terminating null.
            length = NativeMethods.GetLongPathName(shortPath, longBuffer, length);

            if (length == 0)
            {
                Logger.Error("Error getting long path name for path after resize: " + shortPath + ". Error: " +
                             Marshal.GetLastWin32Error());
                return shortPath;
            }

            // Only a successful second call is stored, so failed lookups are retried on the next
            // request.
            LongCache[key] = longBuffer.ToString();

            return LongCache[key];
        }

        //https://docs.microsoft.com/en-us/windows/win32/api/fileapi/nf-fileapi-getshortpathnamea
        public static string GetShortPath(string longPath)
        {
            if (string.IsNullOrEmpty(longPath)) return string.Empty;

            string key = longPath.ToLower();

            if (ShortCache.ContainsKey(key))
                return ShortCache[key];

            uint length = (uint) longPath.Length;
            var shortBuffer = new StringBuilder(longPath.Length);
            // The first buffer is sized to the input length; if that is too small the call returns
            // the required size instead of filling the buffer.
            length = NativeMethods.GetShortPathName(longPath, shortBuffer, length);

            if (length == 0)
            {
                Logger.Error("Unexpected error getting short path for path: " + longPath + ". Error: " +
                             Marshal.GetLastWin32Error());
                // Unlike GetLongPath, failure returns an empty string, not the input.
                return string.Empty;
            }

            //found path no need for resize
            if (length <= shortBuffer.Length)
            {
                // The path fit in the first buffer, so no resize is needed.
                return shortBuffer.ToString();
            }

            //resize buffer and try again
            shortBuffer = new StringBuilder((int) length);
            // The retry uses the size reported by the first call.
            length = NativeMethods.GetShortPathName(longPath, shortBuffer, length);

            if (length != 0)
            {
                ShortCache[key] = shortBuffer.ToString();
                return ShortCache[key];
            }

            Logger.Error("Unexpected error getting short path for path after buffer correction: " + longPath +
                         ". Error: " + Marshal.GetLastWin32Error());
            return string.Empty;
        }
    }
}
