/*
 * Reads environment-variable records from the scriptstart_vars section into
 * Configuration.EnvironmentVariables. Parse checks two field layouts: four columns including a
 * variable type, and three columns without one. It does this by looking for each layout's exact
 * header line among all configuration lines. The matching nested reader then maps each record's
 * array through ArrayToObject, and Parse always leaves a non-null list on Configuration and
 * returns it.
 */
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class EnvironmentVariableReader : ModuleReaderBase
    {
        public EnvironmentVariableReader(string[] configFileLines, Configuration configuration)
            : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// Both readers are checked in turn with no else branch, so if both headers were present
        /// the three-column result would replace the four-column one.
        /// </summary>
        public List<EnvironmentVariable> Parse()
        {
            List<EnvironmentVariable> environmentVariables = null;

            EnvironmentVariableReader651 environmentVariableReader651 = new EnvironmentVariableReader651(ConfigFileLines, Configuration);
            if (environmentVariableReader651.IsCorrectVersion())
            {
                environmentVariables = environmentVariableReader651.Parse();
            }

            EnvironmentVariableReaderPre651 environmentVariableReaderPre651 = new EnvironmentVariableReaderPre651(ConfigFileLines, Configuration);
            if (environmentVariableReaderPre651.IsCorrectVersion())
            {
                environmentVariables = environmentVariableReaderPre651.Parse();
            }

            // With no matching header the list is still null here, so an empty list is stored and
            // returned instead.
            if (environmentVariables == null)
            {
                environmentVariables = new List<EnvironmentVariable>();
            }
            Configuration.EnvironmentVariables = environmentVariables;

            return environmentVariables;
        }

        internal class EnvironmentVariableReader651 : ModuleReaderSimpleBase<EnvironmentVariable>
        {
            #region Fields
            private const string FieldLine = "$scriptstart_vars_field = \"filter_id\", \"variable\", \"value\", \"variable_type\"";
            #endregion

            public EnvironmentVariableReader651(string[] configFileLines, Configuration configuration)
                : base("scriptstart_vars", 4, configFileLines, configuration)
            { }

            /// <summary>
            /// Searches the whole ConfigFileLines array rather than SectionLines. Because Linq
            /// Contains on a string array compares whole elements, a line must equal FieldLine
            /// exactly.
            /// </summary>
            public override bool IsCorrectVersion()
            {
                return ConfigFileLines.Contains(FieldLine);
            }

            /// <summary>
            /// Reads indices 0 to 3 in header order; the variable_type column goes through GetEnum
            /// into EnvironmentVariableType.
            /// </summary>
            protected override EnvironmentVariable ArrayToObject(string[] array)
            {
                EnvironmentVariable environmentVariable = new EnvironmentVariable();

                int x = -1;
                environmentVariable.Filter = GetFilter(array[++x]);
                environmentVariable.Variable = array[++x];
                environmentVariable.Value = array[++x];
                environmentVariable.VariableType = GetEnum<EnvironmentVariableType>(array[++x]);

                return environmentVariable;
            }

            /// <summary>
            /// Replaces Configuration.EnvironmentVariables with the given list rather than adding
            /// to it.
            /// </summary>
            protected override void AddToConfig(List<EnvironmentVariable> items)
            {
                Configuration.EnvironmentVariables = items;
            }
        }

        internal class EnvironmentVariableReaderPre651 : ModuleReaderSimpleBase<EnvironmentVariable>
        {
            #region Fields
            private const string FieldLine = "$scriptstart_vars_field = \"filter_id\", \"variable\", \"value\"";
            #endregion

            public EnvironmentVariableReaderPre651(string[] configFileLines, Configuration configuration)
                : base("scriptstart_vars", 3, configFileLines, configuration)
            { }

            /// <summary>
            /// The three-column header is a prefix of the four-column one. Contains still needs an
            /// equal element, so a four-column header line does not satisfy this check.
            /// </summary>
            public override bool IsCorrectVersion()
            {
                return ConfigFileLines.Contains(FieldLine);
            }

            /// <summary>
            /// Only three columns exist, so indices 0 to 2 are read and VariableType has no source
            /// column.
            /// </summary>
            protected override EnvironmentVariable ArrayToObject(string[] array)
            {
                EnvironmentVariable environmentVariable = new EnvironmentVariable();

                int x = -1;
                environmentVariable.Filter = GetFilter(array[++x]);
                environmentVariable.Variable = array[++x];
                environmentVariable.Value = array[++x];
                // Every record read with this layout becomes a user variable, since the file gives
                // no type.
                environmentVariable.VariableType = EnvironmentVariableType.User;

                return environmentVariable;
            }

            protected override void AddToConfig(List<EnvironmentVariable> items)
            {
                Configuration.EnvironmentVariables = items;
            }
        }
    }
}
