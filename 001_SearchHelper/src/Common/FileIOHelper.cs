using System;
using System.IO;

namespace Common
{
	/// <summary>
	/// Deletes files and folders without throwing.
	/// </summary>
	public static class FileIOHelper
	{
		/// <summary>Deletes a file, read-only too; true when it is gone afterwards.</summary>
		public static bool DeleteFile(string path)
		{
			try
			{
				if (File.Exists(path))
				{
					FileAttributes attributes = File.GetAttributes(path);
					if ((attributes & FileAttributes.ReadOnly) != 0)
						File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
					File.Delete(path);
				}
			}
			catch (Exception)
			{
			}
			return !File.Exists(path);
		}

		public static void DeleteDirectory(string path, bool recursive)
		{
			try
			{
				Directory.Delete(path, recursive);
			}
			catch (Exception)
			{
			}
		}
	}
}
