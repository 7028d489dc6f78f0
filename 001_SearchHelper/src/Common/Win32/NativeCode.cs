// P/Invoke declarations of wininet.dll's URL cache functions; Windows only.
using System;
using System.Runtime.InteropServices;

namespace Common.Win32
{
	public static class NativeCode
	{
		public const int ERROR_FILE_NOT_FOUND = 2;
		public const int ERROR_NO_MORE_ITEMS = 259;

		/// <summary>INTERNET_CACHE_ENTRY_INFOW: its fields up to lpszSourceUrlName, read with Marshal.PtrToStructure.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct INTERNET_CACHE_ENTRY_INFO
		{
			public int dwStructSize;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpszSourceUrlName;
		}

		/// <summary>A GROUPID is 64-bit; the caller keeps it in an int, so the native call goes through a long.</summary>
		public static IntPtr FindFirstUrlCacheGroup(int dwFlags, int dwFilter, IntPtr lpSearchCondition, int dwSearchCondition, ref int lpGroupId, IntPtr lpReserved)
		{
			long groupId = lpGroupId;
			IntPtr handle = FindFirstUrlCacheGroupNative(dwFlags, dwFilter, lpSearchCondition, dwSearchCondition, ref groupId, lpReserved);
			lpGroupId = (int)groupId;
			return handle;
		}

		/// <summary>A GROUPID is 64-bit; the caller keeps it in an int, so the native call goes through a long.</summary>
		public static bool FindNextUrlCacheGroup(IntPtr hFind, ref int lpGroupId, IntPtr lpReserved)
		{
			long groupId = lpGroupId;
			bool found = FindNextUrlCacheGroupNative(hFind, ref groupId, lpReserved);
			lpGroupId = (int)groupId;
			return found;
		}

		[DllImport("wininet.dll", SetLastError = true)]
		public static extern bool DeleteUrlCacheGroup(long GroupId, int dwFlags, IntPtr lpReserved);

		[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "FindFirstUrlCacheEntryW")]
		public static extern IntPtr FindFirstUrlCacheEntry(string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpcbCacheEntryInfo);

		[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "FindNextUrlCacheEntryW")]
		public static extern bool FindNextUrlCacheEntry(IntPtr hEnumHandle, IntPtr lpNextCacheEntryInfo, ref int lpcbCacheEntryInfo);

		[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "DeleteUrlCacheEntryW")]
		public static extern bool DeleteUrlCacheEntry(string lpszUrlName);

		[DllImport("wininet.dll", SetLastError = true)]
		public static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

		[DllImport("wininet.dll", SetLastError = true, EntryPoint = "FindFirstUrlCacheGroup")]
		private static extern IntPtr FindFirstUrlCacheGroupNative(int dwFlags, int dwFilter, IntPtr lpSearchCondition, int dwSearchCondition, ref long lpGroupId, IntPtr lpReserved);

		[DllImport("wininet.dll", SetLastError = true, EntryPoint = "FindNextUrlCacheGroup")]
		private static extern bool FindNextUrlCacheGroupNative(IntPtr hFind, ref long lpGroupId, IntPtr lpReserved);
	}
}
