/*
 * Key, value name and value strings, with no Filter.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class UserRegistryRestore
    {
        public virtual string Key { get; set; }

        public virtual string ValueName { get; set; }

        public virtual string Value { get; set; }
    }
}
