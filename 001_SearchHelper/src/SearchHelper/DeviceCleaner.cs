using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Management;
using Common;

using FsReader;
using FileInfo = FsReader.FileInfo;

namespace SearchHelper
{
    /// <summary>
    /// Scans one drive for listed file and folder names and deletes what was found on a background
    /// thread. A scan fills CleanTrashes, DirectoriesToDelete and TrashSize, and a clean reads
    /// them, so a scan must finish before StartClean.
    /// </summary>
    public class DeviceCleaner
    {
        public delegate void ScanCompleteHandler(DeviceCleaner deviceCleaner);
        public event ScanCompleteHandler ScanComplete;
        public Action<double> CleanProgressChanged;
        public CleanFinishedWithItemsNumberAction CleanFinished;

        private long trashSize;
        public long TrashSize
        {
            get { return trashSize; }
            set { trashSize = value;}
        }

        public Dictionary<string, long> CleanTrashes { get; set; }

        public List<string> DirectoriesToDelete { get; set; }

        private Thread scanningThread;

        private Thread cleaningThread;    
        public bool cleaningInProgress;

        #region Services

        /// <summary>
        /// Returns null for empty input, input with a quote, no match or any WMI error. Otherwise
        /// it returns two items: the Dependent value and the first related process caption with a
        /// trailing backslash.
        /// </summary>
        public static string[] GetRemovedDriverLoaded(string driverLoad)
        {
            if (String.IsNullOrEmpty(driverLoad))
                return null;
            // The value is placed inside a quoted WQL literal, so a quote in it would end the
            // literal early.
            if (driverLoad.IndexOf('\'') >= 0 || driverLoad.IndexOf('"') >= 0)
                return null;
            string[] currentDriverLoad = new string[2];

            try
            {
                // Backslashes are doubled because WQL string literals treat a backslash as an
                // escape.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"\\.\root\CIMV2;SELECT Dependent FROM Win32_DependentService WHERE Antecedent=""Win32_BaseService.Name='"
                    + driverLoad.Replace(@"\", @"\\") + @"'""");
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject item in collection)
                {
                    currentDriverLoad[0] = item["Dependent"].ToString();
                    ManagementObjectCollection services = item.GetRelated("Win32_Service");
                    foreach (ManagementObject service in services)
                    {
                        ManagementObjectCollection processes = service.GetRelated("Win32_Process");
                        foreach (ManagementBaseObject process in processes)
                        {
                            currentDriverLoad[1] = process["Caption"].ToString() + @"\";
                            // Returns at the first process found. A dependent with no service
                            // process only overwrites item 0 and the loop moves on.
                            return currentDriverLoad;
                        }
                    }
                }
            }
            catch(Exception) { }

            return null;
        }

        #endregion

        #region Scan

        /// <summary>
        /// Keys are lowercased names, so every lookup must use a lowercase key. Entries with the
        /// same name in different folders share one list.
        /// </summary>
        void AddEntry(Dictionary<string, List<FileInfo>> table, FileInfo info)
        {
            List<FileInfo> list;
            string key = info.Name.ToLower();
            if (!table.TryGetValue(key, out list))
            {
                list = new List<FileInfo>();
                table.Add(key, list);
            }
            list.Add(info);
        }
     
        /// <summary>
        /// An empty driveName returns before the reset, so the previous results are kept. After the
        /// reset, a failed read or any exception leaves the results empty or partial, because
        /// errors are swallowed.
        /// </summary>
        private void FindItemsToClean(string driveName)
        {
            if (String.IsNullOrEmpty(driveName))
                return;

            var dirs = new List<string> {
                "{GUID}",
                ".download",
                ".ms|AdvFlash_nosearch",
                "data"
            };

            var files = new List<string> {
                "a.ms",
                "throttlesplashreport.png",
                "speedtest.shm.168",
                "speedtest.config"
                        
            }; 
            var topFolders = new List<string> {
                driveName + "",
                driveName + "",
                driveName + "",
                driveName + ""
            };
            try
            {
                // An enumeration failure is swallowed, so the scan still runs with the fixed name
                // lists.
                string[] folders = Directory.GetDirectories(driveName + "\\", ".SES*",
                      SearchOption.TopDirectoryOnly);
                topFolders.AddRange(folders);

                folders = Directory.GetDirectories(driveName, "{????????-????-????-????-????????????}",
                    SearchOption.TopDirectoryOnly);

                foreach (string folderPath in folders)
                {
                    // Keeps only names exactly as long as the pattern, which is 38 characters.
                    if (Path.GetFileName(folderPath).Length == 38)
                    {
                        dirs.Add(Path.GetFileName(folderPath));
                    }
                }
            }
            catch { }


            CleanTrashes = new Dictionary<string, long>();
            DirectoriesToDelete = new List<string>();
            TrashSize = 0;

            #region internal_finding_function
            Dictionary<string, List<FileInfo>> files_table = null;
            Dictionary<string, List<FileInfo>> directories_table = null;
            // Both tables exist only after the reader raises FileCountDetermined. It must fire
            // before Files is walked. Each table gets half the count as initial capacity.
            Action<int> onFileCountDetermined = delegate(int count)
            {
                files_table = new Dictionary<string, List<FileInfo>>(count / 2);
                directories_table = new Dictionary<string, List<FileInfo>>(count / 2);
            };
            #endregion

            try
            {
                string drivePath = driveName.TrimEnd('\\');

                DriveInfo drive = new DriveInfo(drivePath);
                var reader = FileSystemReaderManager.GetFileSystemReader(drive);
                reader.FileCountDetermined += onFileCountDetermined;
                int count = reader.FindFiles();

                // A negative count means the reader failed. The results stay empty.
                if (count < 0)
                    return;

                foreach (var entries in reader.Files.Values)
                {
                    foreach (var fi in entries)
                    {
                        if (fi.IsDirectory)
                            AddEntry(directories_table, fi);
                        else
                            AddEntry(files_table, fi);
                    }
                }

                #region finding all files to delete
                // FindFiles does not lowercase its names, so the names in files must already be
                // lowercase to match the table keys.
                foreach (KeyValuePair<string, ulong> item in FindFiles(files_table, files))
                {
                    long value = (long)item.Value;
                    if (CleanTrashes.ContainsKey(item.Key.ToLower()))
                        continue; // the same path in another letter case
                    CleanTrashes.Add(item.Key.ToLower(), value);
                    TrashSize += value;
                }

                var directoryInfos = FindFileInfos(directories_table, dirs);

                foreach (FileInfo item in directoryInfos)
                {
                    DirectoriesToDelete.Add(item.FullPath.ToLower());

                    var list = new List<string>();
                    // Takes the whole subtree. Files go to CleanTrashes, and subfolders go to
                    // DirectoriesToDelete after their own contents.
                    foreach (KeyValuePair<string, ulong> file in FindFilesInDir(item, ref list))
                    {
                        long size = (long)file.Value;
                        if (CleanTrashes.ContainsKey(file.Key.ToLower()))
                            continue; // already found in an outer folder or by its name
                        CleanTrashes.Add(file.Key.ToLower(), size);
                        TrashSize += size;
                    }

                    DirectoriesToDelete.AddRange(list);
                }

                // A top folder is matched by name and then by full path, ignoring case. Same-named
                // folders elsewhere are not taken. Only the folder's subfolders are queued here,
                // not the folder itself.
                foreach (string item in topFolders)
                {
                    string name = Path.GetFileName(item);
                    if (name != null)
                    {
                        List<FileInfo> found;
                        if (directories_table.TryGetValue(name.ToLower(), out found))
                        {
                            foreach (FileInfo folder in found)
                            {
                                if ((string.Compare(folder.FullPath, item, true) == 0))
                                {
                                    var list = new List<string>();

                                    foreach (KeyValuePair<string, ulong> file in FindFilesInDir(folder, ref list))
                                    {
                                        long size = (long)file.Value;
                                        if (CleanTrashes.ContainsKey(file.Key.ToLower()))
                                            continue;
                                        CleanTrashes.Add(file.Key.ToLower(), size);
                                        TrashSize += size;
                                    }

                                    DirectoriesToDelete.AddRange(list);
                                }
                            }
                        }
                    }
                }


                #endregion
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Recursive. Each subfolder is appended after its descendants. Add throws if a full path
        /// repeats. A null list is replaced, which is why it is passed by ref.
        /// </summary>
        Dictionary<string, ulong> FindFilesInDir(FileInfo dir, ref List<string> foundedDirectories)
        {
            Dictionary<string, ulong> filesFounded = new Dictionary<string, ulong>();
            if (foundedDirectories == null)
                foundedDirectories = new List<string>();

            foreach (var fi in dir.ChildFiles)
            {
                if (!fi.IsDirectory)
                    filesFounded.Add(fi.FullPath, fi.Size);
                else
                {
                    var kvs = FindFilesInDir(fi, ref foundedDirectories);

                    foreach (KeyValuePair<string, ulong> kv in kvs)
                    {
                        filesFounded.Add(kv.Key, kv.Value);
                    }

                    foundedDirectories.Add(fi.FullPath);
                }
            }

            return filesFounded;
        }

        /// <summary>
        /// Returns every entry with a listed name, from any folder. Both switch branches have the
        /// same effect.
        /// </summary>
        List<FileInfo> FindFileInfos(Dictionary<string, List<FileInfo>> table, List<string> itemsToBeFound)
        {
            var infos = new List<FileInfo>();

            foreach (var item in itemsToBeFound)
            {
                List<FileInfo> founded;
                //scan for exactly match
                if (table.TryGetValue(item.ToLower(), out founded))
                {
                    switch (founded.Count)
                    {
                        case 1:
                            infos.Add(founded[0]);
                            continue;
                        default:
                            infos.AddRange(founded);
                            continue;
                    }
                }
            }

            return infos;
        }

        /// <summary>
        /// Add throws if two matches share a full path.
        /// </summary>
        Dictionary<string, ulong> FindFiles(Dictionary<string, List<FileInfo>> table, List<string> itemsToBeFound)
        {
            var filesFounded = new Dictionary<string, ulong>();

            foreach (var item in itemsToBeFound)
            {
                List<FileInfo> founded;
                //scan for exactly match
                if (table.TryGetValue(item, out founded))
                {
                    switch (founded.Count)
                    {
                        case 1:
                            filesFounded.Add(founded[0].FullPath, founded[0].Size);
                            continue;
                        default:
                            foreach (var fi in founded)
                                filesFounded.Add(fi.FullPath, fi.Size);
                            continue;
                    }
                }

            }

            return filesFounded;
        }

        /// <summary>
        /// Aborts any running scan first. With needJoin, the scan and ScanComplete run on the
        /// caller's thread. Otherwise they run on a background thread.
        /// </summary>
        public void StartScan(string driveName, bool needJoin = false)
        {
            StopScan();

            if (needJoin)
            {
                Scan(driveName);
                return;
            }
            scanningThread = new Thread(new ParameterizedThreadStart(Scan));
            scanningThread.IsBackground = true;
            scanningThread.Start(driveName);
        }

        public void StopScan()
        {
            try
            {
                if (scanningThread != null)
                    scanningThread.Abort();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// ScanComplete is raised even when the scan found nothing or failed inside. It is not
        /// raised for a null, empty or non-string parameter.
        /// </summary>
        private void Scan(object parameter)
        {
            string driveLetter = parameter as string;

            if (String.IsNullOrEmpty(driveLetter))
                return;

            FindItemsToClean(driveLetter);

            if (ScanComplete != null)
                ScanComplete(this);
        }

        #endregion

        /// <summary>
        /// A filler thread adds names to foundedFiles while this loop drains them. A name is kept
        /// if any pattern matches it, ignoring case. A null or empty pattern list keeps every name.
        /// </summary>
        public static List<string> Search(string root, List<string> customSearchFile, bool sarchFiles)
        {
            List<string> list = new List<string>();

            bool useCustom = customSearchFile != null && customSearchFile.Count > 0;

            List<Regex> regs = null;
            if (useCustom)
            {
                regs = new List<Regex>();

                foreach (string item in customSearchFile)
                    regs.Add(new Regex(item, RegexOptions.IgnoreCase));
            }

            List<string> foundedFiles = new List<string>();
            AutoResetEvent filesAdded = new AutoResetEvent(false);
            // Starts true so the first pass runs without waiting. It is set again after each
            // non-empty drain. The loop ends only when the thread is done and a pass drains
            // nothing.
            bool isIo = true;
            Thread searchThread = null;
            if (sarchFiles)
            {
                searchThread = new Thread(delegate()
                {
                    Common.ManagedFileIO.FillListWithFileNames(ref foundedFiles, root, "*", filesAdded, true,
                                                               true);
                });
            }
            else
            {
                searchThread = new Thread(delegate()
                {
                    Common.ManagedFileIO.FillListWithDirectoryNames(ref foundedFiles, root, "*", filesAdded);
                });
            }

            searchThread.IsBackground = true;
            searchThread.Start();
            while (searchThread.IsAlive || isIo || foundedFiles.Count > 0)
            {
                if (isIo || foundedFiles.Count > 0 || filesAdded.WaitOne(100, true))
                {
                    isIo = false;
                    string[] collected;
                    // The copy and the clear happen under one lock on the list, so no name is
                    // dropped between them.
                    lock (foundedFiles)
                    {
                        collected = new string[foundedFiles.Count];
                        if (foundedFiles.Count > 0)
                        {
                            foundedFiles.CopyTo(collected);
                            foundedFiles.Clear();
                            isIo = true;
                        }
                    }
                    if (useCustom)
                    {
                        for (int i = 0; i < collected.Length; i++)
                        {
                            foreach (Regex item in regs)
                            {
                                if (item.IsMatch(collected[i]))
                                {
                                    list.Add(collected[i]);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        list.AddRange(collected);
                    }
                }
            }
            return list;
        }

        #region Clean

        /// <summary>
        /// A negative availableSize means no limit. Otherwise a file larger than the remaining
        /// budget is skipped and trashesBreached is set. File deletion fills 0 to 95 percent, and
        /// events fire only after a rise of at least 0.5 points.
        /// </summary>
        public void StartClean(long availableSize)
        {
            cleaningThread = new Thread(delegate()
                                            {
                                                cleaningInProgress = true;
                                                bool deleteBreached = false, trashesBreached = false;
                                                long cleanedSize = 0;
                                                int cleanedCount = 0;
                                                double lastProgressPercent = 0.0;
                                                foreach (KeyValuePair<string, long> item in CleanTrashes)
                                                {
                                                    if (availableSize >= 0)
                                                    {
                                                        if (item.Value > availableSize)
                                                        {
                                                            trashesBreached = true;
                                                            continue;
                                                        }
                                                    }
                                                  
                                                    if (FileIOHelper.DeleteFile(item.Key))
                                                    {
                                                        availableSize -= item.Value;
                                                        cleanedSize += item.Value;
                                                        cleanedCount++;
                                                    }
                                                    else
                                                        deleteBreached = true;

                                                    // With TrashSize 0 this reports 95 once, since 95 -
                                                    // 0 is at least 0.5.
                                                    double progressPercent = (TrashSize > 0) ? ((double)cleanedSize * 95 / TrashSize) : 95;
                                                    if (progressPercent - lastProgressPercent >= 0.5)
                                                    {
                                                        if (CleanProgressChanged != null)
                                                            CleanProgressChanged(progressPercent);
                                                        lastProgressPercent = progressPercent;
                                                    }
                                                }

                                                // Folders are removed only if every file was
                                                // deleted. A single skipped or failed file keeps all
                                                // folders.
                                                if (cleanedSize == TrashSize)
                                                {
                                                    // Sorted shortest first and walked backwards, so
                                                    // deeper paths go first. For example, "c:\a\b" (6
                                                    // characters) is deleted before "c:\a" (4
                                                    // characters).
                                                    DirectoriesToDelete.Sort((s1, s2) => s1.Length - s2.Length);

                                                    for (int i = DirectoriesToDelete.Count - 1; i >= 0; i--)
                                                    {
                                                        FileIOHelper.DeleteDirectory(DirectoriesToDelete[i],
                                                                                                   true);
                                                    }
                                                }

                                                if (CleanProgressChanged != null)
                                                    CleanProgressChanged(100);
                                                if (CleanFinished != null)
                                                    CleanFinished(cleanedSize, cleanedCount, trashesBreached, deleteBreached);
                                                cleaningInProgress = false;
                                            });
            cleaningThread.IsBackground = true;
            cleaningThread.Name = "Cleaning thread";
            cleaningThread.Start();
        }

        /// <summary>
        /// Clears the flag even when no clean is running. An aborted clean does not raise
        /// CleanFinished.
        /// </summary>
        public void CancelClean()
        {
            if (cleaningThread != null)
            {
                try
                {
                    cleaningThread.Abort();
                }
                catch
                {
                }
            }
            cleaningInProgress = false;
        }

        #endregion
    }
}
