/*
 * Maps each row of the "scriptstart_alias" section to a UserDefinedAlias and stores the list on
 * Configuration.UserDefinedAliases.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class UserDefinedAliasReader : ModuleReaderSimpleBase<UserDefinedAlias>
    {
        /// <summary>
        /// Nine equals the columns ArrayToObject consumes, from filter at index 0 to substring end
        /// at index 8.
        /// </summary>
        public UserDefinedAliasReader(string[] configFileLines, Configuration configuration) : base("scriptstart_alias", 9, configFileLines, configuration) { }

        /// <summary>
        /// The simple and advanced field columns, at indices 4 and 5, are both parsed on every row
        /// regardless of the alias type read at index 1.
        /// </summary>
        protected override UserDefinedAlias ArrayToObject(string[] array)
        {
            var obj = new UserDefinedAlias();

            var offset = -1;

            obj.Filter = GetFilter(array[++offset]);
            obj.AliasType = GetEnum<UserDefinedAliasType>(array[++offset]);
            obj.AliasName = array[++offset];
            obj.NameFormat = GetEnum<UserDefinedAliasNameFormatType>(array[++offset]);
            obj.SimpleAliasField = GetEnum<UserDefinedAliasSimpleFieldType>(array[++offset]);
            obj.AdvancedAliasField = GetEnum<UserDefinedAliasAdvancedFieldType>(array[++offset]);
            obj.SpecifySubstring = GetBool(array[++offset]);
            // The begin and end bounds go through GetInt32 whether or not SpecifySubstring is
            // true.
            obj.SubstringBegin = GetInt32(array[++offset]);
            obj.SubstringEnd = GetInt32(array[++offset]);

            return obj;
        }

        protected override void AddToConfig(System.Collections.Generic.List<UserDefinedAlias> items)
        {
            Configuration.UserDefinedAliases = items;
        }
    }
}
