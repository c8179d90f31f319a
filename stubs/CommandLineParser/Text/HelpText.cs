// Stand-in for CommandLineParser 1.9's CommandLine.Text.HelpText: the usage text built from the
// [Option] attributes, with the parse errors the [ParserState] property holds.
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    public class HelpText
    {
        private readonly StringBuilder _errors = new StringBuilder();
        private readonly StringBuilder _options = new StringBuilder();

        public static HelpText AutoBuild(object options, Action<HelpText> onError)
        {
            var help = new HelpText();
            foreach (var property in options.GetType().GetProperties())
            {
                var option = property.GetCustomAttribute<OptionAttribute>();
                if (option == null)
                {
                    continue;
                }
                var names = (option.ShortName.HasValue ? "-" + option.ShortName + ", " : "") + "--" + option.LongName;
                help._options.AppendLine("  " + names.PadRight(24) + (option.Required ? "Required. " : "") + option.HelpText);
            }
            onError?.Invoke(help);
            return help;
        }

        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            var stateProperty = options.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null);
            var state = stateProperty?.GetValue(options) as IParserState;
            if (state == null || state.Errors.Count == 0)
            {
                return;
            }
            current._errors.AppendLine("ERROR(S):");
            foreach (var error in state.Errors)
            {
                current._errors.AppendLine("  " + error.Option + ": " + error.Message);
            }
        }

        public override string ToString()
        {
            return _errors.ToString() + _options;
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
