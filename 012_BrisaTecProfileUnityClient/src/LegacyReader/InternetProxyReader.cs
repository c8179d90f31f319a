/*
 * Reads nine-entry records of the "scriptstart_proxy" section into InternetProxy objects and
 * stores the list as Configuration.InternetProxies. The booleans, the port and the plain strings
 * are interleaved, so each position must keep its converter.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class InternetProxyReader : ModuleReaderSimpleBase<Client.Common.Model.InternetProxy>
    {
        public InternetProxyReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_proxy", 9, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.InternetProxy ArrayToObject(string[] array)
        {
            var i = new Client.Common.Model.InternetProxy();

            // Index 0 is Filter, 5 is ProxyAddress, 6 is ProxyPort and 8 is Exclude; the ninth
            // entry matches the count of 9 passed to the base.
            int c = -1;
            i.Filter = GetFilter(array[++c]);
            i.DetectSettings = GetBool(array[++c]);
            i.UseScript = GetBool(array[++c]);
            i.ScriptAddress = array[++c];
            i.UseProxyServer = GetBool(array[++c]);
            i.ProxyAddress = array[++c];
            // The port is the only entry converted with GetInt32; ScriptAddress and ProxyAddress
            // stay raw strings.
            i.ProxyPort = GetInt32(array[++c]);
            i.BypassProxyForLocal = GetBool(array[++c]);
            i.Exclude = array[++c];

            return i;
        }

        protected override void AddToConfig(List<Client.Common.Model.InternetProxy> items)
        {
            Configuration.InternetProxies = items;
        }
    }
}
