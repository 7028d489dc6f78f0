// Interop declarations of the Protected Storage COM interfaces (pstore.h, pstorec.dll); Windows only.
using System;
using System.Runtime.InteropServices;

namespace SearchHelper.PrivacyFinder.COM
{
    /// <summary>PST_KEY (only the member used).</summary>
    public enum PST_KEY : uint
    {
        PST_KEY_CURRENT_USER = 0
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PST_TYPEINFO
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string szDisplayName;
    }

    [ComImport, Guid("5A6F1EC0-2DB1-11D0-8C39-00C04FD9126B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPStore
    {
        [PreserveSig]
        int GetInfo(out IntPtr ppProperties);

        [PreserveSig]
        int GetProvParam(uint dwParam, out uint pcbData, out IntPtr ppbData, uint dwFlags);

        [PreserveSig]
        int SetProvParam(uint dwParam, uint cbData, IntPtr pbData, uint dwFlags);

        [PreserveSig]
        int CreateType(PST_KEY key, ref Guid pType, IntPtr pInfo, uint dwFlags);

        [PreserveSig]
        int GetTypeInfo(PST_KEY key, ref Guid pType, out IntPtr ppInfo, uint dwFlags);

        [PreserveSig]
        int DeleteType(PST_KEY key, ref Guid pType, uint dwFlags);

        [PreserveSig]
        int CreateSubtype(PST_KEY key, ref Guid pType, ref Guid pSubtype, IntPtr pInfo, IntPtr pRules, uint dwFlags);

        /// <summary>ppInfo: a PST_TYPEINFO allocated by the store.</summary>
        [PreserveSig]
        int GetSubtypeInfo(PST_KEY key, ref Guid pType, ref Guid pSubtype, out IntPtr ppInfo, uint dwFlags);

        [PreserveSig]
        int DeleteSubtype(PST_KEY key, ref Guid pType, ref Guid pSubtype, uint dwFlags);

        [PreserveSig]
        int ReadAccessRuleset(PST_KEY key, ref Guid pType, ref Guid pSubtype, out IntPtr ppRules, uint dwFlags);

        [PreserveSig]
        int WriteAccessRuleset(PST_KEY key, ref Guid pType, ref Guid pSubtype, IntPtr pRules, uint dwFlags);

        [PreserveSig]
        int EnumTypes(PST_KEY key, uint dwFlags, out IEnumPStoreTypes ppenum);

        [PreserveSig]
        int EnumSubtypes(PST_KEY key, ref Guid pType, uint dwFlags, out IEnumPStoreTypes ppenum);

        [PreserveSig]
        int DeleteItem(PST_KEY key, ref Guid pItemType, ref Guid pItemSubtype, [MarshalAs(UnmanagedType.LPWStr)] string szItemName, IntPtr pPromptInfo, uint dwFlags);

        [PreserveSig]
        int ReadItem(PST_KEY key, ref Guid pItemType, ref Guid pItemSubtype, [MarshalAs(UnmanagedType.LPWStr)] string szItemName, out uint pcbData, out IntPtr ppbData, IntPtr pPromptInfo, uint dwFlags);

        [PreserveSig]
        int WriteItem(PST_KEY key, ref Guid pItemType, ref Guid pItemSubtype, [MarshalAs(UnmanagedType.LPWStr)] string szItemName, uint cbData, IntPtr pbData, IntPtr pPromptInfo, uint dwDefaultConfirmationStyle, uint dwFlags);

        [PreserveSig]
        int OpenItem(PST_KEY key, ref Guid pItemType, ref Guid pItemSubtype, [MarshalAs(UnmanagedType.LPWStr)] string szItemName, uint modeFlags, IntPtr pPromptInfo, uint dwFlags);

        [PreserveSig]
        int CloseItem(PST_KEY key, ref Guid pItemType, ref Guid pItemSubtype, [MarshalAs(UnmanagedType.LPWStr)] string szItemName, uint dwFlags);

        [PreserveSig]
        int EnumItems(PST_KEY key, ref Guid pItemType, ref Guid pItemSubtype, uint dwFlags, out IEnumPStoreItems ppenum);
    }

    [ComImport, Guid("789C1CBF-31EE-11D0-8C39-00C04FD9126B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPStoreTypes
    {
        /// <summary>celt must be 1: rgelt receives one GUID.</summary>
        [PreserveSig]
        int Next(uint celt, out Guid rgelt, ref uint pceltFetched);
    }

    [ComImport, Guid("5A6F1EC1-2DB1-11D0-8C39-00C04FD9126B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPStoreItems
    {
        /// <summary>celt must be 1: rgelt receives one item name.</summary>
        [PreserveSig]
        int Next(uint celt, [MarshalAs(UnmanagedType.LPWStr)] out string rgelt, ref uint pceltFetched);
    }
}
