/*
 * Describes where Chrome keeps the default profile's browsing data so that the shared base-class
 * logic can find it. The constructor records whether the browser is installed and fills
 * LocationPatterns with one path list per data kind. FindPrivacyInfo in the base class later turns
 * each list into a record. The finder also supplies the display name and the process that holds
 * these files.
 */
using System.Linq;
using SearchHelper.Extensions;
using Common.Helpers;
using Common.Helpers.UninstallList;

namespace SearchHelper.PrivacyFinder.Finders
{
    class ChromePrivacyInfoFinder : PrivacyInfoFinderBase
    {
        public ChromePrivacyInfoFinder()
        {
            // Setting IsInstalled through the base setter also recomputes IsShownAsInstalled,
            // which stays true while any record has paths.
            IsInstalled = SystemUninstallListHelper.IsBrowserInstalled(BrowserName.Chrome, UninstallListScopeType.All);
            LocationPatterns.Add(PrivacyInfoType.Cache, new[]
            {
                new InfoPath(InfoPathType.FileRecursive, @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\Cache\")
            });
            LocationPatterns.Add(PrivacyInfoType.History, new[]
            {
                
                new InfoPath(InfoPathType.FileRecursive, @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\History"),
                new InfoPath(InfoPathType.FileRecursive, @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\History Provider Cache"),
                new InfoPath(InfoPathType.FileRecursive, @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\Top Sites"),
                new InfoPath(InfoPathType.FileRecursive, @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\Visited Links"),
                new InfoPath(InfoPathType.FileRecursive, @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\Web Data"),
                new InfoPath(InfoPathType.FileRecursive, @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\Search Engines"),
            });
            LocationPatterns.Add(PrivacyInfoType.Cookies, new[]
            {
                new InfoPath(InfoPathType.FileRecursive, @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\Cookies")
            });
            // Web Data is already listed under History, so once FindPrivacyInfo runs the same file
            // is reported in two records.
            LocationPatterns.Add(PrivacyInfoType.Authorization, new[]
            {
                new InfoPath(InfoPathType.FileRecursive, @"%LOCALAPPDATA%\Google\Chrome\User Data\Default\Web Data")
            });
        }
        private static string applicationName = @"Google Chrome";
        public override string ApplicationName
        {
            get { return applicationName; }
        }

        /// <summary>
        /// A new holder is built on every call, pairing the display name with the process name
        /// "chrome".
        /// </summary>
        public override ExtensionHolder GetHolderProgram()
        {
            return new ExtensionHolder() {Name = @"Google Chrome", ProcessName = "chrome"};
        }
    }
}
