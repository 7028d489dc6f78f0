using System;
using System.Collections.Generic;
using System.Linq;
using SearchHelper.Extensions;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Threading;

namespace SearchHelper.Extensions
{
    /// <summary>
    /// Looks for gadget folders in every profile in SpecificPaths.AllUsers. GetHolderProgram
    /// returns null, so no holder process is awaited.
    /// </summary>
    public class GadgetFinder : ExtensionFinder
    {
        public override event Action<Extension> ExtensionFound;
        public override event Action<Extension> ExtensionRemoved;

        public override ExtensionHolder GetHolderProgram()
        {
            return null;
        }

        public override void Find()
        {
            base.Find();
            // Cleared on each Find so a rescan does not duplicate entries.
            Results.Clear();

            FinderThread = new Thread(Search);
            FinderThread.Start();
        }
        private void Search()
        {
            string beforeUserName = "";
            string afterUserName = "";
            string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);//всегда выдет    C:\Users\<Имя пользователя>\AppData\Local
            string username = Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));//получим имя папки профиля пользователя

            string[] substrings = AppDataPath.Split(System.IO.Path.DirectorySeparatorChar);//разделим строку по разделителю. В массиве должно получиться примерно следующее:{C:,Users,<Имя Юзера>,AppData,Local}
            int i = 0;
            for (; (i < substrings.Length) && (!substrings[i].Equals(username, StringComparison.OrdinalIgnoreCase)); i++)
            {
                beforeUserName = beforeUserName + substrings[i] + System.IO.Path.DirectorySeparatorChar;
            }//С помощью этого цикла мы проходим по массиву, пока не дойдем до строки, равной имени папки профиля пользователя. Таким образом, после выполнения цикла и мы имеем кусок строки, который стоит ДО имени пользователя(обычно это строка "С:\Users"), и к этой строке к концу добавлен разделитель(т.е. "C:\Users\")
            // If the user name never matched, i is already past the end, afterUserName stays empty
            // and beforeUserName holds the whole path.
            i++;//теперь увеличим i, чтобы перейти на следующий индекс массива, и перестать вынимать имя пользователя!

            for (; i < substrings.Length; i++)
                afterUserName = afterUserName + substrings[i] + System.IO.Path.DirectorySeparatorChar;
            //В этом цикле мы получаем путь, который стоит после имени пользователя(например, AppData\Local)

            foreach (var item in SpecificPaths.AllUsers)
            {
                try
                {
                    // item takes the place of the current user's folder name, giving the same
                    // relative location in every other profile. An unreadable profile throws and
                    // is skipped.
                    var path = beforeUserName + item + System.IO.Path.DirectorySeparatorChar + afterUserName + SpecificPaths.Gagets;
                    FindGadgets(path);
                }
                catch
                {
                }
            }
            // Completion is reported even if every profile failed.
            InvokeSearchComplete();
        }
        private void FindGadgets(string dir)
        {
            if (!Directory.Exists(dir)) return;

            String[] gadgetDirs = Directory.GetDirectories(dir);
            foreach (string item in gadgetDirs)
            {
                SleepPause();
                if (item.ToLower().IndexOf(SpecificPaths.END_Gadget) >= 0)//проверяем, является ли директория ГАДЖЕТОМ. Признак - конец директории, а именно - ".Gadget", такой конец типичен для гаджетов
                {
                    string xmlPath = SearchGadgetXML(item);
                    string iconPath;
                    string name;
                    string path = item;

                    if (xmlPath.IndexOf(SpecificPaths.FILE_NAME_MANIFEST) >= 0)//признак того, что где-то в папке и ее подпапках лежит Gadget.xml
                    {//если мы все-таки нашли Gadget.xml по произвольному адресу, то считываем все из него 
                        XmlDocument gadgetXML = new XmlDocument();
                        // With no resolver, external DTDs and entities are not fetched while
                        // loading.
                        gadgetXML.XmlResolver = null;

                        gadgetXML.LoadXml(File.ReadAllText(xmlPath));
                        // Only the first icon and name elements are used. If either is missing,
                        // the info png and the folder name are used instead.
                        XmlNode icon = gadgetXML.GetElementsByTagName("icon")[0];
                        XmlNode nameNode = gadgetXML.GetElementsByTagName("name")[0];
                        iconPath = icon != null && icon.Attributes["src"] != null ? item + Path.DirectorySeparatorChar + icon.Attributes["src"].Value : item + SpecificPaths.FILE_NAME_INFOPNG;//item содержит полный путь к гаджету, к нему добавляется путь к иконке из Gadget.xml
                        name = nameNode != null ? nameNode.InnerText : item.Substring(item.LastIndexOf('\\') + 1).Replace(SpecificPaths.END_Gadget, "");
                    }
                    else
                    {
                        iconPath = item + SpecificPaths.FILE_NAME_INFOPNG;
                        name = item.Substring(item.LastIndexOf('\\') + 1).Replace(SpecificPaths.END_Gadget, "");//имя гаджета - имя его папки без окончания
                    }

                    Gadget gadget = new Gadget
                    {
                        Name = name,
                        Size = GetSize(GetFiles(item)),
                        IconPath = iconPath,
                        Path = path
                    };
                    Results.Add(gadget);
                    if (ExtensionFound != null)
                        ExtensionFound(gadget);
                }
            }
        }
        /// <summary>
        /// Метод ниже - для поиска Gadget.xml в папке гаджета и ее подпапках
        /// </summary>
        private string SearchGadgetXML(string path)
        {
            if (!Directory.Exists(path))
                return String.Empty;
            String[] FilesInTheParent = Directory.GetFiles(path);

            //Сначала ищем Gadget.xml в родительской папке, 
            foreach (string segment in FilesInTheParent)
            {
                if (Path.GetExtension(segment) == SpecificPaths.FILE_EXTENSION_XML)
                {

                    return segment;

                }
            }

            // This list repeats the top-level files and adds every file in the subfolders, breadth
            // first.
            List<string> FilesInTheParentFilesList = GetFiles(path);
            foreach (string segment in FilesInTheParentFilesList)
            {
                if (segment.ToLower().IndexOf(SpecificPaths.FILE_EXTENSION_XML) >= 0)
                {
                    if (Path.GetExtension(segment) == SpecificPaths.FILE_EXTENSION_XML)
                    {

                        return segment;

                    }
                }
            }

            string lowerLevel = path + SpecificPaths.FOLDER_NAME_RESOURCES;
            if (Directory.Exists(lowerLevel))
                return SearchGadgetXML(lowerLevel);
            return String.Empty;
        }
        private long GetSize(List<string> files)
        {
            long size = 0;
            foreach (string curFile in files)
                size = size + new FileInfo(curFile).Length;
            return size;
        }

        /// <summary>
        /// Walks breadth first. Folders that cannot be listed are logged and skipped, so a partial
        /// list comes back instead of an exception.
        /// </summary>
        private List<string> GetFiles(string path)
        {
            List<string> result = new List<string>();
            Queue<string> folders = new Queue<string>();

            folders.Enqueue(path);
            while (folders.Count > 0)
            {
                path = folders.Dequeue();
                try
                {
                    foreach (string subfolder in Directory.GetDirectories(path))
                        folders.Enqueue(subfolder);
                }
                catch (Exception e)
                {
                    Debug.Write(e);
                }
                {
                    String[] res = null;
                    try
                    {
                        res = Directory.GetFiles(path);
                    }
                    catch (Exception e)
                    {
                        Debug.Write(e);
                    }

                    if (res != null)
                        result.AddRange(res);
                }
            }
            return result;
        }

        public GadgetFinder() { }
        public override void Clean()
        {
            base.Clean();

            try
            {
                bool restartSidebar = false; //нужно ли перезапустить sidebar

                bool sidebarKilled = false;//нужно, чтобы при перезапуске не запускать sidebar.
                // Index loop paired with RemoveAt and i-- so that removing an entry never skips
                // the next one.
                for (int i = 0; i < Results.Count; i++)
                {
                    Extension file = Results[i];

                    if (file.Entry != null)
                        if (MustExtensionBeDeleted(file))
                        {
                            // The sidebar is killed at most once, just before the first deletion.
                            if (sidebarKilled != true)
                            {
                                restartSidebar = KillSidebar();//если в программе не значено завершение процесса sidebar - то мы его все равно завершим, чтобы убрать гаджеты. Так же, переменная restartSidebar - определит, нужно ли перезапускать sidebar в конце
                                sidebarKilled = true;
                            }

                            try
                            {
                                System.IO.Directory.Delete(file.Path, true);
                            }
                            catch { continue; }

                            if (ExtensionRemoved != null)
                                ExtensionRemoved(file);

                            Results.RemoveAt(i);
                            i--;
                        }


                }
                // Restart only if a sidebar process existed when it was killed.
                if (restartSidebar == true)
                {
                    //StartSidebar
                    string DiscC = SpecificPaths.GetDiscC;
                    List<string> namesList = SpecificPaths.PossibleNamesProgramFiles;

                    try
                    {

                        // namesList[1] is tried before namesList[0]. A list with fewer than two
                        // entries throws here, and the catch absorbs it.
                        string sidebarPath = DiscC + namesList[1] + SpecificPaths.PROGRAM_EXECUTABLE_SIDEBAR;
                        string programFilesx86Path = DiscC + namesList[0] + SpecificPaths.PROGRAM_EXECUTABLE_SIDEBAR;

                        if (File.Exists(sidebarPath))
                        {
                            Process.Start(sidebarPath);
                        }
                        else if (File.Exists(programFilesx86Path))
                        {
                            Process.Start(programFilesx86Path);
                        }
                    }
                    catch { }//если не получилось включить обратно - не важно
                }
            }
            catch { }

            // Raised even when the clean above threw.
            InvokeCleanComplete();
        }

        private bool KillSidebar()
        {
            Process[] sidebarProcess = Process.GetProcessesByName(SpecificPaths.Sidebar);
            // True whenever a process was found, even if killing it failed.
            bool isStarted = sidebarProcess.Length > 0;

            foreach (var sidebarItem in sidebarProcess)
            {

                try
                {
                    sidebarItem.Kill();//будет исключение с типом ошибки "Access is denied", если программа не запущена с правами админа!
                    sidebarItem.WaitForExit();
                }
                catch { }
            };

            return isStarted;
        }
    }
}
