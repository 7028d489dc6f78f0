using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Microsoft.Win32;
using RegistryCleaner;
using Xunit;

namespace SearchHelper.Tests
{
	public class RegistryCleanerTests : IDisposable
	{
		private const string FontsKey = @"Software\Microsoft\Windows NT\CurrentVersion\Fonts";
		private const string WinlogonKey = @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon";
		private readonly string _id = "SearchHelperTest" + Guid.NewGuid().ToString("N");
		private readonly string _folder;
		private readonly string _existing;
		private readonly string _clsidMissing = "{" + Guid.NewGuid() + "}";
		private readonly string _clsidExisting = "{" + Guid.NewGuid() + "}";

		public RegistryCleanerTests()
		{
			_folder = Path.Combine(Path.GetTempPath(), _id);
			Directory.CreateDirectory(_folder);
			_existing = Path.Combine(_folder, "present.dll");
			File.WriteAllText(_existing, "x");
			HelpfulClass.RegistryCleaner.Error.Clear();
		}

		public void Dispose()
		{
			foreach (string key in new[] { FontsKey, WinlogonKey })
			{
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key, true))
				{
					if (k != null)
					{
						k.DeleteValue(_id + "missing", false);
						k.DeleteValue(_id + "present", false);
					}
				}
			}
			Registry.Users.DeleteSubKeyTree(_id, false);
			Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + _clsidMissing, false);
			Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + _clsidExisting, false);
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + _id, false);
			Directory.Delete(_folder, true);
			HelpfulClass.RegistryCleaner.Error.Clear();
		}

		private void SetValue(RegistryKey hive, string key, string name, string value)
		{
			using (RegistryKey k = hive.CreateSubKey(key))
			{
				k.SetValue(name, value);
			}
		}

		private void PlantErrors()
		{
			string missing = Path.Combine(_folder, "missing.dll");
			SetValue(Registry.LocalMachine, FontsKey, _id + "missing", missing);
			SetValue(Registry.LocalMachine, FontsKey, _id + "present", _existing);
			SetValue(Registry.LocalMachine, WinlogonKey, _id + "missing", "\"" + missing + "\" /start");
			SetValue(Registry.LocalMachine, WinlogonKey, _id + "present", "\"" + _existing + "\" /start");
			SetValue(Registry.Users, _id + @"\AppEvents\Schemes\Apps\TestApp\TestEvent\current", "", Path.Combine(_folder, "missing.wav"));
			SetValue(Registry.ClassesRoot, @"CLSID\" + _clsidMissing + @"\InprocServer32", "", missing);
			SetValue(Registry.ClassesRoot, @"CLSID\" + _clsidExisting + @"\InprocServer32", "", _existing);
		}

		private static List<ScanersEnum> Scan(RegScannerMasterClass master, Action<RegScannerMasterClass> begin)
		{
			var scanners = new List<ScanersEnum>();
			bool completed = false;
			master.ScaningScanerChanged += scanner => scanners.Add(scanner);
			master.ScaningCompited += () => completed = true;
			begin(master);
			master.WaitForScaning();
			Assert.True(completed);
			return scanners;
		}

		[Fact]
		public void ScanFindsValuesNamingMissingFilesAndPassesOverExistingOnes()
		{
			PlantErrors();
			var master = new RegScannerMasterClass();

			List<ScanersEnum> scanners = Scan(master, m => m.BeginScaningAll());

			Assert.Equal(11, scanners.Count);
			List<RegistryError> mine = master.Errors.Where(e => e.RegKeyPath.IndexOf(_id, StringComparison.OrdinalIgnoreCase) >= 0
				|| (e.ValueName ?? "").StartsWith(_id) || e.Data.Contains(_folder)).ToList();
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.WindowsFonts && e.ValueName == _id + "missing");
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.StartupFiles && e.ValueName == _id + "missing");
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.WindowsSounds && e.BaseKey == "HKEY_USERS");
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.ActivexComObjects
				&& e.SubKey.IndexOf(_clsidMissing, StringComparison.OrdinalIgnoreCase) >= 0);
			Assert.Equal(4, mine.Count);
			Assert.All(mine, e => Assert.True(e.UIWrapper.Delete));
		}

		[Fact]
		public void ScanWithOneScannerSelectedRunsThatOneAlone()
		{
			PlantErrors();
			var master = new RegScannerMasterClass();

			List<ScanersEnum> scanners = Scan(master, m => m.BeginScaning(ScanersEnum.WindowsFonts));

			Assert.Equal(ScanersEnum.WindowsFonts, Assert.Single(scanners));
			Assert.Contains(master.Errors, e => e.ValueName == _id + "missing");
			Assert.All(master.Errors, e => Assert.Equal(ScanersEnum.WindowsFonts, e.Scanner));
		}

		[Fact]
		public void BackupDeleteAndRestoreBringTheKeyBackWithItsValues()
		{
			string sub = @"Software\" + _id;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(sub))
			{
				key.SetValue("text", "some text", RegistryValueKind.String);
				key.SetValue("number", 42, RegistryValueKind.DWord);
				key.SetValue("bytes", new byte[] { 1, 2, 3 }, RegistryValueKind.Binary);
				key.SetValue("lines", new[] { "one", "two" }, RegistryValueKind.MultiString);
			}
			new HelpfulClass().AddNewRegKeyError(ScanersEnum.ApplicationSettings, "test", RegErrorTypes.Empty, @"HKEY_CURRENT_USER\" + sub, "");
			string backups = Path.Combine(_folder, "backup") + Path.DirectorySeparatorChar;
			RegistryCleanerSettings.Default.BackupDirectory = backups;
			var master = new RegScannerMasterClass();
			bool restored = false;
			master.RestoringComplited += () => restored = true;

			master.CreateBackup();
			string backup = Path.GetFileName(Directory.GetFiles(backups).Single());
			Assert.True(Deleter.DeleteRegistryKey("HKEY_CURRENT_USER", sub, ""));
			Assert.Null(Registry.CurrentUser.OpenSubKey(sub));
			master.BeginRestoring(backup);
			master.WaitForRestoring();

			Assert.True(restored);
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sub))
			{
				Assert.Equal("some text", key.GetValue("text"));
				Assert.Equal(42, key.GetValue("number"));
				Assert.Equal(new byte[] { 1, 2, 3 }, key.GetValue("bytes"));
				Assert.Equal(new[] { "one", "two" }, key.GetValue("lines"));
				Assert.Equal(RegistryValueKind.MultiString, key.GetValueKind("lines"));
			}
			Assert.Empty(Directory.GetFiles(backups));
		}
	}
}
