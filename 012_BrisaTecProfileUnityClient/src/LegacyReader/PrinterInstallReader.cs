/*
 * Reads five-entry records of the "scriptstart_printer_installs" section into PrinterInstall
 * objects and stores the list as Configuration.PrinterInstalls. Apart from Filter, every entry is
 * kept as a string.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class PrinterInstallReader : ModuleReaderSimpleBase<Client.Common.Model.PrinterInstall>
    {
        public PrinterInstallReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_printer_installs", 5, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.PrinterInstall ArrayToObject(string[] array)
        {
            var p = new Client.Common.Model.PrinterInstall();

            // Index 0 is Filter, 1 PrinterName, 2 PortName, 3 PrinterDriver and 4
            // PrinterDriverInfPath, matching the count of 5.
            int c = -1;
            p.Filter = GetFilter(array[++c]);
            p.PrinterName = array[++c];
            p.PortName = array[++c];
            p.PrinterDriver = array[++c];
            p.PrinterDriverInfPath = array[++c];

            return p;
        }

        protected override void AddToConfig(List<Client.Common.Model.PrinterInstall> items)
        {
            // Overwrites Configuration.PrinterInstalls with the parsed list.
            Configuration.PrinterInstalls = items;
        }
    }
}
