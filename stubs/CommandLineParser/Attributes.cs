// Stand-in for CommandLineParser 1.9's attributes: [Option], [ParserState] and [HelpOption].
using System;
using System.Collections.Generic;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public OptionAttribute(string longName)
        {
            LongName = longName;
        }

        public char? ShortName { get; }
        public string LongName { get; }
        public bool Required { get; set; }
        public string HelpText { get; set; }
    }

    /// <summary>Marks the IParserState property that the parser fills with the errors it found.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParserStateAttribute : Attribute
    {
    }

    /// <summary>Marks the method that returns the usage text; "--help" calls it.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : Attribute
    {
        public string LongName { get; set; } = "help";
    }

    public interface IParserState
    {
        IList<ParsingError> Errors { get; }
    }

    public class ParserState : IParserState
    {
        public IList<ParsingError> Errors { get; } = new List<ParsingError>();
    }

    public class ParsingError
    {
        public ParsingError(string option, string message)
        {
            Option = option;
            Message = message;
        }

        public string Option { get; }
        public string Message { get; }
    }
}
