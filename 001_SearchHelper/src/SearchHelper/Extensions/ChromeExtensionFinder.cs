using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Json;
using System.Security.Principal;
using System.Threading;

namespace SearchHelper.Extensions
{
    public class ChromeExtensionFinder : ExtensionFinder
    {
        public ChromeExtensionFinder()
            : base()
        { }

        Action<Extension> extFound, extRemoved;

        /// <summary>
        /// The special folder that holds the browser's data.
        /// </summary>
        protected virtual Environment.SpecialFolder AppDataFolder
        {
            get { return Environment.SpecialFolder.LocalApplicationData; }
        }

        /// <summary>
        /// The browser's profile folder inside AppDataFolder.
        /// </summary>
        protected virtual string ProfileFolder
        {
            get { return @"Google\Chrome\User Data\Default"; }
        }

        public override event Action<Extension> ExtensionFound
        {
            add { extFound += value; }
            remove { extFound -= value; }
        }
        public override event Action<Extension> ExtensionRemoved
        {
            add { extRemoved += value; }
            remove { extRemoved -= value; }
        }
        public override ExtensionHolder GetHolderProgram()
        {
            ExtensionHolder item = new ExtensionHolder();
            item.Name = "Chrome";
            item.ProcessName = "chrome";
            Process[] processes = Process.GetProcessesByName(item.ProcessName);
            if (processes.Length > 0)
                item.IsRunning = true;
            return item;
        }
        public override void Find()
        {
            base.Find();
            Results.Clear();
            FinderThread = new Thread(Search);
            FinderThread.Start();
        }
        void Search()
        {
            try
            {
                SearchInAppData();
            }
            catch
            {

            }
            InvokeSearchComplete();
        }
        void SearchInAppData()
        {
            string beforeUserName = "";
            string afterUserName = "";
            
            string localAppDataPath = System.Environment.GetFolderPath(AppDataFolder);
            string owner = Path.GetFileName(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile));
            
            string[] folders = localAppDataPath.Split(Path.DirectorySeparatorChar);
            int index = 0;
            while (index < folders.Length && !folders[index].Equals(owner, StringComparison.OrdinalIgnoreCase))
            {
                beforeUserName += folders[index] + Path.DirectorySeparatorChar;
                index++;
            }
            index++;
            while (index < folders.Length)
            {
                afterUserName += folders[index] + Path.DirectorySeparatorChar;
                index++;
            }

            foreach (string user in SpecificPaths.AllUsers)
            {
                try
                {
                    string chromeUserExtensionFolder = beforeUserName + user + Path.DirectorySeparatorChar + afterUserName + ProfileFolder + @"\Extensions";
                    string[] extPaths = Directory.GetDirectories(chromeUserExtensionFolder);
                    foreach (string extPath in extPaths)
                    {
                        try
                        {
                            ProcessExtFolder(extPath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch
                {

                }
            }
            
        }
        void ProcessExtFolder(string extFolder)
        {
            string[] extVersionFolders = Directory.GetDirectories(extFolder);
            if (extVersionFolders.Length > 0)
            {
                string CLSID = Path.GetFileName(extFolder);
                ProcessExtVersionFolder(extVersionFolders[0], CLSID);
            }
        }
        void ProcessExtVersionFolder(string extVersionFolder, string clsid)
        {
            string manifest = Path.Combine(extVersionFolder, "manifest.json");
            if (File.Exists(manifest))
            {
                try
                {
                    string manifestContent = File.ReadAllText(manifest);
                    JsonTextParser jsonParser = new JsonTextParser();
                    JsonObjectCollection root = jsonParser.Parse(manifestContent) as JsonObjectCollection;
                    if (root != null && root["name"] != null)
                    {
                        string name = Convert.ToString(root["name"].GetValue());
                        if (name.ToLower().StartsWith("__msg_"))
                        {
                            string localeFolder = "en";
                            if (root["default_locale"] != null)
                                localeFolder = Convert.ToString(root["default_locale"].GetValue());

                            string extLocalesFolder = Path.Combine(extVersionFolder, "_locales");
                            string extLocale = Path.Combine(extLocalesFolder, localeFolder);
                            try
                            {
                                List<string> folders = new List<string>(Directory.GetDirectories(extLocalesFolder));
                                if (!folders.Contains(extLocale))
                                    extLocale = folders[0];

                                string localeFile = File.ReadAllText(Path.Combine(extLocale, "messages.json"));
                                JsonTextParser parser = new JsonTextParser();
                                JsonObjectCollection localeRoot = parser.Parse(localeFile) as JsonObjectCollection;

                                string key = name.Replace("__MSG_", "").TrimEnd('_');
                                if (localeRoot != null)
                                {
                                    if (localeRoot[key] != null)
                                    {
                                        JsonObjectCollection messageKey = localeRoot[key] as JsonObjectCollection;
                                        if (messageKey != null)
                                        {
                                            if (messageKey["message"] != null)
                                            {
                                                name = Convert.ToString(messageKey["message"].GetValue());
                                            }
                                        }
                                    }

                                }
                            }
                            catch { }
                        }
                        ChromeExtension ext = new ChromeExtension();
                        ext.Name = name;
                        ext.Path = Directory.GetParent(extVersionFolder).FullName;
                        ext.Size = Helper.GetSize(extVersionFolder);
                        ext.CLSID = clsid;
                        if (root["icons"] != null)
                        {
                            JsonObjectCollection icons = root["icons"] as JsonObjectCollection;
                            if (icons != null)
                            {
                                int minRes = 256;
                                foreach (JsonObject item in icons)
                                {
                                    try
                                    {
                                        int itemres = Convert.ToInt32(item.Name);
                                        if (itemres < minRes)
                                        {
                                            minRes = itemres;
                                        }
                                    }
                                    catch { }
                                }
                                JsonObject iconObj = icons[minRes.ToString()];
                                if (iconObj != null)
                                {
                                    ext.IconPath = String.Format("{0}\\{1}", extVersionFolder, iconObj.GetValue());
                                }
                            }
                        }
                        Results.Add(ext);

                        if (extFound != null)
                            extFound(ext);
                    }

                }
                catch
                {

                }
            }
        }

        public override void Clean()
        {
            base.Clean();
            for (int i = 0; i < Results.Count; i++)
            {
                try
                {
                    Extension ext = Results[i];
                    if (ext.Entry != null)
                    {
                        if (MustExtensionBeDeleted(ext))
                        {
                            if (ext.Remove())
                            {
                                DeleteFromSettings(ext);
                                Results.RemoveAt(i);
                                i--;

                                if (extRemoved != null)
                                    extRemoved(ext);
                            }
                        }
                    }
                }
                catch
                {

                }
            }
            InvokeCleanComplete();
        }

        void DeleteFromSettings(Extension extension)
        {
            string preferenceFile = System.Environment.GetFolderPath(AppDataFolder) + @"\" + ProfileFolder + @"\Preferences";
            string folderName = Path.GetFileNameWithoutExtension(extension.Path);
            try
            {
                string preferencesContent = File.ReadAllText(preferenceFile);
                JsonTextParser jsonParser = new JsonTextParser();
                JsonObjectCollection jsonObj = jsonParser.Parse(preferencesContent) as JsonObjectCollection;
                if (jsonObj != null)
                {
                    if (jsonObj["extensions"] != null)
                    {
                        JsonObjectCollection extensions = jsonObj["extensions"] as JsonObjectCollection;
                        if (extensions != null)
                        {
                            if (extensions["settings"] != null)
                            {
                                JsonObjectCollection settings = extensions["settings"] as JsonObjectCollection;
                                if (settings != null)
                                {
                                    if (settings[folderName] != null)
                                    {
                                        for (int i = 0; i < settings.Count; i++)
                                        {
                                            JsonObject sett = settings[i];
                                            if (sett.Name == folderName)
                                            {
                                                settings.RemoveAt(i);
                                                i--;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        File.WriteAllText(preferenceFile, jsonObj.ToString());
                    }
                }
            }
            catch { }

        }
    }
}
