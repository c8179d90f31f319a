using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
   /// <summary>
   /// <para>Supports access to a file or folder. This object can be an item in the file system, for example, a document file or folder object, or it can be an item in a special folder, such as Control Panel or Network Neighborhood. Some methods apply only to file system objects and are documented as such.</para>
   /// </summary>
   [ComImport]
   [DefaultMember("Name")]
   [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
   public interface FolderItem
   {
      /// <summary>
      /// DispId 0 makes Name the default member.
      /// </summary>
      [DispId(0)]
      string Name
      {
         [MethodImpl(MethodImplOptions.InternalCall)]
         [DispId(0)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
         [MethodImpl(MethodImplOptions.InternalCall)]
         [DispId(0)]
         [param: In]
         [param: MarshalAs(UnmanagedType.BStr)]
         set;
      }

      /// <summary>
      /// Returns an IDispatch, so callers cast it to the link interface they need.
      /// </summary>
      [DispId(1610743813)]
      object GetLink
      {
         [MethodImpl(MethodImplOptions.InternalCall)]
         [DispId(1610743813)]
         [return: MarshalAs(UnmanagedType.IDispatch)]
         get;
      }
   }
}
