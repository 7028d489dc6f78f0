using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Common
{
	/// <summary>
	/// Walks a folder tree and hands the names it finds to a list another thread drains.
	/// </summary>
	public static class ManagedFileIO
	{
		public static void FillListWithFileNames(ref List<string> list, string root, string pattern, AutoResetEvent added,
			bool recursive, bool includeHidden)
		{
			var pending = new Stack<string>();
			pending.Push(root);
			while (pending.Count > 0)
			{
				string folder = pending.Pop();
				var batch = new List<string>();
				try
				{
					foreach (string file in Directory.EnumerateFiles(folder, pattern))
					{
						if (includeHidden || !IsHidden(file))
							batch.Add(file);
					}
					if (recursive)
					{
						foreach (string directory in Directory.EnumerateDirectories(folder))
						{
							if (!IsLink(directory) && (includeHidden || !IsHidden(directory)))
								pending.Push(directory);
						}
					}
				}
				catch (Exception)
				{
				}
				AddBatch(list, batch, added);
			}
		}

		public static void FillListWithDirectoryNames(ref List<string> list, string root, string pattern, AutoResetEvent added)
		{
			var pending = new Stack<string>();
			pending.Push(root);
			while (pending.Count > 0)
			{
				string folder = pending.Pop();
				var batch = new List<string>();
				try
				{
					batch.AddRange(Directory.EnumerateDirectories(folder, pattern));
					foreach (string directory in Directory.EnumerateDirectories(folder))
					{
						if (!IsLink(directory))
							pending.Push(directory);
					}
				}
				catch (Exception)
				{
				}
				AddBatch(list, batch, added);
			}
		}

		private static void AddBatch(List<string> list, List<string> batch, AutoResetEvent added)
		{
			if (batch.Count == 0)
				return;
			lock (list)
			{
				list.AddRange(batch);
			}
			added.Set();
		}

		// An entry gone or unreadable since it was listed counts as hidden and as a link: passed over, not walked.
		private static bool IsHidden(string path)
		{
			try
			{
				return (File.GetAttributes(path) & FileAttributes.Hidden) != 0;
			}
			catch (Exception)
			{
				return true;
			}
		}

		private static bool IsLink(string path)
		{
			try
			{
				return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
			}
			catch (Exception)
			{
				return true;
			}
		}
	}
}
