/*
 * Chooses between two layouts of the "scriptstart_printers" section by matching its field-name
 * line exactly, parses the records with the nested reader for that layout, and stores the list as
 * Configuration.Printers. The outer Parse tries PrinterReaderPre57 first and falls back to
 * PrinterReader57 only when the eight-field line is absent. Both nested readers receive the same
 * ConfigFileLines and Configuration. The layouts differ only in the process_action_post_login
 * column.
 */
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class PrinterReader : ModuleReaderBase
    {
        public PrinterReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// Always returns a non-null list: when neither field line is present, or the chosen reader
        /// returns null, an empty list takes its place.
        /// </summary>
        public System.Collections.Generic.List<Client.Common.Model.Printer> Parse()
        {
            System.Collections.Generic.List<Client.Common.Model.Printer> result = null;

            // Only one nested reader's Parse ever runs, picked by which FieldLine the section
            // contains.
            var pre57 = new PrinterReaderPre57(ConfigFileLines, Configuration);
            if (pre57.IsCorrectVersion())
                result = pre57.Parse();
            else
            {
                // Reached only when the section has no line equal to the eight-field FieldLine.
                var r57 = new PrinterReader57(ConfigFileLines, Configuration);
                if (r57.IsCorrectVersion())
                    result = r57.Parse();
            }

            if (result == null)
                result = new System.Collections.Generic.List<Client.Common.Model.Printer>();

            // Set here regardless of what the nested Parse did, so after this call Printers holds
            // exactly the returned list.
            Configuration.Printers = result;

            return result;
        }

        /// <summary>
        /// Handles the nine-field layout, where process_action_post_login sits at index 2 between
        /// printer_action and printer_unc.
        /// </summary>
        internal class PrinterReader57 : ModuleReaderSimpleBase<Client.Common.Model.Printer>
        {
            /// <summary>
            /// Matched by exact string equality, so a difference in spacing, quoting or column
            /// order makes IsCorrectVersion return false.
            /// </summary>
            private const string FieldLine =
                "$scriptstart_printers_field = \"filter_id\", \"printer_action\", \"process_action_post_login\", \"printer_unc\", \"capture_port\", \"point_and_print\", \"printer_default\", \"printer_default_override\", \"printer_capture_override\"";

            public PrinterReader57(string[] configFileLines, Client.Common.Model.Configuration configuration)
                : base("scriptstart_printers", 9, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                // Linq Contains over the section's lines is true only if one line equals FieldLine
                // character for character.
                return SectionLines.Contains(FieldLine);
            }

            protected override Client.Common.Model.Printer ArrayToObject(string[] array)
            {
                var p = new Client.Common.Model.Printer();

                // Indices follow FieldLine: 0 filter_id, 1 printer_action, 2
                // process_action_post_login, 3 printer_unc to SharedPrinter, 4 capture_port to
                // Port, 5 point_and_print to AutoAdd, and 8 printer_capture_override to
                // DoNotCapturePortIfLocalIsOnPort.
                int c = -1;
                p.Filter = GetFilter(array[++c]);
                p.Action = GetEnum<Client.Common.Model.PrinterActionType>(array[++c]);
                p.ProcessActionPostLogin = GetBool(array[++c]);
                p.SharedPrinter = array[++c];
                p.Port = GetEnum<Client.Common.Model.PrinterPortType>(array[++c]);
                p.AutoAdd = GetBool(array[++c]);
                p.SetAsDefault = GetBool(array[++c]);
                p.DoNotDefaultIfLocalIsDefault = GetBool(array[++c]);
                p.DoNotCapturePortIfLocalIsOnPort = GetBool(array[++c]);

                return p;
            }

            protected override void AddToConfig(System.Collections.Generic.List<Client.Common.Model.Printer> items)
            {
                Configuration.Printers = items;
            }
        }

        /// <summary>
        /// Handles the eight-field layout, which has no process_action_post_login column, so
        /// everything after printer_action sits one index lower than in PrinterReader57.
        /// </summary>
        internal class PrinterReaderPre57 : ModuleReaderSimpleBase<Client.Common.Model.Printer>
        {
            private const string FieldLine =
                "$scriptstart_printers_field = \"filter_id\", \"printer_action\", \"printer_unc\", \"capture_port\", \"point_and_print\", \"printer_default\", \"printer_default_override\", \"printer_capture_override\"";

            public PrinterReaderPre57(string[] configFileLines, Client.Common.Model.Configuration configuration)
                : base("scriptstart_printers", 8, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine);
            }

            protected override Client.Common.Model.Printer ArrayToObject(string[] array)
            {
                var p = new Client.Common.Model.Printer();

                int c = -1;
                p.Filter = GetFilter(array[++c]);
                p.Action = GetEnum<Client.Common.Model.PrinterActionType>(array[++c]);
                // Set without advancing c, so printer_unc is still read from index 2. Consuming an
                // entry here would shift every later field by one and read past the eighth entry.
                p.ProcessActionPostLogin = false;
                p.SharedPrinter = array[++c];
                p.Port = GetEnum<Client.Common.Model.PrinterPortType>(array[++c]);
                p.AutoAdd = GetBool(array[++c]);
                p.SetAsDefault = GetBool(array[++c]);
                p.DoNotDefaultIfLocalIsDefault = GetBool(array[++c]);
                p.DoNotCapturePortIfLocalIsOnPort = GetBool(array[++c]);

                return p;
            }

            protected override void AddToConfig(System.Collections.Generic.List<Client.Common.Model.Printer> items)
            {
                Configuration.Printers = items;
            }
        }
    }
}
