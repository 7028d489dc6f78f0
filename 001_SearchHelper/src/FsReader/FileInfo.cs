using System.Collections.Generic;

namespace FsReader
{
	/// <summary>
	/// One file or folder found by a FileSystemReader.
	/// </summary>
	public class FileInfo
	{
		public string Name { get; set; }
		public string FullPath { get; set; }
		public bool IsDirectory { get; set; }
		public ulong Size { get; set; }
		public List<FileInfo> ChildFiles { get; set; }
	}
}
