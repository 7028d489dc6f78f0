using System;
using System.Collections.Generic;
using System.IO;

namespace SearchHelper
{
	/// <summary>
	/// The folders and file names the finders look in.
	/// </summary>
	public static class SpecificPaths
	{
		public const string Gagets = @"Microsoft\Windows Sidebar\Gadgets";
		public const string END_Gadget = ".gadget";
		public const string FILE_NAME_MANIFEST = "gadget.xml";
		public const string FILE_NAME_INFOPNG = @"\icon.png";
		public const string FILE_EXTENSION_XML = ".xml";
		public const string FOLDER_NAME_RESOURCES = @"\en-US";
		public const string PROGRAM_EXECUTABLE_SIDEBAR = @"\Windows Sidebar\sidebar.exe";
		public const string Sidebar = "sidebar";

		/// <summary>
		/// The names of the profile folders beside the current user's (his own included).
		/// </summary>
		public static List<string> AllUsers
		{
			get
			{
				var users = new List<string>();
				try
				{
					string profiles = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
					foreach (string profile in Directory.GetDirectories(profiles))
					{
						users.Add(Path.GetFileName(profile));
					}
				}
				catch (Exception)
				{
				}
				return users;
			}
		}

		/// <summary>
		/// The root of the system drive, e.g. "C:\".
		/// </summary>
		public static string GetDiscC
		{
			get { return Path.GetPathRoot(Environment.SystemDirectory); }
		}

		/// <summary>
		/// [0] the 32-bit, [1] the native program files folder's name.
		/// </summary>
		public static List<string> PossibleNamesProgramFiles
		{
			get { return new List<string> { "Program Files (x86)", "Program Files" }; }
		}

		public static string GetFullPath(string path)
		{
			return Environment.ExpandEnvironmentVariables(path);
		}
	}

	public static class Constants
	{
		/// <summary>
		/// The Windows installer, started with "/x" to uninstall a Browser Helper Object.
		/// </summary>
		public static readonly string PD_INF = Environment.ExpandEnvironmentVariables(@"%windir%\system32\msiexec.exe");
	}
}
