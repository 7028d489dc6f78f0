// Interop declarations of Internet Explorer's URL history (urlhist.h); Windows only.
using System;
using System.Runtime.InteropServices;

namespace SearchHelper.PrivacyFinder.COM
{
    public static class IECLSID
    {
        /// <summary>CLSID_CUrlHistory.</summary>
        public const string URLHistory = "3C374A40-BAE4-11CF-BF7D-00AA006946EE";
    }

    /// <summary>IUrlHistoryStg2 with the IUrlHistoryStg slots before it.</summary>
    [ComImport, Guid("AFA0DC11-C313-11D0-831A-00C04FD5AE38"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUrlHistoryStg2
    {
        // IUrlHistoryStg
        void AddUrl([MarshalAs(UnmanagedType.LPWStr)] string pocsUrl, [MarshalAs(UnmanagedType.LPWStr)] string pocsTitle, uint dwFlags);

        void DeleteUrl([MarshalAs(UnmanagedType.LPWStr)] string pocsUrl, uint dwFlags);

        void QueryUrl([MarshalAs(UnmanagedType.LPWStr)] string pocsUrl, uint dwFlags, IntPtr lpSTATURL);

        void BindToObject([MarshalAs(UnmanagedType.LPWStr)] string pocsUrl, ref Guid riid, out IntPtr ppvOut);

        void EnumUrls(out IntPtr ppEnum);

        // IUrlHistoryStg2
        void AddUrlAndNotify([MarshalAs(UnmanagedType.LPWStr)] string pocsUrl, [MarshalAs(UnmanagedType.LPWStr)] string pocsTitle, uint dwFlags, int fWriteHistory, IntPtr poctNotify, IntPtr punkISFolder);

        /// <summary>The HRESULT (0 = S_OK).</summary>
        [PreserveSig]
        uint ClearHistory();
    }
}
