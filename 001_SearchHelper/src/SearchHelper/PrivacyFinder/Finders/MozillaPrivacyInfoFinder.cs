/*
 * Registers Firefox's cache, history, cookie and form/autocomplete data locations with the base
 * finder, all as recursive file paths taken from KnownInformation. It marks the finder installed
 * by looking Firefox up in the uninstall lists of every scope. Unlike the IE finder, it overrides
 * neither FindPrivacyInfo nor AllowPrivacySearch, so its cleanup comes only from these patterns
 * and the base class.
 */
using Common;
using Common.Win32;
using Common.Win32.Manager;
using SearchHelper.Extensions;
using Microsoft.Win32;
using Common.Helpers.UninstallList;

namespace SearchHelper.PrivacyFinder.Finders
{
    internal class MozillaPrivacyInfoFinder : PrivacyInfoFinderBase
    {
        private static string applicationName = "Mozilla Firefox";

        public override string ApplicationName
        {
            get { return applicationName; }
        }

        public MozillaPrivacyInfoFinder()
        {
            IsInstalled = SystemUninstallListHelper.IsBrowserInstalled(BrowserName.MozillaFireFox, UninstallListScopeType.All);
             
            // Both cache locations sit under one Cache key; each becomes its own InfoPath and is
            // removed on its own.
            LocationPatterns.Add(PrivacyInfoType.Cache, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.MozillaFF2Cache),
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.MozillaFF3Cache)});
            
            LocationPatterns.Add(PrivacyInfoType.History, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.MozillaFFHistory)});
            
            LocationPatterns.Add(PrivacyInfoType.Cookies, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.MozillaFFCookies)});
            // The Authorization entry covers saved form history in two forms plus autocomplete
            // data, not passwords by any shown path.
            LocationPatterns.Add(PrivacyInfoType.Authorization, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.MozillaFFFormUrlHistory),
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.MozillaFFFormUrlHistoryLite),
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.MozillaFFAutocompleteData)});
        }

        public override ExtensionHolder GetHolderProgram()
        {
            // The process name "firefox" pairs with the display name "Mozilla".
            return new ExtensionHolder { Name = "Mozilla", ProcessName = "firefox" };
        }
    }
}
