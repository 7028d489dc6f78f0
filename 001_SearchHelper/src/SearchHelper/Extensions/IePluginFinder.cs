using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace SearchHelper.Extensions
{
	/// <summary>
	/// Finds the add-ons of Internet Explorer in the registry: Browser Helper Objects and toolbars.
	/// </summary>
	public class IePluginFinder : ExtensionFinder
	{
		private static readonly string[] BhoKeys =
		{
			@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects",
			@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects"
		};

		private const string ToolbarKey = @"SOFTWARE\Microsoft\Internet Explorer\Toolbar";

		public override event Action<Extension> ExtensionFound;
		public override event Action<Extension> ExtensionRemoved;

		public override ExtensionHolder GetHolderProgram()
		{
			ExtensionHolder holder = new ExtensionHolder();
			holder.Name = "Internet Explorer";
			holder.ProcessName = "iexplore";
			Process[] processes = Process.GetProcessesByName(holder.ProcessName);
			if (processes.Length > 0)
				holder.IsRunning = true;
			return holder;
		}

		public override void Find()
		{
			base.Find();
			Results.Clear();

			FinderThread = new Thread(Search);
			FinderThread.Start();
		}

		private void Search()
		{
			foreach (string bhoKey in BhoKeys)
			{
				try
				{
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(bhoKey))
					{
						if (key != null)
						{
							foreach (string clsid in key.GetSubKeyNames())
							{
								SleepPause();
								AddPlugin(clsid, true, key.Name + "\\" + clsid);
							}
						}
					}
				}
				catch
				{
				}
			}

			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ToolbarKey))
				{
					if (key != null)
					{
						foreach (string clsid in key.GetValueNames())
						{
							SleepPause();
							if (clsid.StartsWith("{"))
								AddPlugin(clsid, false, null);
						}
					}
				}
			}
			catch
			{
			}

			InvokeSearchComplete();
		}

		/// <summary>
		/// Adds the add-on whose COM class is clsid: its name and file come from HKEY_CLASSES_ROOT\CLSID.
		/// </summary>
		private void AddPlugin(string clsid, bool isBho, string addonKey)
		{
			using (RegistryKey classKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid))
			{
				if (classKey == null || Results.Exists(ext => Array.IndexOf(ext.RegistryKeys, classKey.Name) >= 0))
					return;

				string name = classKey.GetValue("") as string;
				string path = null;
				using (RegistryKey serverKey = classKey.OpenSubKey("InprocServer32"))
				{
					if (serverKey != null)
						path = serverKey.GetValue("") as string;
				}
				path = Environment.ExpandEnvironmentVariables(path ?? "");

				IePlugin plugin = new IePlugin
				{
					Name = string.IsNullOrEmpty(name) ? clsid : name,
					Path = path,
					Size = Helper.GetSize(path),
					IsBHO = isBho,
					RegistryKeys = addonKey == null ? new[] { classKey.Name } : new[] { addonKey, classKey.Name }
				};
				Results.Add(plugin);
				if (ExtensionFound != null)
					ExtensionFound(plugin);
			}
		}

		public override void Clean()
		{
			base.Clean();
			try
			{
				for (int i = 0; i < Results.Count; i++)
				{
					Extension ext = Results[i];
					if (ext.Entry != null)
					{
						if (MustExtensionBeDeleted(ext))
						{
							if (ext.Remove())
							{
								Results.RemoveAt(i);
								i--;

								if (ExtensionRemoved != null)
									ExtensionRemoved(ext);
							}
						}
					}
				}
			}
			catch { }

			InvokeCleanComplete();
		}
	}
}
