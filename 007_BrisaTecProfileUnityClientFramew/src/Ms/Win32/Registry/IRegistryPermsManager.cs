/*
 * Contract to report on a registry key, make it read-only for a user, and restore its inheritance.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry
{
    public interface IRegistryPermsManager
    {
        void Report(string key);
        void Readonly(string key, string user);
        void RestoreInheritance(string key);
    }
}
