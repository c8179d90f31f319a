/*
 * Looks up named command-line options in an argument array, trying each configured prefix in front
 * of each option name. For each prefix, a value is accepted in three shapes, tried in order:
 * joined with a colon (-out:dir), as the following argument (-out dir), or as a bare flag, which
 * yields "true". The first option name with any match wins, and one leading and one trailing quote
 * are stripped. Null means no prefix and name pair occurred in the arguments.
 */
using System;
using System.Linq;

namespace build_common
{
    public class ArgumentParser
    {
        private readonly string[] _args;
        private readonly StringComparison _comparisonType;
        private readonly string[] _prefixes;


        /// <summary>
        /// Stores the arrays as given and reuses them on every Parse call; the prefixes also
        /// decide, in the plain overload, when a following argument counts as another option.
        /// </summary>
        public ArgumentParser(string[] prefixes, string[] args, StringComparison comparisonType)
        {
            _prefixes = prefixes;
            _args = args;
            _comparisonType = comparisonType;
        }


        public string Parse(params string[] options)
        {
            return Parse(_prefixes, _args, _comparisonType, options);
        }

        /// <summary>
        /// With isBool true, a following argument is never taken as the value, so "-v file" yields
        /// "true". With isBool false, the next argument is taken even if it starts with a prefix.
        /// </summary>
        public string Parse(bool isBool, params string[] options)
        {
            return Parse(_prefixes, _args, _comparisonType, isBool, options);
        }


        private string Parse(string[] prefixes, string[] args, StringComparison comparisonType, params string[] options)
        {
            string ret = null;
            foreach (string option in options)
                if (option != null)
                {
                    // Options form the outer loop and prefixes the inner one, so Parse("o", "out")
                    // checks every prefix for o before any prefix for out.
                    string[] possibleOptions = prefixes.Select(x => x + option).ToArray();
                    foreach (string possibleOption in possibleOptions)
                    {
                        // Finds the first argument starting with prefix, name and colon; a bare
                        // "-out:" gives an empty string, which is not null and so still ends the
                        // search.
                        ret = args.SkipWhile(i => !i.StartsWith(possibleOption + ":", comparisonType)).FirstOrDefault();
                        ret = ret?.Substring((possibleOption + ":").Length, ret.Length - (possibleOption + ":").Length);
                        if (ret != null)
                            break;
                        ret = args.SkipWhile(i => !string.Equals(i, possibleOption, comparisonType)).Skip(1).FirstOrDefault();
                        // A next argument that starts with a prefix is treated as another option,
                        // so control falls through and the name is reported as a flag: args -v
                        // -out:x give "true" for v.
                        if (ret != null && !prefixes.Any(ret.StartsWith))
                            break;
                        ret = args.SkipWhile(i => !string.Equals(i, possibleOption, comparisonType)).FirstOrDefault();
                        if (ret != null)
                        {
                            ret = "true";
                            break;
                        }
                    }

                    // The leading and trailing quotes are checked independently, so a value of "a
                    // b" in quotes becomes a b, and a lone quote character becomes an empty
                    // string.
                    if (ret != null && ret.StartsWith("\""))
                        ret = ret.Substring(1);
                    if (ret != null && ret.EndsWith("\""))
                        ret = ret.Substring(0, ret.Length - 1);
                    if (ret != null)
                        return ret;
                }

            return null;
        }
        private string Parse(string[] prefixes, string[] args, StringComparison comparisonType, bool isBool, params string[] options)
        {
            string ret = null;
            foreach (string option in options)
                if (option != null)
                {
                    string[] possibleOptions = prefixes.Select(x => x + option).ToArray();
                    foreach (string possibleOption in possibleOptions)
                    {
                        ret = args.SkipWhile(i => !i.StartsWith(possibleOption + ":", comparisonType)).FirstOrDefault();
                        ret = ret?.Substring((possibleOption + ":").Length, ret.Length - (possibleOption + ":").Length);
                        if (ret != null)
                            break;
                        ret = args.SkipWhile(i => !string.Equals(i, possibleOption, comparisonType)).Skip(1).FirstOrDefault();
                        if (ret != null && !isBool)
                            break;
                        ret = args.SkipWhile(i => !string.Equals(i, possibleOption, comparisonType)).FirstOrDefault();
                        if (ret != null)
                        {
                            ret = "true";
                            break;
                        }
                    }

                    if (ret != null && ret.StartsWith("\""))
                        ret = ret.Substring(1);
                    if (ret != null && ret.EndsWith("\""))
                        ret = ret.Substring(0, ret.Length - 1);
                    if (ret != null)
                        return ret;
                }

            return null;
        }
    }
}
