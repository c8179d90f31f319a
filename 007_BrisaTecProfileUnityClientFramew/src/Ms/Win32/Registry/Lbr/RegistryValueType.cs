/*
 * Byte-sized codes for registry value kinds, numbered 0 through 0x0C.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
        public enum RegistryValueType : byte
        {
                RegNone = 0x00,
                RegSz = 0x01,
                RegExpandSz = 0x02,
                RegBinary = 0x03,
                RegDword = 0x04,
                /// <summary>
                /// Alias of RegDword: both names hold 4, so they compare equal and either name may
                /// appear when the value is formatted.
                /// </summary>
                RegDwordLittleEndian = 0x04,
                RegDwordBigEndian = 0x05,
                RegLink = 0x06,
                RegMultiSz = 0x07,
                RegResourceList = 0x08,
                RegFullResourceDescriptor = 0x09,
                RegResourceRequirementsList = 0x0A,
                RegQwordLittleEndian = 0x0B,

                // Custom REG value types
                RegCustom = 0x0C
        };
}
