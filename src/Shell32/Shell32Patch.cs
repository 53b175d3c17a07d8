using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Shell32
{
    /// <summary>
    /// A minimal local declaration of the Shell32 COM interfaces, limited to the members this
    /// program reads. TypeIdentifier, together with the fixed Guid, makes it type-equivalent to the
    /// interop type, so no interop assembly is referenced.
    /// </summary>
    [ComImport()]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [DefaultMember("Title")]
    [TypeIdentifier()]
    public interface Folder
    {
        /// <summary>
        /// DispId 0 is the default member, matching DefaultMember("Title").
        /// </summary>
        [DispId(0)] string Title { [DispId(0)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport()]
    [Guid("F0D2D8EF-3890-11D2-BF8B-00C04FB93661")]
    [DefaultMember("Title")]
    [TypeIdentifier()]
    public interface Folder2 : Folder
    {
        /// <summary>
        /// Redeclared with new so that Folder2 carries its own vtable slot for Title, ahead of
        /// Self.
        /// </summary>
        [DispId(0)] new string Title { [DispId(0)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// Keeps the slots of Folder's other nine members, which come before Self.
        /// </summary>
        void _VtblGap1_9();
        /// <summary>
        /// The DispId must match the type library exactly, because the call is dispatched by this
        /// number and not by name.
        /// </summary>
        [DispId(0x60030000)] FolderItem Self { [DispId(0x60030000)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport()]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [DefaultMember("Name")]
    [TypeIdentifier()]
    public interface FolderItem
    {
        /// <summary>
        /// Keeps the slots of Application and Parent, which come before Name.
        /// </summary>
        void _VtblGap1_2();
        /// <summary>
        /// The setter is declared so the item can be renamed through COM. Both accessors marshal
        /// the name as a BSTR.
        /// </summary>
        [DispId(0)] string Name { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)][param: MarshalAs(UnmanagedType.BStr)] [param: In()] [DispId(0)] set; }
    }

    [ComImport()]
    [Guid("D8F015C0-C278-11CE-A49E-444553540000")]
    [TypeIdentifier()]
    public interface Shell
    {
        /// <summary>
        /// Keeps the slots of Application and Parent, which come before NameSpace.
        /// </summary>
        void _VtblGap1_2();
        /// <summary>
        /// Returns the Folder for a path or drive root, passed as a VARIANT.
        /// </summary>
        [DispId(0x60020002)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] Folder NameSpace([In()] [MarshalAs(UnmanagedType.Struct)] object vDir);
    }
}
