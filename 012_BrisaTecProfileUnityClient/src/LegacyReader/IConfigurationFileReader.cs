using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the older configuration file format into the shared model.
    /// </summary>
    internal interface IConfigurationFileReader
    {
        /// <summary>
        /// Deserializes a .ini file into the composite <see cref="Configuration"/> structure defined in Client.Common.Model.
        /// </summary>
        /// <param name="configurationFileContents"> Plaintext content of the .ini file to be deserialized.</param>
        /// <param name="configurationFileContentsRaw">The raw version of the file, which doesn't come from the Client's cache.js file.</param>
        /// <returns>Deserialized Configuration object</returns>
        Configuration Read(string configurationFileContents, string configurationFileContentsRaw = null);
    }
}
