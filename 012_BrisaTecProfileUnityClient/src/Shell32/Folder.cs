using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
   /// <summary>
   /// <para>Provides methods and properties for a folder object. The properties are read-only.</para>
   /// </summary>
   [ComImport]
   [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
   [DefaultMember("Title")]
   public interface Folder
   {
      /// <summary>
      /// DispId 0 makes Title the default member, matching DefaultMember.
      /// </summary>
      [DispId(0)]
      string Title
      {
         [DispId(0)]
         [MethodImpl(MethodImplOptions.InternalCall)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
      }

      /// <summary>
      /// <para>The  <see langword="Folder.Items" /> method returns a FolderItems object.</para>
      /// </summary>
      [DispId(1610743812)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      FolderItems Items();
   }
}
