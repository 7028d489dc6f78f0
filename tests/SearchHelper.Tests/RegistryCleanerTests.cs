using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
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
		private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private const string SharedDllsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs";
		private const string Drivers32Key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Drivers32";
		private const string HelpFilesKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths";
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
			foreach (string key in new[] { FontsKey, WinlogonKey, RunKey, SharedDllsKey, Drivers32Key, HelpFilesKey })
			{
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key, true))
				{
					foreach (string name in k == null ? new string[0] : k.GetValueNames().Where(n => n.Contains(_id)).ToArray())
					{
						k.DeleteValue(name);
					}
				}
			}
			Registry.Users.DeleteSubKeyTree(_id, false);
			Registry.Users.DeleteSubKeyTree(_id + "apps", false);
			Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + _clsidMissing, false);
			Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + _clsidExisting, false);
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + _id, false);
			Directory.Delete(_folder, true);
			HelpfulClass.RegistryCleaner.Error.Clear();
		}

		private void SetValue(RegistryKey hive, string key, string name, object value)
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
			// Logon settings that name no file, and Userinit's list form, are no startup errors.
			SetValue(Registry.LocalMachine, WinlogonKey, _id + "number", 1);
			SetValue(Registry.LocalMachine, WinlogonKey, _id + "text", "0 0 0");
			SetValue(Registry.LocalMachine, WinlogonKey, _id + "list", _existing + ",");
			SetValue(Registry.LocalMachine, RunKey, _id + "missing", "\"" + missing + "\" /start");
			SetValue(Registry.LocalMachine, RunKey, _id + "bare", "nosuchprog" + _id + " -x"); // in no folder and no PATH folder
			SetValue(Registry.LocalMachine, SharedDllsKey, missing, 1);
			SetValue(Registry.LocalMachine, SharedDllsKey, _existing, 1);
			SetValue(Registry.LocalMachine, Drivers32Key, _id + "missing", missing);
			SetValue(Registry.LocalMachine, Drivers32Key, _id + "present", _existing);
			// A help file's name and its folder: an error only when the file is in neither.
			File.WriteAllText(Path.Combine(_folder, _id + ".hlp"), "x");
			SetValue(Registry.LocalMachine, HelpFilesKey, _id + ".hlp", _folder);
			SetValue(Registry.LocalMachine, HelpFilesKey, _id + "missing.hlp", _folder);
			// The machine's uninstall list is missing: the user's is still scanned (an empty entry is an error).
			Registry.Users.CreateSubKey(_id + @"apps\ApplicationInfo_STR_40\EmptyProgram").Close();
			SetValue(Registry.Users, _id + @"\AppEvents\Schemes\Apps\TestApp\TestEvent\.Current", "", Path.Combine(_folder, "missing.wav"));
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
			Assert.False(master.ScanerIsOnWorkingState);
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
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.StartupFiles && e.ValueName == _id + "missing" && e.RegKeyPath.EndsWith(WinlogonKey, StringComparison.OrdinalIgnoreCase));
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.StartupFiles && e.ValueName == _id + "missing" && e.RegKeyPath.EndsWith(RunKey, StringComparison.OrdinalIgnoreCase));
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.StartupFiles && e.ValueName == _id + "bare");
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.SharedDLLs && e.ValueName == Path.Combine(_folder, "missing.dll"));
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.SystemDrivers && e.ValueName == _id + "missing");
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.WindowsHelpFiles && e.ValueName == _id + "missing.hlp");
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.ApplicationInfo && e.RegKeyPath.EndsWith("EmptyProgram", StringComparison.OrdinalIgnoreCase));
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.WindowsSounds && e.BaseKey == "HKEY_USERS");
			Assert.Contains(mine, e => e.Scanner == ScanersEnum.ActivexComObjects
				&& e.SubKey.IndexOf(_clsidMissing, StringComparison.OrdinalIgnoreCase) >= 0);
			Assert.Equal(10, mine.Count);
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
			Assert.Equal("", RegistryCleanerSettings.Default.BackupFile);
			string backup = Path.GetFileName(Directory.GetFiles(backups).Single());
			Assert.True(Deleter.DeleteRegistryKey("HKEY_CURRENT_USER", sub, ""));
			Assert.Null(Registry.CurrentUser.OpenSubKey(sub));

			// A key that cannot be created (a file stands where Mono keeps it) keeps the backup for a later restore.
			string blocker = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mono", "registry", "CurrentUser", "software", _id.ToLowerInvariant());
			File.WriteAllText(blocker, "");
			master.BeginRestoring(backup);
			master.WaitForRestoring();
			File.Delete(blocker);
			Assert.True(restored);
			Assert.Null(Registry.CurrentUser.OpenSubKey(sub));
			Assert.Single(Directory.GetFiles(backups));

			master.BeginRestoring(backup);
			master.WaitForRestoring();
			Assert.False(master.RestorerIsOnWorkingState);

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

		[Fact]
		public void StartingAgainOrStoppingEndsTheRunningScanAndReportsItStopped()
		{
			var master = new RegScannerMasterClass();
			var states = new List<bool>();
			var started = new ManualResetEvent(false);
			master.ScaningStateChanged += s => states.Add(s);
			master.ScaningScanerChanged += s => { try { started.Set(); } finally { Thread.Sleep(300); } }; // a stop waits out a finally
			master.BeginScaningAll();
			Thread first = master.ScaningThread;
			started.WaitOne();

			master.BeginScaningAll();
			Assert.False(first.IsAlive);
			master.StopScaning();

			Assert.False(master.ScanerIsOnWorkingState);
			Assert.Equal(new[] { true, false, true, false }, states);
		}

		[Fact]
		public void RecentDocumentsOfAUserAreLookedUpInThatUsersRecentFolder()
		{
			string explorer = _id + @"\Software\Microsoft\Windows\CurrentVersion\Explorer";
			string recent = Path.Combine(_folder, "recent");
			SetValue(Registry.Users, explorer + @"\Shell Folders", "Recent", recent);
			File.WriteAllText(string.Format(@"{0}\{1}.lnk", recent, "kept.txt"), "x"); // the scanner's form of the path
			SetValue(Registry.Users, explorer + @"\RecentDocs\.txt", "0", Encoding.Unicode.GetBytes("kept.txt\0"));
			SetValue(Registry.Users, explorer + @"\RecentDocs\.txt", "1", Encoding.Unicode.GetBytes("gone.txt\0"));
			var master = new RegScannerMasterClass();

			Scan(master, m => m.BeginScaning(ScanersEnum.UserMRULists));

			Assert.Equal(new[] { "gone.txt" }, master.Errors.Where(e => e.RegKeyPath.IndexOf(_id, StringComparison.OrdinalIgnoreCase) >= 0).Select(e => e.Data));
		}
	}
}
