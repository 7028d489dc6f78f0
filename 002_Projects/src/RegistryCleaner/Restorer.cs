/*
 * Rolls registry changes back from XML backups in the backup directory. Restore picks the named
 * backup plus every file whose name ranks above it, then replays them from the highest name down
 * to the chosen one. RestoreBackup recreates each recorded key with its values and deletes the
 * file once all of its keys could be created. Pausing and progress reports go through the shared
 * RegScannerMasterClass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Common;
using Microsoft.Win32;

namespace RegistryCleaner
{
    public class Restorer
    {
        private readonly RegScannerMasterClass RegScannerMasterClass;

        public static string k19 = "";

        public Restorer(RegScannerMasterClass regScannerMasterClass)
        {
            RegScannerMasterClass = regScannerMasterClass;
        }

        public void Restore(string backupFileName)
        {
            var backupFolder = new DirectoryInfo(RegistryCleanerSettings.Default.BackupDirectory);
            var allBackupFiles = new List<FileInfo>(backupFolder.GetFiles());
            // An unknown file name ends the call with nothing restored.
            if (!allBackupFiles.Exists(x => x.Name == backupFileName)) return;
            var file = allBackupFiles.Find(x => x.Name == backupFileName);

            var comparer = new FileNameComparer();

            // Drops files that FileNameComparer ranks below the chosen one, keeping the chosen
            // file and every file that sorts after it. Example: with b1, b2 and b3 and b2 chosen,
            // b2 and b3 remain, and the loop below restores b3 first, then b2.
            allBackupFiles.RemoveAll(x => comparer.Compare(x, file) == -1);
                            

            allBackupFiles.Sort(new FileNameComparer());

            // Restores the last remaining file each time, which after the sort is the one with the
            // highest name.
            while (allBackupFiles.Count > 0)
            {
                RestoreBackup(allBackupFiles[allBackupFiles.Count - 1].FullName);
                allBackupFiles.RemoveAt(allBackupFiles.Count - 1);
            }
        }

        private void RestoreBackup(string backupFilePath)
        {
            if (string.IsNullOrEmpty(backupFilePath)) return;
            Logger.Log(EmbeddedStrings.StringTable.Get(839));
            var ser = new XmlSerializer(typeof(XmlRegistryError[]));

            XmlRegistryError[] array;
            using (var reader = new StreamReader(backupFilePath))
            {
                // DTD processing is off and no resolver is set, so the reader fetches no external
                // entities while parsing the backup.
                var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                array = ser.Deserialize(xmlReader) as XmlRegistryError[];
            }
            // A null or empty result becomes an empty array; with no entries, allRestored stays
            // true and the file is deleted.
            if (array == null || array.Length == 0)
                array = new XmlRegistryError[0];

            bool allRestored = true;
            for (int i = 0; i < array.Length; i++)
            {
                string baseKey = array[i].BaseKey;
                string subKey = array[i].SubKey;
                RegistryKey key = null;

                RegScannerMasterClass.WaitWhilePause();
                RegScannerMasterClass.InvokeRestoringRegKeyChangedDelegate(baseKey + EmbeddedStrings.StringTable.Get(950) + subKey);
                
                try
                {
                    // The hive name is compared in upper case, and a name matching none of the
                    // five roots leaves key null, which counts as a failure.
                    baseKey = baseKey.ToUpper();
                    
                    // CreateSubKey opens the key if it exists and creates it otherwise, with write
                    // access to the whole subtree.
                    if (baseKey.CompareTo("HKEY_CLASSES_ROOT") == 0)
                        key = Registry.ClassesRoot.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);


                    if (baseKey.CompareTo("HKEY_CURRENT_USER") == 0)
                        key = Registry.CurrentUser.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (baseKey.CompareTo("HKEY_LOCAL_MACHINE") == 0)
                        key = Registry.LocalMachine.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (baseKey.CompareTo("HKEY_USERS") == 0)
                        key = Registry.Users.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (baseKey.CompareTo("HKEY_CURRENT_CONFIG") == 0)
                        key = Registry.CurrentConfig.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                catch (Exception) { }
                // An exception from CreateSubKey also leaves key null, which clears allRestored
                // without stopping the loop.
                allRestored &= key != null;


                // Each stored value is written back with its recorded name, data and type.
                if (key != null && array[i].Values != null)
                {
                    foreach (XmlRegistryKeyValue value in array[i].Values)
                        key.SetValue(value.Name, value.Value, value.Type);

                }
                if (key != null)
                    key.Close();

            }

            if (allRestored) // a key that could not be created keeps its backup
                DeleteBackupFile(backupFilePath);
            Logger.Log(EmbeddedStrings.StringTable.Get(96));
        }

        /// <summary>
        /// A failed delete is ignored and leaves the backup on disk.
        /// </summary>
        private void DeleteBackupFile(string backupFile)
        {
            try
            {
                File.Delete(backupFile);
            }
            catch
            {
                return;
            }
        }

        #region Nested type: FileNameComparer

        /// <summary>
        /// Puts null first, then orders by file name using string.CompareTo, which compares by the
        /// current culture.
        /// </summary>
        private class FileNameComparer : IComparer<FileInfo>
        {
            #region IComparer<FileInfo> Members

            public int Compare(FileInfo x, FileInfo y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }
                return x.Name.CompareTo(y.Name);
            }

            #endregion
        }

        #endregion
    }
}
