using System;
using System.IO;
using Common;
using RegistryCleaner;
using SearchHelper.StartupManager;

namespace Example
{
	/// <summary>
	/// What a caller of the library does: scan the registry for errors, then list the startup entries.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			var master = new RegScannerMasterClass();
			master.BeginScaningAll();
			master.WaitForScaning();
			foreach (RegistryError error in master.Errors)
			{
				Console.WriteLine("error: {0} | {1} | {2} | {3}", error.ScannerName, error.RegKeyPath, error.ValueName, error.Data);
			}

			var startup = new StartupManager(Path.Combine(Path.GetTempPath(), "startup-disabled.xml"));
			startup.Load();
			foreach (StartupGroupedElement group in startup.Elements)
			{
				foreach (StartupElement element in group.Elements)
				{
					Console.WriteLine("startup: {0} | {1} | {2}", element.FilePath, element.Arguments, element.IsEnabled ? "enabled" : "disabled");
				}
			}
		}
	}
}
