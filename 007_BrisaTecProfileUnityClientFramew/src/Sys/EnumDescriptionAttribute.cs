/*
 * Attribute holding a name, a description and an integer legacy value, with no logic of its own.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public class EnumDescriptionAttribute : System.Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int LegacyValue { get; set; }
    }
}
