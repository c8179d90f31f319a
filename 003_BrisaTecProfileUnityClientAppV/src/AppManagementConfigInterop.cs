/*
 * Declares the COM contract for querying and switching the application-management service. The
 * interface derives from IUnknown, its members report results through out parameters, and the enum
 * supplies the options passed to Enable.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.AppV
{
    [TypeIdentifier("34DF5B83-D901-4A06-80DF-66E7523A492E", "AppManagementConfiguration.AppmanServiceConfiguration")]
    public enum AppmanServiceConfiguration
    {
        /// <summary>
        /// Option values 1 and 2 are distinct bits; 0 requests neither.
        /// </summary>
        AppmanServiceConfig_None = 0,
        AppmanServiceConfig_StartService = 1,
        AppmanServiceConfig_RegisterInboxTemplates = 2
    }

    [TypeIdentifier]
    [Guid("2B478ABB-F15E-4D52-9EA7-48D702B6C20E")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAppManagementConfiguration
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Enable(AppmanServiceConfiguration configFlags);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void Disable();

        [MethodImpl(MethodImplOptions.InternalCall)]
        void IsEnabled(out bool retval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void IsRebootRequired(out bool retval);
    }
}
