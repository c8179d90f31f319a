// Stand-in for CommandLineParser 1.9's Parser: ParseArguments(args, options) fills the [Option]
// properties of options from "-s value", "--sid value", "--sid=value" and bool switches; words that
// are no option (such as the program path) are passed over. An unknown option, a missing value, a
// value of the wrong type or a missing required option fails the parse and is recorded in the
// [ParserState] property and writes the [HelpOption] text (which reports them); "--help" writes
// that text and fails the parse too.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    public class Parser
    {
        public static readonly Parser Default = new Parser(Console.Error);

        private readonly TextWriter _helpWriter;

        public Parser(TextWriter helpWriter)
        {
            _helpWriter = helpWriter;
        }

        public bool ParseArguments(string[] args, object options)
        {
            var properties = options.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var state = new ParserState();
            var found = new System.Collections.Generic.HashSet<PropertyInfo>();
            var help = options.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<HelpOptionAttribute>() != null);

            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (!arg.StartsWith("-") || arg == "-")
                {
                    continue;
                }

                string name = arg.StartsWith("--") ? arg.Substring(2) : arg.Substring(1);
                string value = null;
                int equals = name.IndexOf('=');
                if (arg.StartsWith("--") && equals >= 0)
                {
                    value = name.Substring(equals + 1);
                    name = name.Substring(0, equals);
                }

                if (help != null && arg.StartsWith("--") && name == help.GetCustomAttribute<HelpOptionAttribute>().LongName)
                {
                    _helpWriter?.WriteLine(help.Invoke(options, null));
                    return false;
                }

                var property = properties.FirstOrDefault(p =>
                {
                    var option = p.GetCustomAttribute<OptionAttribute>();
                    return option != null && (arg.StartsWith("--") ? option.LongName == name : name.Length == 1 && option.ShortName == name[0]);
                });

                if (property == null)
                {
                    state.Errors.Add(new ParsingError(arg, "Unknown option."));
                    continue;
                }

                found.Add(property);
                if (property.PropertyType == typeof(bool) && value == null)
                {
                    property.SetValue(options, true);
                    continue;
                }

                if (value == null)
                {
                    if (i + 1 >= args.Length)
                    {
                        state.Errors.Add(new ParsingError(arg, "The option needs a value."));
                        continue;
                    }
                    value = args[++i];
                }

                try
                {
                    property.SetValue(options, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
                }
                catch (Exception)
                {
                    state.Errors.Add(new ParsingError(arg, "The value '" + value + "' is not valid."));
                }
            }

            foreach (var property in properties.Where(p => p.GetCustomAttribute<OptionAttribute>()?.Required == true && !found.Contains(p)))
            {
                state.Errors.Add(new ParsingError(property.GetCustomAttribute<OptionAttribute>().LongName, "Required option is missing."));
            }

            if (state.Errors.Count == 0)
            {
                return true;
            }

            var stateProperty = properties.FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null);
            stateProperty?.SetValue(options, state);
            if (help != null)
            {
                _helpWriter?.WriteLine(help.Invoke(options, null));
            }
            return false;
        }
    }
}
