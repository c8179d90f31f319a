using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
   /// <summary>
   /// <para>Grants custom access to data stored by other provider-owned data objects.</para>
   /// </summary>
   [ComImport]
   [Guid("744129E0-CBE5-11CE-8350-444553540000")]
   public interface FolderItems : IEnumerable
   {
      /// <summary>
      /// The DispId must match the Shell COM type library.
      /// </summary>
      [DispId(1610743811)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      FolderItem Item([In][Optional][MarshalAs(UnmanagedType.Struct)] object index);
   }
}
