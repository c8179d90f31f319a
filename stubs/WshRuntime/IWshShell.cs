// Stand-in for the Windows Script Host interop library (IWshRuntimeLibrary): the COM interface as the client declared it.
namespace IWshRuntimeLibrary
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Minimal COM declaration of the Windows Script Host shell, limited to CreateShortcut; the
    /// dispatch id has to match that of the COM interface.
    /// </summary>
    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    [ComImport]
    public interface IWshShell
    {
        [DispId(0x3ea)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }
}
