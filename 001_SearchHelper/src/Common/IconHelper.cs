using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Common
{
	public enum IconSize
	{
		Large,
		Small
	}

	/// <summary>
	/// The shell's icon of a file.
	/// </summary>
	public static class IconHelper
	{
		private const uint SHGFI_ICON = 0x100;
		private const uint SHGFI_LARGEICON = 0x0;
		private const uint SHGFI_SMALLICON = 0x1;
		private const uint SHGFI_LINKOVERLAY = 0x8000;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// The file's icon, with the link overlay when asked; null when there is none. Never throws.
		/// </summary>
		public static Icon GetIcon(string path, bool linkOverlay, IconSize size)
		{
			try
			{
				var info = new SHFILEINFO();
				uint flags = SHGFI_ICON | (size == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON) | (linkOverlay ? SHGFI_LINKOVERLAY : 0);
				SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), flags);
				if (info.hIcon == IntPtr.Zero)
				{
					return null;
				}

				var icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
				DestroyIcon(info.hIcon);
				return icon;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
