using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
   /// <summary>
   /// <para>Provides access to IShellLink for creating shortcuts. The IShellLinkDual2 interface extends the IShellLink interface, which has several new methods.</para>
   /// </summary>
   [ComImport]
   [Guid("317EE249-F12E-11D2-B1E4-00C04F8EEB3E")]
   public interface IShellLinkDual2 : IShellLinkDual
   {
      /// <summary>
      /// <para>Sets the icon that is associated with the shortcut. This is available with Windows 7 and later.</para>
      /// </summary>
      /// <param name="bs">The icon.</param>
      /// <param name="iIcon">The index associated with the icon.</param>
      [DispId(1610743822)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      void SetIconLocation([In][MarshalAs(UnmanagedType.BStr)] string bs, [In] int iIcon);

      /// <summary>
      /// <para>Saves the shortcut to the specified file path.</para>
      /// </summary>
      /// <param name="vWhere">The path of the saved shortcut file.</param>
      [DispId(1610743823)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      void Save([In][Optional][MarshalAs(UnmanagedType.Struct)] object vWhere);
   }
}
