using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the ThinApp configuration module
    /// </summary>
    internal class ThinAppReader : ModuleReaderSimpleBase<ThinApp>
    {
        /// <summary>
        /// Creates an instance of this configuration module reader with the provided config text file contents
        /// </summary>
        /// <param name="configFileLines">Configuration text file giving the configuration within which to find this module's section</param>
        /// <param name="configuration">ProfileUnity configuration object to add the parsed items to</param>
        public ThinAppReader(string[] configFileLines, Configuration configuration) : base("scriptstart_thinapp", 13, configFileLines, configuration)
		{
		}

        /// <summary>
        /// There is no IsCorrectVersion check here; each row is mapped by position to 13 columns,
        /// indices 0 to 12, matching the 13 passed to the base.
        /// </summary>
        protected override ThinApp ArrayToObject(string[] array)
        {
            ThinApp result = new ThinApp();

            int i = -1;
            result.Filter = GetFilter(array[++i]);
            result.Action = GetEnum<ThinAppActionType>(array[++i]);
            result.ThinRegLocation = array[++i];
            result.Package = array[++i];
            result.KeepUnauthorized = GetBool(array[++i]);
            result.DoNotRegister = GetBool(array[++i]);
            result.CreateShortcutsAndRegistryKeys = GetBool(array[++i]);
            result.RemoveWhenOutOfScope = GetBool(array[++i]);
            result.LimitBandwidth = GetBool(array[++i]);
            // Numeric limit, whose unit comes from the BandwidthSize column that follows.
            result.BandwidthLimit = GetInt32(array[++i]);
            result.BandwidthSize = GetEnum<BandwidthSizeType>(array[++i]);
            result.DelayRefresh = GetBool(array[++i]);
            result.RegisterAsync = GetBool(array[++i]);

            return result;
        }

        protected override void AddToConfig(List<ThinApp> items)
        {
            Configuration.ThinApps = items;
        }
    }
}
