/*
 * Lists the Reg and Lbr formats, with Unassigned first as zero.
 */
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    public enum Format
    {
        Unassigned,

        Reg,
        Lbr
    }
}
