// Stand-in for the Cbfilter component of the file-filter library (020) and the kernel filter driver
// with its native library behind it, which are not here. Only the members its callers use. Rules
// are kept in memory; the driver's side, a process reading, sizing or listing a file, is the static
// ReadFile, GetFileSize and EnumerateDirectory below, which raise the events of every started filter
// that has a matching rule for that kind of request, then do the plain file-system work for the
// requests no handler completed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace callback.CBFSFilter
{
    public class Cbfilter : System.ComponentModel.Component
    {
        private const int ERROR_HANDLE_EOF = 38;

        /// <summary>Filters started and not yet disposed: the ones the driver hands requests to.</summary>
        private static readonly List<Cbfilter> Started = new List<Cbfilter>();

        private readonly Dictionary<string, string> _config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Rule> _rules = new List<Rule>();

        public string RuntimeLicense { get; set; } = "";

        public bool ProcessCachedIORequests { get; set; }

        private string _productGuid;

        public delegate void OnBeforeReadFileHandler(object sender, CbfilterBeforeReadFileEventArgs e);
        public event OnBeforeReadFileHandler OnBeforeReadFile;

        public delegate void OnAfterGetFileSizesHandler(object sender, CbfilterAfterGetFileSizesEventArgs e);
        public event OnAfterGetFileSizesHandler OnAfterGetFileSizes;

        public delegate void OnAfterEnumerateDirectoryHandler(object sender, CbfilterAfterEnumerateDirectoryEventArgs e);
        public event OnAfterEnumerateDirectoryHandler OnAfterEnumerateDirectory;

        public void Initialize(string productGUID)
        {
            _productGuid = productGUID;
        }

        /// <summary>"Name=Value" sets a setting and returns ""; "Name" returns its value.</summary>
        public string Config(string configurationString)
        {
            var i = configurationString.IndexOf('=');
            if (i < 0)
            {
                return _config.TryGetValue(configurationString.Trim(), out var value) ? value : "";
            }

            _config[configurationString.Substring(0, i).Trim()] = configurationString.Substring(i + 1).Trim();
            return "";
        }

        public void StartFilter(int timeout)
        {
            lock (Started)
            {
                if (!Started.Contains(this)) Started.Add(this);
            }
        }

        /// <summary>Adds a rule, or adds the flags to the rule that has the same mask.</summary>
        public bool AddFilterRule(string mask, int accessFlags, long controlFlags, long notifyFlags)
        {
            lock (_rules)
            {
                var rule = _rules.FirstOrDefault(r => r.Mask.Equals(mask, StringComparison.OrdinalIgnoreCase));
                if (rule == null)
                {
                    _rules.Add(rule = new Rule(mask));
                }

                rule.Access |= accessFlags;
                rule.Control |= controlFlags;
                rule.Notify |= notifyFlags;
                return true;
            }
        }

        /// <summary>Takes the flags off the rule with this mask (-1: all), dropping it when none are left;
        /// false when no rule has this mask.</summary>
        public bool DeleteFilterRule(string mask, int accessFlags, long controlFlags, long notifyFlags)
        {
            lock (_rules)
            {
                var rule = _rules.FirstOrDefault(r => r.Mask.Equals(mask, StringComparison.OrdinalIgnoreCase));
                if (rule == null)
                {
                    return false;
                }

                rule.Access &= ~accessFlags;
                rule.Control &= ~controlFlags;
                rule.Notify &= ~notifyFlags;
                if (rule.Access == 0 && rule.Control == 0 && rule.Notify == 0)
                {
                    _rules.Remove(rule);
                }

                return true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (Started)
            {
                Started.Remove(this);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A read of bytesToRead bytes at position of fileName into buffer. A handler that clears
        /// ProcessRequest completes the read from the buffer it filled (ResultCode 38 is end of file);
        /// otherwise the file itself is read. Returns the bytes read.
        /// </summary>
        public static int ReadFile(string fileName, long position, byte[] buffer, int bytesToRead)
        {
            foreach (var filter in Filters(fileName, Constants.FS_CE_BEFORE_READ))
            {
                var handler = filter.OnBeforeReadFile;
                if (handler == null) continue;

                var native = Marshal.AllocHGlobal(buffer.Length);
                try
                {
                    Marshal.Copy(new byte[buffer.Length], 0, native, buffer.Length);
                    var e = new CbfilterBeforeReadFileEventArgs
                    {
                        _FileName = fileName, _Position = position, _Buffer = native, _BufferLength = buffer.Length,
                        _BytesToRead = bytesToRead, _ProcessRequest = true
                    };
                    handler(filter, e);
                    if (e._ProcessRequest) continue;

                    if (e._ResultCode == ERROR_HANDLE_EOF) return 0;
                    if (e._ResultCode != 0) throw new IOException($"Read of {fileName} failed with code {e._ResultCode}.", e._ResultCode);

                    Marshal.Copy(native, buffer, 0, e._BytesToRead);
                    return e._BytesToRead;
                }
                finally
                {
                    Marshal.FreeHGlobal(native);
                }
            }

            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(position, SeekOrigin.Begin);
                return stream.Read(buffer, 0, bytesToRead);
            }
        }

        /// <summary>The end of file of fileName, as the filters with a size rule report it.</summary>
        public static long GetFileSize(string fileName)
        {
            var size = new FileInfo(fileName).Length;
            foreach (var filter in Filters(fileName, Constants.FS_CE_AFTER_GET_SIZES))
            {
                var e = new CbfilterAfterGetFileSizesEventArgs { _FileName = fileName, _Size = size, _AllocationSize = size };
                filter.OnAfterGetFileSizes?.Invoke(filter, e);
                size = e._Size;
            }

            return size;
        }

        /// <summary>The entries of directoryName with their sizes, as the filters with an enumeration rule
        /// report them.</summary>
        public static IDictionary<string, long> EnumerateDirectory(string directoryName)
        {
            var entries = new SortedDictionary<string, long>();
            foreach (var path in Directory.EnumerateFileSystemEntries(directoryName))
            {
                var name = Path.GetFileName(path);
                var size = File.Exists(path) ? new FileInfo(path).Length : 0;
                foreach (var filter in Filters(path, Constants.FS_CE_AFTER_ENUMERATE_DIRECTORY))
                {
                    var e = new CbfilterAfterEnumerateDirectoryEventArgs { _DirectoryName = directoryName, _FileName = name, _Size = size, _AllocationSize = size };
                    filter.OnAfterEnumerateDirectory?.Invoke(filter, e);
                    size = e._Size;
                }

                entries[name] = size;
            }

            return entries;
        }

        private static List<Cbfilter> Filters(string path, long controlFlag)
        {
            lock (Started)
            {
                return Started.Where(f => f.HasRule(path, controlFlag)).ToList();
            }
        }

        private bool HasRule(string path, long controlFlag)
        {
            lock (_rules)
            {
                return _rules.Any(r => (r.Control & controlFlag) != 0 && r.Matches(path));
            }
        }

        private class Rule
        {
            public Rule(string mask)
            {
                Mask = mask;
                // Windows masks: '\' or '/' between names, '*' and '?' wildcards, case ignored.
                _pattern = new Regex("^" + Regex.Escape(Normalize(mask)).Replace("\\*", ".*").Replace("\\?", ".") + "$",
                    RegexOptions.IgnoreCase);
            }

            private readonly Regex _pattern;
            public string Mask { get; }
            public int Access { get; set; }
            public long Control { get; set; }
            public long Notify { get; set; }

            public bool Matches(string path) => _pattern.IsMatch(Normalize(path));

            private static string Normalize(string path) => path.Replace('\\', '/');
        }
    }
}
