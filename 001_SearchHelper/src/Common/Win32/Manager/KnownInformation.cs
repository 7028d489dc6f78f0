namespace Common.Win32.Manager
{
    /// <summary>
    /// Browsers' data paths on Windows ('*' stands for one folder level, e.g. a profile folder)
    /// </summary>
    public static class KnownInformation
    {
        // Mozilla Firefox: profiles in %APPDATA%, disk cache in the local profile folder
        public const string MozillaFF2Cache = @"%LOCALAPPDATA%\Mozilla\Firefox\Profiles\*\Cache";
        public const string MozillaFF3Cache = @"%LOCALAPPDATA%\Mozilla\Firefox\Profiles\*\cache2";
        public const string MozillaFFHistory = @"%APPDATA%\Mozilla\Firefox\Profiles\*\places.sqlite";
        public const string MozillaFFCookies = @"%APPDATA%\Mozilla\Firefox\Profiles\*\cookies.sqlite";
        public const string MozillaFFFormUrlHistory = @"%APPDATA%\Mozilla\Firefox\Profiles\*\formhistory.dat";
        public const string MozillaFFFormUrlHistoryLite = @"%APPDATA%\Mozilla\Firefox\Profiles\*\formhistory.sqlite";
        public const string MozillaFFAutocompleteData = @"%APPDATA%\Mozilla\Firefox\Profiles\*\autofill-profiles.json";

        // Opera: Chromium-based "Opera Stable" profile; Opera 9 (Presto) profile
        public const string OperaCache = @"%LOCALAPPDATA%\Opera Software\Opera Stable\Cache";
        public const string OperaCache9 = @"%APPDATA%\Opera\Opera\profile\cache4";
        public const string OperaHistory = @"%APPDATA%\Opera Software\Opera Stable\History";
        public const string OperaHistory9 = @"%APPDATA%\Opera\Opera\profile\global.dat";
        public const string OperaCookies = @"%APPDATA%\Opera Software\Opera Stable\Network\Cookies";
        public const string OperaFormUrlHistoryLite = @"%APPDATA%\Opera Software\Opera Stable\Web Data";

        // Safari for Windows: "Apple Computer" folders in %APPDATA% and %LOCALAPPDATA%
        public const string SafariCacheTemp = @"%LOCALAPPDATA%\Apple Computer\Safari\Cache.db";
        public const string SafariCookiesTemp = @"%APPDATA%\Apple Computer\Safari\Cookies";
        public const string SafariHistory = @"%APPDATA%\Apple Computer\Safari\History.plist";
        public const string SafariHistoryIndex = @"%APPDATA%\Apple Computer\Safari\HistoryIndex.sk";
        public const string SafariHistoryIndexDatabaseTemp6 = @"%LOCALAPPDATA%\Apple Computer\Safari\WebpageIcons.db";
        public const string SafariHistoryIndexDatabaseTemp5 = @"%USERPROFILE%\Local Settings\Application Data\Apple Computer\Safari\WebpageIcons.db";
        public const string SafariHistoryTemp = @"%LOCALAPPDATA%\Apple Computer\Safari\Webpage Previews";
        public const string SafariKeysTemp = @"%APPDATA%\Apple Computer\Preferences\keychain.plist";
    }

    /// <summary>
    /// Registry data cleaned by the privacy finders ("HKEY_...\key", or "HKEY_...\key*valueName" for one value)
    /// </summary>
    public static class RegKeyNames
    {
        public const string InternetExplorerTyped = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\TypedURLs";
        public const string InternetOptions = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\IntelliForms\Storage2";
        public const string InternetDownloadDirectory = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main*Download Directory";
    }
}
