/*
 * Registers Opera's cache, history, cookie and form history locations with the base finder as
 * recursive file paths from KnownInformation. It sets IsInstalled from the uninstall lists of
 * every scope. All cleanup behaviour comes from the base class; no exec actions or throttle are
 * added here.
 */
using Common;
using Common.Win32;
using Common.Win32.Manager;
using SearchHelper.Extensions;
using Microsoft.Win32;
using Common.Helpers.UninstallList;

namespace SearchHelper.PrivacyFinder.Finders
{
    internal class OperaPrivacyInfoFinder : PrivacyInfoFinderBase
    {
        private static string applicationName = "Opera Internet Browser";

        public override string ApplicationName
        {
            get { return applicationName; }
        }

        public OperaPrivacyInfoFinder()
        {
            IsInstalled = SystemUninstallListHelper.IsBrowserInstalled(BrowserName.Opera, UninstallListScopeType.All);

            // Cache and History each list two KnownInformation paths, the second carrying a 9
            // suffix; both are registered under the same type.
            LocationPatterns.Add(PrivacyInfoType.Cache, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.OperaCache),
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.OperaCache9)});

            LocationPatterns.Add(PrivacyInfoType.History, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.OperaHistory),
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.OperaHistory9)});

            LocationPatterns.Add(PrivacyInfoType.Cookies, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.OperaCookies)});
            // The Authorization entry has only the form-history file.
            LocationPatterns.Add(PrivacyInfoType.Authorization, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, KnownInformation.OperaFormUrlHistoryLite)});
        }

        public override ExtensionHolder GetHolderProgram()
        {
            // The process name is "Opera" with a capital O, unlike the lowercase names the other
            // finders return.
            return new ExtensionHolder { Name = "Opera Internet Browser", ProcessName = "Opera" };
        }
    }
}
