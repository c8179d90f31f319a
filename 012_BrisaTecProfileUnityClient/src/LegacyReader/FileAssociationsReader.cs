/*
 * Maps scriptstart_file_assoc records to FileAssociation objects, and AddToConfig replaces the
 * configuration's FileAssociations with them.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    class FileAssociationsReader : ModuleReaderSimpleBase<FileAssociation>
    {
        public FileAssociationsReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_file_assoc", 4, configFileLines, configuration)
        {

        }

        protected override FileAssociation ArrayToObject(string[] array)
        {
            FileAssociation fileAssociation = new FileAssociation();
            var i = -1;
            // Only the first column is converted; extension, executable and command-line options
            // are kept as raw strings in that order, which is four reads, matching the count of 4
            // given to the base.
            fileAssociation.Filter = GetFilter(array[++i]);
            fileAssociation.Extension = array[++i];
            fileAssociation.Executable = array[++i];
            fileAssociation.CommandLineOptions = array[++i];

            return fileAssociation;
        }

        protected override void AddToConfig(List<FileAssociation> items)
        {
            Configuration.FileAssociations = items;
        }
    }
}
