using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Common.Helpers.UninstallList
{
    /// <summary>
    /// Browsers looked up in the uninstall lists
    /// </summary>
    public enum BrowserName
    {
        InternetExplorer,
        Opera,
        MozillaFireFox,
        Chrome,
        Safari
    }

    /// <summary>
    /// Which uninstall lists are read
    /// </summary>
    [Flags]
    public enum UninstallListScopeType
    {
        /// <summary>HKLM uninstall list, 64- and 32-bit views</summary>
        LocalMachine = 1,
        /// <summary>HKCU uninstall list</summary>
        CurrentUser = 2,
        All = LocalMachine | CurrentUser
    }

    /// <summary>
    /// Reads the system's uninstall lists (Add/Remove Programs)
    /// </summary>
    public static class SystemUninstallListHelper
    {
        private const string UninstallKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private static readonly Dictionary<BrowserName, Regex> BrowserNamePatterns = new Dictionary<BrowserName, Regex>
        {
            { BrowserName.InternetExplorer, new Regex(@"\bInternet Explorer\b", RegexOptions.IgnoreCase) },
            { BrowserName.Opera, new Regex(@"\bOpera\b", RegexOptions.IgnoreCase) },
            { BrowserName.MozillaFireFox, new Regex(@"\bMozilla Firefox\b", RegexOptions.IgnoreCase) },
            { BrowserName.Chrome, new Regex(@"\bGoogle Chrome\b", RegexOptions.IgnoreCase) },
            { BrowserName.Safari, new Regex(@"\bSafari\b", RegexOptions.IgnoreCase) }
        };

        /// <summary>
        /// True when an uninstall entry (its DisplayName or key name) names the browser
        /// </summary>
        public static bool IsBrowserInstalled(BrowserName browser, UninstallListScopeType scope)
        {
            try
            {
                Regex pattern = BrowserNamePatterns[browser];
                if ((scope & UninstallListScopeType.LocalMachine) != 0)
                {
                    if (ListContains(RegistryHive.LocalMachine, RegistryView.Registry64, pattern)) return true;
                    if (ListContains(RegistryHive.LocalMachine, RegistryView.Registry32, pattern)) return true;
                }
                if ((scope & UninstallListScopeType.CurrentUser) != 0)
                {
                    if (ListContains(RegistryHive.CurrentUser, RegistryView.Default, pattern)) return true;
                }
            }
            catch
            { }
            return false;
        }

        private static bool ListContains(RegistryHive hive, RegistryView view, Regex pattern)
        {
            try
            {
                // the 64-bit view of HKLM is SOFTWARE\..., the 32-bit view is SOFTWARE\Wow6432Node\...
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey uninstall = baseKey.OpenSubKey(UninstallKeyName))
                {
                    if (uninstall == null) return false;
                    foreach (string entryName in uninstall.GetSubKeyNames())
                    {
                        if (pattern.IsMatch(entryName)) return true;
                        try
                        {
                            using (RegistryKey entry = uninstall.OpenSubKey(entryName))
                            {
                                string displayName = entry == null ? null : entry.GetValue("DisplayName") as string;
                                if (displayName != null && pattern.IsMatch(displayName)) return true;
                            }
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            { }
            return false;
        }
    }
}
