using System;
using System.IO;
using System.Linq;
using Common.Win32.Manager;
using Microsoft.Win32;
using SearchHelper.PrivacyFinder;
using SearchHelper.PrivacyFinder.Finders;
using Xunit;

namespace SearchHelper.Tests
{
	/// <summary>
	/// LOCALAPPDATA and APPDATA point at a temp folder for each test. A Windows path such as
	/// %LOCALAPPDATA%\Google\Chrome\User Data\Default\Cookies is there one file whose name holds the backslashes.
	/// </summary>
	public class PrivacyFinderTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "PrivacyTests" + Guid.NewGuid().ToString("N")) + "/";
		private readonly string _oldLocal = Environment.GetEnvironmentVariable("LOCALAPPDATA");
		private readonly string _oldRoaming = Environment.GetEnvironmentVariable("APPDATA");

		public PrivacyFinderTests()
		{
			Directory.CreateDirectory(_root);
			Environment.SetEnvironmentVariable("LOCALAPPDATA", _root);
			Environment.SetEnvironmentVariable("APPDATA", _root);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("LOCALAPPDATA", _oldLocal);
			Environment.SetEnvironmentVariable("APPDATA", _oldRoaming);
			Directory.Delete(_root, true);
		}

		private static string Plant(params string[] parts)
		{
			string file = Path.Combine(parts);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "data");
			return file;
		}

		private static string[] Patterns(PrivacyInfoFinderBase finder, PrivacyInfoType type)
		{
			return finder.Records.Single(r => r.InfoType == type).Paths.Select(p => p.Pattern).ToArray();
		}

		/// <summary>
		/// The first key of HKCU\path that does not exist yet (deleting it removes all a test planted), or null.
		/// </summary>
		private static string FirstMissing(string path)
		{
			string[] parts = path.Split('\\');
			for (int i = 1; i <= parts.Length; i++)
			{
				string sub = string.Join("\\", parts, 0, i);
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sub))
				{
					if (key == null) return sub;
				}
			}
			return null;
		}

		[Fact]
		public void ChromeFilesGiveTheirRecordsAndRemovingThemEmptiesTheRecords()
		{
			string chrome = _root + @"\Google\Chrome\User Data\Default\";
			string cache = chrome + @"Cache\";
			Plant(cache, "data_0");
			Plant(cache, "index", "data_1");
			string history = Plant(chrome + "History");
			string cookies = Plant(chrome + "Cookies");

			var finder = new ChromePrivacyInfoFinder();
			finder.FindPrivacyInfo();

			Assert.Equal(new[] { cache }, Patterns(finder, PrivacyInfoType.Cache));
			Assert.Equal(new[] { history }, Patterns(finder, PrivacyInfoType.History));
			Assert.Equal(new[] { cookies }, Patterns(finder, PrivacyInfoType.Cookies));
			Assert.Empty(Patterns(finder, PrivacyInfoType.Authorization));
			Assert.True(finder.IsShownAsInstalled);

			foreach (PrivacyInfoRecord record in finder.Records)
			{
				foreach (IInfoPath path in record.Paths)
				{
					path.Remove();
				}
			}
			Assert.True(Directory.Exists(cache));
			Assert.Empty(Directory.GetFileSystemEntries(cache));
			Assert.False(File.Exists(history));
			Assert.False(File.Exists(cookies));
			finder.FindPrivacyInfo();
			Assert.All(finder.Records, r => Assert.Empty(r.Paths));
		}

		[Fact]
		public void MozillaProfilePatternFindsTheDataOfEachProfile()
		{
			string profiles = _root + @"\Mozilla\Firefox\Profiles\";
			string first = Plant(profiles, "a.default", "cookies.sqlite");
			string second = Plant(profiles, "b.work", "cookies.sqlite");
			string places = Plant(profiles, "a.default", "places.sqlite");

			var finder = new MozillaPrivacyInfoFinder();
			finder.FindPrivacyInfo();

			Assert.Equal(new[] { first, second }, Patterns(finder, PrivacyInfoType.Cookies).OrderBy(p => p));
			Assert.Equal(new[] { places }, Patterns(finder, PrivacyInfoType.History));
		}

		[Fact]
		public void FileDirectPathRemovesOnlyTheTopFiles()
		{
			string recent = _root + @"\Microsoft\Windows\Recent\";
			string top = Plant(recent, "a.lnk");
			string nested = Plant(recent, "sub", "b.lnk");

			var finder = new ExplorerPrivacyInfoFinder();
			finder.FindPrivacyInfo();
			IInfoPath path = finder.Records.Single(r => r.InfoType == PrivacyInfoType.History).Paths.Single(p => p.Pattern == recent);
			path.Remove();

			Assert.False(File.Exists(top));
			Assert.True(File.Exists(nested));
		}

		[Fact]
		public void IeTypedUrlsGiveAHistoryRegistryPathUntilEmptied()
		{
			const string typed = @"Software\Microsoft\Internet Explorer\TypedURLs";
			string planted = FirstMissing(typed);
			string[] oldNames = new string[0];
			object[] oldValues = null;
			RegistryValueKind[] oldKinds = null;
			try
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(typed))
				{
					if (planted == null)
					{
						oldNames = key.GetValueNames();
						oldValues = oldNames.Select(n => key.GetValue(n, null, RegistryValueOptions.DoNotExpandEnvironmentNames)).ToArray();
						oldKinds = oldNames.Select(n => key.GetValueKind(n)).ToArray();
					}
					key.SetValue("url1", "http://example.com/");
					key.SetValue("url2", "http://example.org/");
				}

				var finder = new IePrivacyInfoFinder();
				finder.FindPrivacyInfo();
				IInfoPath path = finder.Records.Single(r => r.InfoType == PrivacyInfoType.History).Paths
					.Single(p => p.Pattern == RegKeyNames.InternetExplorerTyped);
				path.Remove();

				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(typed))
				{
					Assert.Empty(key.GetValueNames());
				}
				finder.FindPrivacyInfo();
				Assert.DoesNotContain(finder.Records.SelectMany(r => r.Paths), p => p.Pattern == RegKeyNames.InternetExplorerTyped);
			}
			finally
			{
				if (planted != null)
				{
					Registry.CurrentUser.DeleteSubKeyTree(planted, false);
				}
				else
				{
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey(typed, true))
					{
						foreach (string name in key.GetValueNames())
						{
							key.DeleteValue(name);
						}
						for (int i = 0; i < oldNames.Length; i++)
						{
							key.SetValue(oldNames[i], oldValues[i], oldKinds[i]);
						}
					}
				}
			}
		}

		[Fact]
		public void KeyValuePatternIsFoundWhenTheValueExistsAndRemovesOnlyThatValue()
		{
			string sub = @"Software\PrivacyTests" + Guid.NewGuid().ToString("N");
			string key = @"HKEY_CURRENT_USER\" + sub;
			try
			{
				using (RegistryKey planted = Registry.CurrentUser.CreateSubKey(sub))
				{
					planted.SetValue("Download Directory", "C:\\Downloads");
					planted.SetValue("Other", "kept");
				}

				var record = new PrivacyInfoRecord("test", PrivacyInfoType.Authorization);
				record.AddPatterns(new[]
				{
					new InfoPath(InfoPathType.Registry, key + "*Download Directory"),
					new InfoPath(InfoPathType.Registry, key + "*Missing")
				});
				Assert.Equal(new[] { key + "*Download Directory" }, record.Paths.Select(p => p.Pattern));
				record.Paths[0].Remove();

				using (RegistryKey planted = Registry.CurrentUser.OpenSubKey(sub))
				{
					Assert.Equal(new[] { "Other" }, planted.GetValueNames());
				}
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(sub, false);
			}
		}

		[Fact]
		public void ChromeCountsAsInstalledFromItsUninstallEntry()
		{
			string entry = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\PrivacyTests" + Guid.NewGuid().ToString("N");
			Assert.False(new ChromePrivacyInfoFinder().IsShownAsInstalled);
			string planted = FirstMissing(entry);
			try
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(entry))
				{
					key.SetValue("DisplayName", "Google Chrome");
				}
				var finder = new ChromePrivacyInfoFinder();
				Assert.True(finder.IsInstalled);
				Assert.True(finder.IsShownAsInstalled);
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(planted, false);
			}
		}
	}
}
