namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Ms.Win32.Registry
{
    using Microsoft.Win32;

    /// <summary>
    /// Registry Manager
    /// </summary>
    public interface IRegistryManager
    {
        /// <summary>
        /// Determines whether [has value] [the specified key name].
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="registryView">The registry view.</param>
        /// <returns>
        ///   <c>true</c> if [has value] [the specified key name]; otherwise, <c>false</c>.
        /// </returns>
        bool HasValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="registryView">The registry view.</param>
        /// <returns></returns>
        string GetValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Gets the name of the value names.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="registryView">The registry view.</param>
        /// <returns></returns>
        string[] GetValueNames(string keyName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Gets the sub keys.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="registryView">The registry view.</param>
        /// <returns></returns>
        string[] GetSubKeys(string keyName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueKind">Kind of the value.</param>
        /// <param name="registryView">The registry view.</param>
        void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Deletes the value.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="registryView">The registry view.</param>
        void DeleteValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Creates the sub key.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="registryView">The registry view.</param>
        void CreateSubKey(string keyName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Deletes the sub key tree.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="registryView">The registry view.</param>
        void DeleteSubKeyTree(string keyName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Determines whether the specified key name has key.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="registryView">The registry view.</param>
        /// <returns>
        ///   <c>true</c> if the specified key name has key; otherwise, <c>false</c>.
        /// </returns>
        bool HasKey(string keyName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Splits a combined registry path into its key part and value-name part.
        /// </summary>
        void SplitRegistryKeyValue(string path, out string key, out string value);

        /// <summary>
        /// Sets a registry value with an explicit value kind in the given view.
        /// </summary>
        void SetRegValue(string keyName, string valueName, object value, RegistryValueKind valueKind,
            RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Parses a hex string into bytes.
        /// </summary>
        byte[] StringToByteArray(string hex);
        /// <summary>
        /// Converts each character of a string into its hexadecimal form.
        /// </summary>
        string ConvertStringToHex(string asciiString);
    }
}
