using System.Collections.Generic;
using System.IO;
using System.Net.Json;

namespace SearchHelper.Extensions
{
    public class ChromeExtension : Extension
    {
        public ChromeExtension() : base()
        {

        }
        internal string CLSID { get; set; }

        public override bool Remove()
        {
            if (base.Remove())
            {
                string preference = System.IO.Path.Combine(Directory.GetParent(Path).Parent.FullName, "Preferences");
                if (File.Exists(preference))
                {
                    string prefContent = File.ReadAllText(preference);
                    JsonTextParser jsonParser = new JsonTextParser();
                    JsonObjectCollection root = jsonParser.Parse(prefContent) as JsonObjectCollection;
                    if (root != null)
                    {

                        JsonObjectCollection extensions = root["extensions"] as JsonObjectCollection;
                        if (extensions != null)
                        {
                            JsonArrayCollection pinned = extensions["pinned_extensions"] as JsonArrayCollection;
                            if (pinned != null)
                            {
                                foreach (JsonStringValue item in pinned)
                                {
                                    if ((string)item.GetValue() == CLSID)
                                    {
                                        pinned.Remove(item);
                                        break;
                                    }
                                }
                            }

                            JsonObjectCollection settings = extensions["settings"] as JsonObjectCollection;
                            if (settings != null)
                            {
                                List<JsonObject> remained = new List<JsonObject>(settings);
                                settings.Clear();
                                foreach (JsonObject item in remained)
                                {
                                    if (item.Name != CLSID)
                                        settings.Add(item);
                                }
                            }
                            File.WriteAllText(preference, root.ToString());
                        }
                    }
                }
                return true;
            }
            return false;
        }
    }
}
