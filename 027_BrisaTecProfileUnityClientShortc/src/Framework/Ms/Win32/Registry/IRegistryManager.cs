/*
 * Registry contract to test, read, list, write and delete values and keys by key name, plus
 * helpers that split a path into key and value and convert hex text. Every key method defaults to
 * RegistryView.Default, which on 64-bit Windows gives the view that matches the process bitness.
 */
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Ms.Win32.Registry {
  public interface IRegistryManager {
    bool HasValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default);

    string GetValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default);

    string[] GetValueNames(string keyName, RegistryView registryView = RegistryView.Default);

    string[] GetSubKeys(string keyName, RegistryView registryView = RegistryView.Default);

    /// <summary>
    /// valueKind decides how the value is stored, for example RegistryValueKind.DWord for an int.
    /// </summary>
    void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default);

    void DeleteValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default);

    void CreateSubKey(string keyName, RegistryView registryView = RegistryView.Default);

    void DeleteSubKeyTree(string keyName, RegistryView registryView = RegistryView.Default);
    bool HasKey(string keyName, RegistryView registryView = RegistryView.Default);

    /// <summary>
    /// Splits a full path into its key and value parts through the two out parameters.
    /// </summary>
    void SplitRegistryKeyValue(string path, out string key, out string value);

    byte[] StringToByteArray(string hex);

    string ConvertStringToHex(string asciiString);
  }
}
