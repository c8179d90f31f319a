/*
 * Declares registry reads, writes, deletes and existence checks by key name. Each member that
 * takes a key name also takes an optional RegistryView, which defaults to RegistryView.Default.
 * There are also three string helpers that take no key.
 */
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry
{
    public interface IRegistryManager
    {
        bool HasValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Returns the value as a string; use the overload below when the raw object and its
        /// RegistryValueKind are needed.
        /// </summary>
        string GetValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default);
        void GetValue(string keyName, string valueName, out object value, out RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default);

        string[] GetValueNames(string keyName, RegistryView registryView = RegistryView.Default);

        string[] GetSubKeys(string keyName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// The caller chooses the RegistryValueKind, so the object passed must suit that kind.
        /// </summary>
        void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default);

        void DeleteValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default);

        void CreateSubKey(string keyName, RegistryView registryView = RegistryView.Default);

        void DeleteSubKeyTree(string keyName, RegistryView registryView = RegistryView.Default);

        bool HasKey(string keyName, RegistryView registryView = RegistryView.Default);

        /// <summary>
        /// Splits one combined path string into a key part and a value part, handed back through
        /// out parameters.
        /// </summary>
        void SplitRegistryKeyValue(string path, out string key, out string value);

        /// <summary>
        /// This helper and the one below work only on strings and take no key or view.
        /// </summary>
        byte[] StringToByteArray(string hex);

        string ConvertStringToHex(string asciiString);
    }
}
