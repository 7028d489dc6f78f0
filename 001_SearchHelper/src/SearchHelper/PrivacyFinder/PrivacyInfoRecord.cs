/*
 * One PrivacyInfoRecord holds the data of one application for one kind of information, as a
 * collection of concrete file or registry paths. AddPatterns turns pattern entries into real
 * paths: it expands environment variables, resolves '*' wildcards in file paths segment by
 * segment, and splits registry entries at '*' into a key and a value name. Only paths that exist
 * and are not empty are kept. The Delete getter settles every path's flag by majority, and the
 * Delete setter sets the paths and then recomputes the parent finder's tri-state FullDelete. The
 * registry helpers open keys under three root hives, looked up by their full name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Collections.ObjectModel;
using Microsoft.Win32;

namespace SearchHelper.PrivacyFinder
{
    /// <summary>
    /// Класс, представляющий собой данные об одном приложении
    /// с указанием, что конкретно нужно удалить
    /// </summary>
    public class PrivacyInfoRecord : INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// Простой конструктор
        /// </summary>
        public PrivacyInfoRecord()
        {
            // Paths is created here and has a private setter, so it is never null for callers.
            Paths = new ObservableCollection<IInfoPath>();
        }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        /// <param name="appName">Имя приложения</param>
        /// <param name="type">Тип информации</param>
        public PrivacyInfoRecord(string appName, PrivacyInfoType type)
            : this()
        {
            this.ApplicationName = appName;
            this.InfoType = type;
        }
        #endregion

        #region private void OnPropertyChanged(string property)
        /// <summary>
        /// Упор. событие изменения данных
        /// </summary>
        /// <param name="property">Имя изменившегося свойства</param>
        private void OnPropertyChanged(string property)
        {
            // как обычно...
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion // private void OnPropertyChanged(string property)

        /// <summary>
        /// While this is true, the Delete setter does not recompute the parent finder's FullDelete.
        /// </summary>
        public bool ChangeFromParent;

        #region public IPrivacyInfoFinder Parent
        /// <summary>
        /// Родительский обработчик
        /// </summary>
        public IPrivacyInfoFinder Parent { get; set; }
        #endregion // public IPrivacyInfoFinder Parent

        #region public string ApplicationName
        /// <summary>
        /// Имя приложения
        /// </summary>
        public string ApplicationName { get; set; }
        #endregion // public string ApplicationName

        #region public PrivacyInfoType InfoType
        /// <summary>
        /// Тип информации
        /// </summary>
        public PrivacyInfoType InfoType { get; set; }
        #endregion // public PrivacyInfoType InfoType

        #region public bool Delete
        /// <summary>
        /// True, если информацию об этом приложении нужно удалить.
        /// False, если не нужно.
        /// </summary>
        public bool Delete
        { 
            // Reading this property also normalizes the paths. If at least half are flagged, all
            // of them become flagged and the result is true; otherwise all flags are cleared. For
            // example, 2 of 4 gives 2 >= 2.0, so all four are set; 1 of 4 clears all four. An
            // empty Paths gives 0 >= 0, so the result is true and nothing changes.
            get
            {
                int count = 0;
                foreach (IInfoPath info in Paths)
                {
                    if (info.NeedsToBeDeleted)
                        count++;
                }

                if (count >= Paths.Count / 2.0)
                {
                    if (count < Paths.Count)
                        foreach (IInfoPath info in Paths)
                        {
                            info.NeedsToBeDeleted = true;
                        }
                    return true;
                }

                if (count > 0)
                    foreach (IInfoPath info in Paths)
                    {
                        info.NeedsToBeDeleted = false;
                    }

                return false;
            }
            // After every path is set, the parent's FullDelete is rebuilt from each record's
            // Delete, and reading Delete may normalize those records. No selected records gives
            // false, all gives true and some gives null; for example, 1 of 3 gives null.
            // SetterFromChild is raised around this step so the finder skips pushing the value
            // back down.
            set
            {
                // всем элементам из нашего списка пропишем нужное значение
                foreach (IInfoPath info in Paths)
                {
                    info.NeedsToBeDeleted = value;
                }

                // a bit complicated. If the parent exists, inform the finder
                // about changes in it...
                if (Parent != null && !ChangeFromParent)
                {
                    // no need to set property as in this record,
                    // instead - record is to be setted
                    (Parent as PrivacyInfoFinderBase).SetterFromChild = true;
                    // parent for (!) does not have the focus
                    // so we can change finder ourselves using the records in it

                    double selectedCount = 0;
                    foreach (PrivacyInfoRecord record in Parent.Records)
                    {
                        if (record.Delete) selectedCount++;
                    }
                    if (selectedCount == 0) (Parent as PrivacyInfoFinderBase).FullDelete = false;
                    else if (selectedCount == Parent.Records.Count) (Parent as PrivacyInfoFinderBase).FullDelete = true;
                    else (Parent as PrivacyInfoFinderBase).FullDelete = null;

                    (Parent as PrivacyInfoFinderBase).SetterFromChild = false;
                }
                // событие
                OnPropertyChanged("Delete");
            }
        }
        #endregion // public bool Delete

        #region public ObservableCollection<IInfoPath> Paths
        /// <summary>
        /// Массив путей, используемых вычистки информации о приложениях
        /// </summary>
        public ObservableCollection<IInfoPath> Paths { get; private set; }
        #endregion // public ObservableCollection<IInfoPath> Paths

        #region public void AddPatterns(IEnumerable<InfoPath> pathPatterns)
        /// <summary>
        /// Добавляет шаблоны путей из объектов InfoPath.
        /// </summary>
        /// <param name="pathPatterns"></param>
        public void AddPatterns(IEnumerable<InfoPath> pathPatterns)
        {
            // A FileRecursive path is kept when it is an existing file or a directory with any
            // subdirectory or file. A FileDirect directory must hold files directly, and
            // subdirectories do not count. IO errors are swallowed, so a path that cannot be read
            // is skipped.
            foreach(InfoPath pathPattern in pathPatterns)
            {
                var paths = ParsePathPattern(pathPattern);

                foreach (var path in paths)
                {
                    if (path.Type == InfoPathType.FileRecursive)
                    {
                        try
                        {
                            if (Directory.Exists(path.Pattern))
                            {
                                if (Directory.GetDirectories(path.Pattern).Length > 0 || Directory.GetFiles(path.Pattern).Length > 0)
                                    Paths.Add(path);
                            }
                            else if (File.Exists(path.Pattern)) Paths.Add(path);
                        }
                        catch { }
                    }
                    else if (path.Type == InfoPathType.FileDirect)
                    {
                        try
                        {
                            if (Directory.Exists(path.Pattern))
                            {
                                if (Directory.GetFiles(path.Pattern).Length > 0)
                                    Paths.Add(path);
                            }
                            else if (File.Exists(path.Pattern)) Paths.Add(path);
                        }
                        catch { }
                    }
                    else if (path.Type == InfoPathType.Registry)
                    {
                        // A registry path with a value name is kept once its key exists, because
                        // ParseRegistryPathPattern has already checked the value. A path that
                        // names only a key needs at least one value in it.
                        string keyName, valueName;
                        GetKeyValueNames(path.Pattern, out keyName, out valueName);
                        if (RegistryKeyExists(keyName))
                        {
                            if (valueName != null || RegistryKeyHasValues(keyName))
                            {
                                Paths.Add(path);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any path type other than the three handled here throws NotImplementedException.
        /// </summary>
        private static IEnumerable<InfoPath> ParsePathPattern(InfoPath pathPattern)
        {
            switch (pathPattern.Type)
            {
                case InfoPathType.FileRecursive:
                    return ParseFilePathPattern(pathPattern.Pattern, InfoPathType.FileRecursive);
                case InfoPathType.Registry:
                    return ParseRegistryPathPattern(pathPattern.Pattern);
                case InfoPathType.FileDirect:
                    return ParseFilePathPattern(pathPattern.Pattern, InfoPathType.FileDirect);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// ExpandEnvironmentVariables leaves unknown tokens in place, so %UserAppDataLocal% is
        /// replaced afterwards. Results are yielded lazily. Each pass resolves the first wildcard
        /// segment of every pending path, and paths that still contain '*' wait for the next pass.
        /// </summary>
        private static IEnumerable<InfoPath> ParseFilePathPattern(string pathPattern, InfoPathType infoPathType)
        {
            var path = Environment.ExpandEnvironmentVariables(pathPattern).
                Replace(@"%UserAppDataLocal%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            var paths = new List<string> { path };
            List<string> processing;
            bool expanded;
            do
            {
                expanded = false;
                processing = new List<string>();

                foreach (var currentPath in paths)
                {
                    int wildcardIndex;
                    if ((wildcardIndex = currentPath.IndexOf('*')) == -1)
                    {
                        if (File.Exists(currentPath) || Directory.Exists(currentPath))
                        {
                            yield return new InfoPath(infoPathType, currentPath);
                        }
                    }
                    else
                    {
                        expanded = true;

                        // папки
                        string folder = @"\";
                        // The search goes backwards from the wildcard to find its folder. For
                        // C:\Data\*\Cache this gives the folder C:\Data\, the match * and the end
                        // Cache, so the directory C:\Data\A yields C:\Data\A\Cache. With no
                        // backslash before the wildcard, the folder falls back to "\" and the
                        // match starts at index 0.
                        var folderIndex = currentPath.LastIndexOf('\\', wildcardIndex);
                        if (folderIndex != -1)
                        {
                            folder = currentPath.Substring(0, folderIndex + 1);
                        }
                        // краёвые значения
                        string end = "";

                        // проверяем в конце ли файлы/папки
                        var endIndex = currentPath.IndexOf('\\', wildcardIndex);
                        if (endIndex != -1) end = currentPath.Substring(endIndex + 1);

                        string match = endIndex != -1
                            ? currentPath.Substring(folderIndex + 1, endIndex - folderIndex - 1)
                            : currentPath.Substring(folderIndex + 1);

                        // A missing folder, or an error while listing it such as denied access,
                        // drops that branch quietly.
                        if (!Directory.Exists(folder)) continue;
                        string[] directories, files;
                        try
                        {
                            directories = Directory.GetDirectories(folder, match);
                            files = Directory.GetFiles(folder, match);
                        }
                        catch
                        {
                            continue;
                        }

                        foreach (string testDir in directories)
                        {
                            var dir = Path.Combine(testDir, end);

                            // Paths built from directories are yielded without checking that they
                            // exist; AddPatterns checks that afterwards.
                            if (!dir.Contains("*"))
                            {
                                yield return new InfoPath(infoPathType, dir);
                                continue;
                            }

                            processing.Add(dir);
                        }
                        if (files.Length > 0)
                        {
                            // Files are matched only when the wildcard is in the last segment.
                            // With a tail such as Cache, a file cannot be a parent folder.
                            if (end == String.Empty) foreach (string file in files)
                            {
                                yield return new InfoPath(infoPathType, file);
                            }
                        }
                    }
                }
                // The loop stops after a pass that finds no wildcard. A pass that expands but
                // leaves nothing pending leads to one empty pass, which ends it.
                paths = processing;
            }
            while (expanded);
        }

        /// <summary>
        /// The first '*' separates the key from the value name. For example,
        /// HKEY_CURRENT_USER\Software\X*Last checks the value Last in HKEY_CURRENT_USER\Software\X.
        /// The result holds either zero paths or one.
        /// </summary>
        private static IEnumerable<InfoPath> ParseRegistryPathPattern(string pathPattern)
        {
            int idx = pathPattern.IndexOf('*');
            bool exists = false;
            if (idx != -1) exists = RegistryValueExists(pathPattern.Substring(0, idx), pathPattern.Substring(idx + 1));
            else exists = RegistryKeyExists(pathPattern);
            if (!exists) return new InfoPath[0];
            return new InfoPath[] { new InfoPath(InfoPathType.Registry, pathPattern) };
        }

        #region private static readonly Dictionary<string, RegistryKey> BaseKeys
        /// <summary>
        /// Only these three full hive names are recognized. Any other prefix makes OpenKey return
        /// null.
        /// </summary>
        private static readonly Dictionary<string, RegistryKey> BaseKeys = new Dictionary<string, RegistryKey>
        {
            { "HKEY_CURRENT_USER", Registry.CurrentUser },
            { "HKEY_LOCAL_MACHINE", Registry.LocalMachine },
            { "HKEY_CLASSES_ROOT", Registry.ClassesRoot }
        };
        #endregion // private static readonly Dictionary<string, RegistryKey> BaseKeys
        /// <summary>
        /// The name is split only at the first backslash, into a hive and a subkey path, so a bare
        /// hive name returns null. The key is opened writable, and any exception while opening
        /// gives null. The caller must close the key it gets.
        /// </summary>
        internal static RegistryKey OpenKey(string keyName)
        {
            var pathParts = keyName.Split(new[] { '\\' }, 2);
            if (pathParts.Length == 2)
            {
                RegistryKey baseKey;
                if (BaseKeys.TryGetValue(pathParts[0], out baseKey))
                {
                    var subKey = pathParts[1];
                    try
                    {
                        return baseKey.OpenSubKey(subKey, true);
                    }
                    catch
                    { }
                }
            }
            return null;
        }
        /// <summary>
        /// The value name is compared with the names that GetValueNames returns using an exact,
        /// case-sensitive match. The key is closed in the finally block on every path.
        /// </summary>
        private static bool RegistryValueExists(string keyName, string valueName)
        {
            RegistryKey key = null;
            try
            {
                key = OpenKey(keyName);
                if (key != null)
                {
                    string[] valueNames = key.GetValueNames();
                    if (Array.IndexOf(valueNames, valueName) != -1) return true;
                }
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
        }

        private static bool RegistryKeyExists(string keyName)
        {
            RegistryKey key = null;
            try
            {
                key = OpenKey(keyName);
                return (key != null);
            }
            finally
            {
                if (key != null) key.Close();
            }
        }

        /// <summary>
        /// A key that has subkeys but no values counts as empty here.
        /// </summary>
        private static bool RegistryKeyHasValues(string keyName)
        {
            RegistryKey key = null;
            try
            {
                key = OpenKey(keyName);
                if (key != null)
                {
                    return key.GetValueNames().Length > 0;
                }
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
        }

        /// <summary>
        /// The split at the first '*' matches ParseRegistryPathPattern. A null valueName means the
        /// path refers to the whole key.
        /// </summary>
        private static void GetKeyValueNames(string path, out string keyName, out string valueName)
        {
            // extract value name if exists

            int idx = path.IndexOf('*');
            if (idx == -1)
            {
                keyName = path;
                valueName = null;
                return;
            }
            keyName = path.Substring(0, idx);
            valueName = path.Substring(idx + 1);
        }
        #endregion

        #region public event PropertyChangedEventHandler PropertyChanged
        /// <summary>
        /// Событие изменения свойств (INotifyPropertyChanged)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // public event PropertyChangedEventHandler PropertyChanged
    }
}
