using System.IO;

namespace FsReader
{
	/// <summary>
	/// Gives the reader of a drive's tree.
	/// </summary>
	public static class FileSystemReaderManager
	{
		public static FileSystemReader GetFileSystemReader(DriveInfo drive)
		{
			return new FileSystemReader(drive.RootDirectory.FullName);
		}
	}
}
