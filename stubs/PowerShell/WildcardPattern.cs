// Stand-in for System.Management.Automation.WildcardPattern and WildcardOptions (PowerShell's
// wildcard matching): '*' any run of characters, '?' one character, [abc] / [a-z] one of a set,
// '`' escapes the next character; the whole text must match.
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management.Automation
{
    [Flags]
    public enum WildcardOptions
    {
        None = 0,
        Compiled = 1,
        IgnoreCase = 2,
        CultureInvariant = 4
    }

    public sealed class WildcardPattern
    {
        private readonly Regex _regex;

        public WildcardPattern(string pattern, WildcardOptions options)
        {
            // A null pattern throws NullReferenceException here; PowerShell's constructor throws
            // ArgumentNullException.
            var regex = new StringBuilder("^");
            for (var i = 0; i < pattern.Length; i++)
            {
                var c = pattern[i];
                if (c == '`' && i + 1 < pattern.Length) regex.Append(Regex.Escape(pattern[++i].ToString()));
                else if (c == '*') regex.Append(".*");
                else if (c == '?') regex.Append('.');
                else if (c == '[' && pattern.IndexOf(']', i + 1) > i + 1)
                {
                    var end = pattern.IndexOf(']', i + 1);
                    regex.Append('[').Append(pattern.Substring(i + 1, end - i - 1).Replace("\\", "\\\\")).Append(']');
                    i = end;
                }
                else regex.Append(Regex.Escape(c.ToString()));
            }
            regex.Append('$');

            var regexOptions = RegexOptions.Singleline;
            if ((options & WildcardOptions.IgnoreCase) != 0) regexOptions |= RegexOptions.IgnoreCase;
            if ((options & WildcardOptions.CultureInvariant) != 0) regexOptions |= RegexOptions.CultureInvariant;
            if ((options & WildcardOptions.Compiled) != 0) regexOptions |= RegexOptions.Compiled;
            _regex = new Regex(regex.ToString(), regexOptions);
        }

        public bool IsMatch(string input)
        {
            return input != null && _regex.IsMatch(input);
        }
    }
}
