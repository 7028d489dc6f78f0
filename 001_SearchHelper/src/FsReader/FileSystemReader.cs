using System;
using System.Collections.Generic;
using System.IO;

namespace FsReader
{
	/// <summary>
	/// Reads every file and folder below a root; links are listed but not followed, unreadable folders are skipped.
	/// </summary>
	public class FileSystemReader
	{
		private readonly string root;

		public FileSystemReader(string root)
		{
			this.root = root;
		}

		public event Action<int> FileCountDetermined;

		/// <summary>The entries of each folder, keyed by the folder's full path.</summary>
		public Dictionary<string, List<FileInfo>> Files { get; private set; }

		public int FindFiles()
		{
			Files = new Dictionary<string, List<FileInfo>>();
			if (!Directory.Exists(root))
				return -1;

			int count = 0;
			var pending = new Stack<FileInfo>();
			pending.Push(new FileInfo { Name = root, FullPath = root, IsDirectory = true, ChildFiles = new List<FileInfo>() });
			while (pending.Count > 0)
			{
				FileInfo folder = pending.Pop();
				try
				{
					foreach (FileSystemInfo entry in new DirectoryInfo(folder.FullPath).EnumerateFileSystemInfos())
					{
						FileInfo info = ReadEntry(entry, out bool isLink);
						if (info == null)
							continue;
						folder.ChildFiles.Add(info);
						if (info.IsDirectory && !isLink)
							pending.Push(info);
					}
				}
				catch (Exception)
				{
					if (folder.FullPath == root)
						return -1;
				}
				Files[folder.FullPath] = folder.ChildFiles;
				count += folder.ChildFiles.Count;
			}

			if (FileCountDetermined != null)
				FileCountDetermined(count);
			return count;
		}

		private static FileInfo ReadEntry(FileSystemInfo entry, out bool isLink)
		{
			isLink = false;
			try
			{
				FileAttributes attributes = entry.Attributes;
				isLink = (attributes & FileAttributes.ReparsePoint) != 0;
				bool isDirectory = (attributes & FileAttributes.Directory) != 0;
				return new FileInfo
				{
					Name = entry.Name,
					FullPath = entry.FullName,
					IsDirectory = isDirectory,
					Size = isDirectory || isLink ? 0 : (ulong)((System.IO.FileInfo)entry).Length,
					ChildFiles = new List<FileInfo>()
				};
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
