using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    /// <summary>
    /// Registry data as .reg text ("Windows Registry Editor Version 5.00"): exports read the
    /// registry through the LBR V2 reader, imports go through reg.exe.
    /// </summary>
    internal class RegFileManager : IRegFileManager
    {
        private const string Header = "Windows Registry Editor Version 5.00";
        private readonly ICommandLineManager _commandLineManager;
        private readonly IHashManager _hashManager;
        private readonly ILbrV2FileManager _lbrV2FileManager;
        private readonly ILogManager _logManager;

        public RegFileManager(ICommandLineManager commandLineManager, IHashManager hashManager, ILbrV2FileManager lbrV2FileManager, ILogManager logManager)
        {
            _commandLineManager = commandLineManager;
            _hashManager = hashManager;
            _lbrV2FileManager = lbrV2FileManager;
            _logManager = logManager;
        }

        [Log]
        public virtual void Import(string file)
        {
            // The quotes keep a path with spaces as one reg.exe argument; any nonzero exit code
            // becomes an exception.
            var exitCode = _commandLineManager.Run("reg.exe", $"import \"{file}\"");
            if (exitCode != 0)
                throw new Exception($"reg.exe import {file} failed with exit code {exitCode}");
        }

        [Log]
        public virtual bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude,
            IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, string file, out string hash)
        {
            // Exporting to memory first means the file is created only when something matched; a
            // false result leaves any existing file untouched.
            using (var stream = new MemoryStream())
            {
                if (!Export(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude, stream, out hash))
                    return false;
                File.WriteAllBytes(file, stream.ToArray());
                return true;
            }
        }

        /// <summary>False, with a null hash and nothing written, when nothing matched.</summary>
        [Log]
        public virtual bool Export(IEnumerable<string> treesToInclude, IEnumerable<string> keysToInclude, IEnumerable<string> valuesToInclude,
            IEnumerable<string> treesToExclude, IEnumerable<string> keysToExclude, IEnumerable<string> valuesToExclude, Stream stream, out string hash)
        {
            hash = null;
            // The V2 export goes to a temp file, which is read back, converted to V1 key values
            // and rendered as text; finally deletes it on every path, including a false return.
            var lbrFile = Path.GetTempFileName();
            try
            {
                if (!_lbrV2FileManager.Export(treesToInclude, keysToInclude, valuesToInclude, treesToExclude, keysToExclude, valuesToExclude, lbrFile, out _))
                    return false;
                // The UTF-16 byte order mark goes in front so FormatOf in RegistryFileManager
                // recognises the text by its leading FF FE bytes.
                var bytes = Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(ToText(_lbrV2FileManager.Convert(_lbrV2FileManager.List(lbrFile))))).ToArray();
                stream.Write(bytes, 0, bytes.Length);
                // The hash covers exactly the bytes written to the stream, byte order mark
                // included.
                using (var hashed = new MemoryStream(bytes))
                    hash = _hashManager.HashFile(hashed);
                return true;
            }
            finally
            {
                File.Delete(lbrFile);
            }
        }

        [Log]
        public virtual void List(string file, bool abbreviate, StreamWriter outStreamWriter)
        {
            // File.ReadAllLines honours the byte order mark, so UTF-16 text is decoded correctly.
            foreach (var keyValue in Parse(File.ReadAllLines(file)))
            {
                if (keyValue.IsKey)
                {
                    outStreamWriter.WriteLine(keyValue.KeyName);
                    continue;
                }
                var value = keyValue.Value;
                LbrCommon.ListRegistryValue(keyValue.ValueName, ref value, keyValue.RegistryValueType, (uint)keyValue.RegistryValueType, abbreviate, outStreamWriter);
                // A blank line separates one listed value from the next.
                outStreamWriter.WriteLine("");
            }
        }

        [Log]
        public virtual void Write(List<LbrV1KeyValue> registryBinaryValues, string file)
        {
            File.WriteAllText(file, ToText(registryBinaryValues), Encoding.Unicode);
        }

        /// <summary>
        /// Values must arrive grouped by key: a [key] header is written whenever KeyName changes,
        /// so a key that comes back later gets a second section. A dword with fewer than four bytes
        /// makes BitConverter throw.
        /// </summary>
        private static string ToText(List<LbrV1KeyValue> keyValues)
        {
            var text = new StringBuilder(Header + "\r\n");
            string currentKey = null;
            foreach (var keyValue in keyValues)
            {
                if (keyValue.KeyName != currentKey)
                {
                    currentKey = keyValue.KeyName;
                    text.Append("\r\n[").Append(currentKey).Append("]\r\n");
                }
                if (keyValue.IsKey)
                    continue;
                text.Append(string.IsNullOrEmpty(keyValue.ValueName) ? "@" : Quote(keyValue.ValueName)).Append('=');
                var value = keyValue.Value ?? new byte[0];
                switch (keyValue.RegistryValueType)
                {
                    case RegistryValueType.RegSz:
                        // The stored string carries its terminating null; it is trimmed here and
                        // Parse appends one back.
                        text.Append(Quote(Encoding.Unicode.GetString(value).TrimEnd('\0')));
                        break;
                    case RegistryValueType.RegDword:
                        // Eight lowercase digits, so 16 gives dword:00000010.
                        text.Append("dword:").Append(BitConverter.ToUInt32(value, 0).ToString("x8"));
                        break;
                    case RegistryValueType.RegBinary:
                        text.Append("hex:").Append(Hex(value));
                        break;
                    default:
                        // The type number is written in lowercase hex, so type 7 with bytes 41 00
                        // gives hex(7):41,00.
                        text.Append("hex(").Append(((int)keyValue.RegistryValueType).ToString("x")).Append("):").Append(Hex(value));
                        break;
                }
                text.Append("\r\n");
            }
            return text.ToString();
        }

        /// <summary>
        /// Lines ending in a backslash are joined with the next before parsing. Blank lines, the
        /// header and anything before the first [key] are skipped; each [key] adds an IsKey entry.
        /// </summary>
        private static List<LbrV1KeyValue> Parse(string[] lines)
        {
            var result = new List<LbrV1KeyValue>();
            string key = null;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                // The next line is trimmed before joining, so "hex:01,\" followed by "  02"
                // becomes "hex:01,02".
                while (line.EndsWith("\\") && i + 1 < lines.Length)
                    line = line.Substring(0, line.Length - 1) + lines[++i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    key = line.Substring(1, line.Length - 2);
                    result.Add(new LbrV1KeyValue { IsKey = true, KeyName = key });
                    continue;
                }
                if (key == null || line.Length == 0 || line == Header)
                    continue;
                string name;
                int rest;
                if (line.StartsWith("@="))
                {
                    name = "";
                    rest = 2;
                }
                else
                {
                    // For "\"a\"=dword:1" the closing quote is at 2, so the data starts at 4, past
                    // the quote and the equals sign.
                    var end = EndOfQuoted(line, 0);
                    name = Unquote(line.Substring(0, end + 1));
                    rest = end + 2;
                }
                var data = line.Substring(rest);
                var keyValue = new LbrV1KeyValue { KeyName = key, ValueName = name };
                if (data.StartsWith("\""))
                {
                    keyValue.RegistryValueType = RegistryValueType.RegSz;
                    // The appended null restores the terminator that ToText trims.
                    keyValue.Value = Encoding.Unicode.GetBytes(Unquote(data) + "\0");
                }
                else if (data.StartsWith("dword:"))
                {
                    keyValue.RegistryValueType = RegistryValueType.RegDword;
                    // BitConverter uses machine byte order, which is little-endian on Windows.
                    keyValue.Value = BitConverter.GetBytes(uint.Parse(data.Substring(6), NumberStyles.HexNumber));
                }
                else if (data.StartsWith("hex:"))
                {
                    keyValue.RegistryValueType = RegistryValueType.RegBinary;
                    keyValue.Value = Bytes(data.Substring(4));
                }
                else if (data.StartsWith("hex("))
                {
                    var close = data.IndexOf(')');
                    // For "hex(7):00" close is 5, the type text is "7" and the data starts at 7,
                    // past the parenthesis and colon.
                    keyValue.RegistryValueType = (RegistryValueType)byte.Parse(data.Substring(4, close - 4), NumberStyles.HexNumber);
                    keyValue.Value = Bytes(data.Substring(close + 2));
                }
                else
                    throw new InvalidDataException("unexpected .reg value line: " + line);
                result.Add(keyValue);
            }
            return result;
        }

        private static string Hex(byte[] bytes) => string.Join(",", bytes.Select(b => b.ToString("x2")));

        /// <summary>
        /// Empty entries are dropped, so "hex:" gives an empty array and a trailing comma is
        /// ignored.
        /// </summary>
        private static byte[] Bytes(string hex) => hex.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(h => byte.Parse(h.Trim(), NumberStyles.HexNumber)).ToArray();

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; the other order would double the
        /// backslash added for each quote.
        /// </summary>
        private static string Quote(string text) => "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        private static string Unquote(string quoted) => quoted.Substring(1, quoted.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");

        private static int EndOfQuoted(string line, int start)
        {
            for (var i = start + 1; i < line.Length; i++)
            {
                // A backslash skips the character after it, so an escaped quote does not end the
                // name.
                if (line[i] == '\\')
                    i++;
                else if (line[i] == '"')
                    return i;
            }
            throw new InvalidDataException("unterminated quote: " + line);
        }
    }
}
