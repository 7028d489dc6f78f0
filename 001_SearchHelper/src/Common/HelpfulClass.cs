using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Common
{
	/// <summary>
	/// The process and shell services of the startup manager and the finders.
	/// </summary>
	public partial class HelpfulClass
	{
		public const string DoubleQuotesString = "\"";

		/// <summary>
		/// Starts the process; false instead of an exception.
		/// </summary>
		public static bool SafeStartProcess(Process process)
		{
			try
			{
				return process.Start();
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The folder of a CSIDL number ("" when the system has none).
		/// </summary>
		public static string GetSpecialFolderPath(int csidl)
		{
			return Environment.GetFolderPath((Environment.SpecialFolder)csidl);
		}

		/// <summary>
		/// Reads the target and the arguments ("" when none) of a shell link.
		/// </summary>
		public static bool ReadShortcut(string shortcutPath, out string target, out string args)
		{
			target = null;
			args = "";
			try
			{
				var link = (IShellLinkW)new ShellLink();
				((IPersistFile)link).Load(shortcutPath, 0);
				var buffer = new StringBuilder(1024);
				link.GetPath(buffer, buffer.Capacity, IntPtr.Zero, 0);
				target = buffer.ToString();
				buffer.Length = 0;
				link.GetArguments(buffer, buffer.Capacity);
				args = buffer.ToString();
				return !string.IsNullOrEmpty(target);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Writes a shell link to target with its arguments.
		/// </summary>
		internal static void WriteShortcut(string shortcutPath, string target, string args)
		{
			var link = (IShellLinkW)new ShellLink();
			link.SetPath(target);
			link.SetArguments(args ?? "");
			((IPersistFile)link).Save(shortcutPath, true);
		}

		[ComImport, Guid("00021401-0000-0000-C000-000000000046")]
		private class ShellLink
		{
		}

		[ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IShellLinkW
		{
			void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
			void GetIDList(out IntPtr ppidl);
			void SetIDList(IntPtr pidl);
			void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
			void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
			void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
			void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
			void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
			void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
			void GetHotkey(out short pwHotkey);
			void SetHotkey(short wHotkey);
			void GetShowCmd(out int piShowCmd);
			void SetShowCmd(int iShowCmd);
			void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
			void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
			void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
			void Resolve(IntPtr hwnd, uint fFlags);
			void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
		}
	}
}
