using System.Security.Principal;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// Whether this process runs with administrator rights.
    /// </summary>
    internal static class UacHelper
    {
        public static bool IsProcessElevated
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    // Under UAC a non-elevated administrator's token leaves out the Administrators
                    // role, so this is false until the process is elevated.
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }
    }
}
