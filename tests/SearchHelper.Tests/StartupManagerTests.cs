using System;
using System.IO;
using Microsoft.Win32;
using SearchHelper.StartupManager;
using Xunit;
using Manager = SearchHelper.StartupManager.StartupManager;

namespace SearchHelper.Tests
{
	public class StartupManagerTests : IDisposable
	{
		private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "StartupTests" + Guid.NewGuid().ToString("N"));
		private readonly string _withArgs = "StartupTestArgs" + Guid.NewGuid().ToString("N");
		private readonly string _noArgs = "StartupTestNoArgs" + Guid.NewGuid().ToString("N");
		private readonly string _file;
		private readonly string _xml;

		public StartupManagerTests()
		{
			Directory.CreateDirectory(_folder);
			_file = Path.Combine(_folder, "app.exe");
			_xml = Path.Combine(_folder, "disabled.xml");
			File.WriteAllText(_file, "");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
			{
				key.SetValue(_withArgs, "\"" + _file + "\" /min --tray");
				key.SetValue(_noArgs, _file);
			}
		}

		public void Dispose()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey, true))
			{
				key.DeleteValue(_withArgs, false);
				key.DeleteValue(_noArgs, false);
			}
			Directory.Delete(_folder, true);
		}

		private static string ReadRun(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
			{
				return (string)key.GetValue(name);
			}
		}

		/// <summary>
		/// The group of the planted file, checked to hold the two planted entries once each.
		/// </summary>
		private StartupGroupedElement Group(Manager manager)
		{
			StartupGroupedElement group = manager.Elements.Find(g => g.FilePath == _file);
			Assert.NotNull(group);
			Assert.Equal(2, group.Elements.Count);
			Assert.All(group.Elements, e => Assert.Equal(_file, e.FilePath));
			Assert.Equal("/min --tray", group.Elements.Find(e => e.Value == _withArgs).Arguments);
			Assert.Equal("", group.Elements.Find(e => e.Value == _noArgs).Arguments);
			return group;
		}

		[Fact]
		public void LoadListsRunValuesGroupedByFile()
		{
			// a program named without a folder is found in the PATH folders
			string pathFolder = Directory.CreateDirectory(Path.Combine(_folder, "bin")).FullName;
			string program = "StartupTestOnPath" + Guid.NewGuid().ToString("N");
			File.WriteAllText(Path.Combine(pathFolder, program), "");
			string oldPath = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", pathFolder + Path.PathSeparator + oldPath);
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
			{
				key.SetValue(program, program + " -c true");
			}
			var manager = new Manager(_xml);
			try
			{
				manager.Load();
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", oldPath);
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey, true))
				{
					key.DeleteValue(program, false);
				}
			}

			StartupGroupedElement group = Group(manager);
			Assert.All(group.Elements, e => Assert.True(e.IsEnabled));
			Assert.All(group.Elements, e => Assert.Equal(StartupSection.CurrentUser, e.Section));
			StartupElement byName = manager.Elements.Find(g => g.FilePath == program).Elements[0];
			Assert.Equal(program, byName.Value);
			Assert.Equal("-c true", byName.Arguments);
		}

		[Fact]
		public void DisableKeepsEntriesInXmlAndEnableWritesThemBack()
		{
			var manager = new Manager(_xml);
			manager.Load();
			manager.ToggleElementEnable(Group(manager));
			Assert.Null(ReadRun(_withArgs));
			Assert.Null(ReadRun(_noArgs));

			manager = new Manager(_xml);
			manager.Load();
			StartupGroupedElement disabled = Group(manager);
			Assert.False(disabled.IsEnabled);

			manager.ToggleElementEnable(disabled);
			Assert.Equal("\"" + _file + "\" /min --tray", ReadRun(_withArgs));
			Assert.Equal("\"" + _file + "\"", ReadRun(_noArgs));

			manager.Load();
			Assert.All(Group(manager).Elements, e => Assert.True(e.IsEnabled));
		}

		[Fact]
		public void DisableKeepsTheEntryWhenTheXmlFileCannotBeWritten()
		{
			var manager = new Manager(Path.Combine(_folder, "missing", "disabled.xml"));
			manager.Load();
			StartupGroupedElement group = Group(manager);
			manager.ToggleElementEnable(group);
			Assert.True(group.IsEnabled);
			Assert.Equal("\"" + _file + "\" /min --tray", ReadRun(_withArgs));
			Assert.Equal(_file, ReadRun(_noArgs));
		}

		[Fact]
		public void NormalFilePathDropsTheQuotesAndArguments()
		{
			Assert.Equal(@"C:\a b\app.exe", Manager.GetNormalFilePath("\"C:\\a b\\app.exe\" /min"));
			Assert.Equal(@"C:\app.exe", Manager.GetNormalFilePath(@"C:\app.exe ""x"""));
		}
	}
}
