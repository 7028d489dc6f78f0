using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SearchHelper.Tests
{
	public class DeviceCleanerTests
	{
		// Lower-case names: the scan keeps the paths it finds lower-cased.
		private static string NewRoot()
		{
			string root = Path.Combine(Path.GetTempPath(), "devicecleaner-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			return root;
		}

		private static string Plant(string root, string relative, int size)
		{
			string path = Path.Combine(root, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, new byte[size]);
			return path;
		}

		[Fact]
		public void ScanFindsThePlantedJunkWithItsSizes()
		{
			string root = NewRoot();
			try
			{
				string config = Plant(root, "speedtest.config", 5);
				string report = Plant(root, "throttlesplashreport.png", 7);
				string part = Plant(root, Path.Combine(".download", "part"), 11);
				string nested = Plant(root, Path.Combine(".download", "sub", "nested"), 13);
				// Found three times: by its name, in .download and in the data folder nested in it.
				string inner = Plant(root, Path.Combine(".download", "data", "speedtest.config"), 19);
				string other = Plant(root, "keep.config", 17);

				var cleaner = new DeviceCleaner();
				var done = new ManualResetEvent(false);
				cleaner.ScanComplete += c => done.Set();
				cleaner.StartScan("/");
				// The whole of "/" is walked: 2 to 10 s here, more when others run tests at the same time.
				Assert.True(done.WaitOne(60000));

				Assert.Equal(5, cleaner.CleanTrashes[config]);
				Assert.Equal(7, cleaner.CleanTrashes[report]);
				Assert.Equal(11, cleaner.CleanTrashes[part]);
				Assert.Equal(13, cleaner.CleanTrashes[nested]);
				Assert.Equal(19, cleaner.CleanTrashes[inner]);
				Assert.Equal(cleaner.CleanTrashes.Values.Sum(), cleaner.TrashSize);
				Assert.False(cleaner.CleanTrashes.ContainsKey(other));
				Assert.Contains(Path.Combine(root, ".download"), cleaner.DirectoriesToDelete);
				Assert.Contains(Path.Combine(root, ".download", "sub"), cleaner.DirectoriesToDelete);
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void ScanGoesOnPastJunkNamesThatDifferOnlyInCase()
		{
			string root = NewRoot();
			try
			{
				Plant(root, "speedtest.config", 5);
				Plant(root, "SpeedTest.config", 5);
				string part = Plant(root, Path.Combine(".download", "part"), 11);

				var cleaner = new DeviceCleaner();
				cleaner.StartScan("/", true);
				Assert.Equal(11, cleaner.CleanTrashes[part]);
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		// Cleans only the planted a (10), b (20) and c (30) of root/.download, then reports what CleanFinished said.
		private static object[] CleanPlanted(string root, long availableSize, out double lastProgress)
		{
			string folder = Path.Combine(root, ".download");
			var cleaner = new DeviceCleaner
			{
				CleanTrashes = new Dictionary<string, long>
				{
					{ Plant(folder, "a", 10), 10 },
					{ Plant(folder, "b", 20), 20 },
					{ Plant(folder, "c", 30), 30 }
				},
				DirectoriesToDelete = new List<string> { folder },
				TrashSize = 60
			};
			object[] finished = null;
			double progress = 0;
			var done = new ManualResetEvent(false);
			cleaner.CleanProgressChanged = p => progress = p;
			cleaner.CleanFinished = (size, count, trashesBreached, deleteBreached) =>
			{
				finished = new object[] { size, count, trashesBreached, deleteBreached };
				done.Set();
			};
			cleaner.StartClean(availableSize);
			Assert.True(done.WaitOne(20000));
			lastProgress = progress;
			return finished;
		}

		[Fact]
		public void CleanDeletesAllItsEntriesThenTheirFolders()
		{
			string root = NewRoot();
			try
			{
				Assert.Equal(new object[] { 60L, 3, false, false }, CleanPlanted(root, -1, out double progress));
				Assert.Equal(100, progress);
				Assert.False(Directory.Exists(Path.Combine(root, ".download")));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void CleanPassesOverAFileLargerThanTheRoomLeftAndKeepsTheFolder()
		{
			string root = NewRoot();
			try
			{
				// 40 bytes of room: a and b fit, then c (30) is larger than the 10 left.
				Assert.Equal(new object[] { 30L, 2, true, false }, CleanPlanted(root, 40, out double progress));
				string folder = Path.Combine(root, ".download");
				Assert.False(File.Exists(Path.Combine(folder, "a")));
				Assert.False(File.Exists(Path.Combine(folder, "b")));
				Assert.True(File.Exists(Path.Combine(folder, "c")));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void SearchListsFilesOrFoldersMatchingAnyPatternOrAllWithoutOne()
		{
			string root = NewRoot();
			try
			{
				string a = Plant(root, "a.txt", 1);
				string b = Plant(root, Path.Combine("sub", "b.log"), 1);
				string c = Plant(root, Path.Combine("sub", "deeper", "c.txt"), 1);
				string sub = Path.Combine(root, "sub");
				string deeper = Path.Combine(sub, "deeper");

				Func<List<string>, bool, string[]> search = (patterns, files) =>
					DeviceCleaner.Search(root, patterns, files).OrderBy(p => p).ToArray();
				Assert.Equal(new[] { a, b, c }.OrderBy(p => p), search(null, true));
				Assert.Equal(new[] { a, c }.OrderBy(p => p), search(new List<string> { @"\.TXT$", "nomatch" }, true));
				Assert.Equal(new[] { sub, deeper }.OrderBy(p => p), search(new List<string>(), false));
				Assert.Equal(new[] { deeper }, search(new List<string> { "deep" }, false));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}
}
