using System;
using System.IO;
using Microsoft.Win32;
using SearchHelper.PrivacyFinder;

namespace Common.Win32
{
    /// <summary>
    /// Removes files, folder contents and registry values; errors are skipped per item
    /// </summary>
    public static class RemovingHelper
    {
        /// <summary>
        /// Deletes the file, or everything under the folder (the folder itself stays)
        /// </summary>
        public static void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else if (Directory.Exists(path))
                {
                    DeleteFolderContent(path);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Deletes the files directly in the folder (or the file itself)
        /// </summary>
        public static void DeleteFileInRoot(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return;
                }
                if (!Directory.Exists(path)) return;
                foreach (string file in Directory.GetFiles(path))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    { }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Deletes all values of "HKEY_...\key", or the one value of "HKEY_...\key*valueName"
        /// </summary>
        public static void DeleteRegKey(string path)
        {
            RegistryKey key = null;
            try
            {
                string keyName = path;
                string valueName = null;
                int idx = path.IndexOf('*');
                if (idx != -1)
                {
                    keyName = path.Substring(0, idx);
                    valueName = path.Substring(idx + 1);
                }

                key = PrivacyInfoRecord.OpenKey(keyName);
                if (key == null) return;

                if (valueName != null)
                {
                    key.DeleteValue(valueName, false);
                    return;
                }
                foreach (string name in key.GetValueNames())
                {
                    try
                    {
                        key.DeleteValue(name, false);
                    }
                    catch
                    { }
                }
            }
            catch
            { }
            finally
            {
                if (key != null) key.Close();
            }
        }

        private static void DeleteFolderContent(string folder)
        {
            string[] files, folders;
            try
            {
                files = Directory.GetFiles(folder);
                folders = Directory.GetDirectories(folder);
            }
            catch
            {
                return;
            }

            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                { }
            }
            foreach (string subFolder in folders)
            {
                try
                {
                    // a junction or symbolic link is removed itself, its target is not touched
                    if ((File.GetAttributes(subFolder) & FileAttributes.ReparsePoint) == 0)
                        DeleteFolderContent(subFolder);
                    Directory.Delete(subFolder, false);
                }
                catch
                { }
            }
        }
    }
}
