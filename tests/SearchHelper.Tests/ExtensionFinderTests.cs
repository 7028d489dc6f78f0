using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using SearchHelper.Extensions;
using Xunit;

namespace SearchHelper.Tests
{
	public class ExtensionFinderTests
	{
		private readonly string _id = "shtest" + Guid.NewGuid().ToString("N");

		// Runs a finder's search as ExtensionManager does; returns what it reported through ExtensionFound.
		private static List<Extension> Find(ExtensionFinder finder)
		{
			var found = new List<Extension>();
			var done = new ManualResetEvent(false);
			finder.ExtensionFound += ext => found.Add(ext);
			finder.SearchComplete += () => done.Set();
			finder.Find();
			Assert.True(done.WaitOne(20000));
			return found;
		}

		// Creates a folder; returns the folders that had to be made on the way, deepest first.
		private static List<string> CreateFolder(string folder)
		{
			var created = new List<string>();
			for (string d = folder; !Directory.Exists(d); d = Path.GetDirectoryName(d))
			{
				created.Add(d);
			}
			Directory.CreateDirectory(folder);
			return created;
		}

		// Deletes the planted folder, then the made ones that are empty again.
		private static void DeleteFolders(string planted, List<string> created)
		{
			if (Directory.Exists(planted))
			{
				Directory.Delete(planted, true);
			}
			foreach (string d in created)
			{
				try
				{
					Directory.Delete(d);
				}
				catch (IOException)
				{
				}
			}
		}

		// Creates a key; returns the keys that had to be made on the way, deepest first.
		private static List<string> CreateKey(RegistryKey hive, string key, string value)
		{
			var created = new List<string>();
			for (string k = key; k.Length > 0; k = k.Substring(0, Math.Max(k.LastIndexOf('\\'), 0)))
			{
				using (RegistryKey existing = hive.OpenSubKey(k))
				{
					if (existing != null)
					{
						break;
					}
				}
				created.Add(k);
			}
			using (RegistryKey k = hive.CreateSubKey(key))
			{
				k.SetValue("", value);
			}
			return created;
		}

		// Deletes the made keys, deepest first; a parent someone else also uses (it has subkeys) stays.
		private static void DeleteKeys(RegistryKey hive, List<string> created)
		{
			foreach (string k in created)
			{
				try
				{
					hive.DeleteSubKey(k, false);
				}
				catch (InvalidOperationException)
				{
				}
			}
		}

		private static void WriteFile(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ChromeAndOperaReportEveryExtensionOfTheProfile(bool opera)
		{
			ExtensionFinder finder = opera ? new OperaExtensionFinder() : new ChromeExtensionFinder();
			string appData = Environment.GetFolderPath(opera ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData);
			string extensions = Path.Combine(appData, opera ? @"Opera Software\Opera Stable\Extensions" : @"Google\Chrome\User Data\Default\Extensions");
			string plain = Path.Combine(extensions, _id + "a");
			string localized = Path.Combine(extensions, _id + "b");
			List<string> created = CreateFolder(extensions);
			try
			{
				WriteFile(Path.Combine(plain, "1.0_0", "manifest.json"), "{\"name\": \"Plain " + _id + "\", \"version\": \"1.0\"}");
				WriteFile(Path.Combine(localized, "2.1_0", "manifest.json"),
					"{\"name\": \"__MSG_appName__\", \"default_locale\": \"en\", \"version\": \"2.1\"}");
				WriteFile(Path.Combine(localized, "2.1_0", "_locales", "en", "messages.json"),
					"{\"appName\": {\"message\": \"Localized " + _id + "\", \"description\": \"name\"}}");

				List<Extension> found = Find(finder);

				Assert.Contains(found, e => e.Path == plain && e.Name == "Plain " + _id);
				Assert.Contains(found, e => e.Path == localized && e.Name == "Localized " + _id);
			}
			finally
			{
				DeleteFolders(plain, new List<string>());
				DeleteFolders(localized, created);
			}
		}

		[Fact]
		public void GadgetFinderReadsNameAndIconFromGadgetXml()
		{
			string gadgets = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Windows Sidebar\Gadgets");
			string gadget = Path.Combine(gadgets, _id + ".gadget");
			List<string> created = CreateFolder(gadgets);
			try
			{
				WriteFile(Path.Combine(gadget, "gadget.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\" ?><gadget><name>Clock " + _id
					+ "</name><version>1.0.0.0</version><icons><icon height=\"48\" width=\"48\" src=\"icon.png\" /></icons></gadget>");

				Extension found = Find(new GadgetFinder()).Find(e => e.Path == gadget);

				Assert.NotNull(found);
				Assert.Equal("Clock " + _id, found.Name);
				Assert.Equal(Path.Combine(gadget, "icon.png"), found.IconPath);
				Assert.Equal(new FileInfo(Path.Combine(gadget, "gadget.xml")).Length, found.Size);
			}
			finally
			{
				DeleteFolders(gadget, created);
			}
		}

		[Fact]
		public void ChromeFindsProfileWhenAnEarlierFolderContainsTheUserName()
		{
			// The profile folder's name inside an earlier folder's name, as "User" in "C:\Users\User".
			string user = Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
			string root = Path.Combine(Path.GetTempPath(), _id + user);
			string localData = Path.Combine(root, user, "data");
			string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", localData);
			try
			{
				WriteFile(Path.Combine(localData, @"Google\Chrome\User Data\Default\Extensions", _id, "1.0_0", "manifest.json"), "{\"name\": \"" + _id + "\"}");

				Assert.Contains(Find(new ChromeExtensionFinder()), e => e.Name == _id);
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void GadgetWithoutIconInGadgetXmlIsListed()
		{
			string gadgets = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Windows Sidebar\Gadgets");
			string gadget = Path.Combine(gadgets, _id + ".gadget");
			List<string> created = CreateFolder(gadgets);
			try
			{
				WriteFile(Path.Combine(gadget, "gadget.xml"), "<gadget><name>Notes " + _id + "</name></gadget>");

				Extension found = Find(new GadgetFinder()).Find(e => e.Path == gadget);

				Assert.NotNull(found);
				Assert.Equal("Notes " + _id, found.Name);
			}
			finally
			{
				DeleteFolders(gadget, created);
			}
		}

		[Fact]
		public void IePluginFinderReportsBrowserHelperObjects()
		{
			string clsid = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
			string dll = Path.Combine(Path.GetTempPath(), _id + ".dll");
			File.WriteAllText(dll, "MZ");
			List<string> bho = CreateKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\" + clsid, "");
			List<string> server = CreateKey(Registry.ClassesRoot, @"CLSID\" + clsid + @"\InprocServer32", dll);
			CreateKey(Registry.ClassesRoot, @"CLSID\" + clsid, "Helper " + _id);
			try
			{
				Extension found = Find(new IePluginFinder()).Find(e => e.Path == dll);

				Assert.NotNull(found);
				Assert.Equal("Helper " + _id, found.Name);
				Assert.True(found.IsBHO);
				Assert.Equal(2L, found.Size);
			}
			finally
			{
				DeleteKeys(Registry.LocalMachine, bho);
				DeleteKeys(Registry.ClassesRoot, server);
				File.Delete(dll);
			}
		}

		[Fact]
		public void FinishedSearchCountsAsDoneAndLetsCleanStart()
		{
			var finder = new ChromeExtensionFinder();
			FinderState stateAtComplete = FinderState.Scanning;
			finder.SearchComplete += () => stateAtComplete = finder.State;
			Find(finder);

			// ExtensionManager's SearchComplete handler waits for every finder to be Free; Clean demands Idle.
			Assert.Equal(FinderState.Free, stateAtComplete);
			finder.Clean();
			Assert.Equal(FinderState.Idle, finder.State);
		}
	}
}
