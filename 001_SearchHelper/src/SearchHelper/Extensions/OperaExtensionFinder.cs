using System;
using System.Diagnostics;

namespace SearchHelper.Extensions
{
    /// <summary>
    /// Opera keeps its extensions the way Chrome does (Chromium layout, manifest.json): only the places differ.
    /// </summary>
    public class OperaExtensionFinder : ChromeExtensionFinder
    {
        protected override Environment.SpecialFolder AppDataFolder
        {
            get { return Environment.SpecialFolder.ApplicationData; }
        }

        protected override string ProfileFolder
        {
            get { return @"Opera Software\Opera Stable"; }
        }

        public override ExtensionHolder GetHolderProgram()
        {
            ExtensionHolder item = new ExtensionHolder();
            item.Name = "Opera";
            item.ProcessName = "opera";
            Process[] processes = Process.GetProcessesByName(item.ProcessName);
            if (processes.Length > 0)
                item.IsRunning = true;
            return item;
        }
    }
}
