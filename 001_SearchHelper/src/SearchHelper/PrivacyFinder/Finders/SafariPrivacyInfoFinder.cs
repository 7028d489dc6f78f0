/*
 * Registers Safari's cache, cookie, history and key-file locations with the base finder, all as
 * recursive file paths from KnownInformation. It sets IsInstalled from the uninstall lists of
 * every scope. Like the Firefox and Opera finders, it adds no exec actions, so cleanup consists
 * only of the base class deleting these paths.
 */
namespace SearchHelper.PrivacyFinder.Finders
{
    using Common;
    using Common.Helpers.UninstallList;
    using Common.Win32;
    using Common.Win32.Manager;

    using SearchHelper.Extensions;

    using Microsoft.Win32;

    /// <summary>
    /// The safari privacy info finder.
    /// </summary>
    internal class SafariPrivacyInfoFinder : PrivacyInfoFinderBase
    {
        /// <summary>
        /// The application name.
        /// </summary>
        private static string applicationName = "Safari";

        /// <summary>
        /// Initializes a new instance of the <see cref="SafariPrivacyInfoFinder"/> class.
        /// </summary>
        public SafariPrivacyInfoFinder()
        {
            // The uninstall lists are checked once here, in the constructor, so IsInstalled
            // reflects the state at construction time.
            this.IsInstalled = SystemUninstallListHelper.IsBrowserInstalled(BrowserName.Safari, UninstallListScopeType.All);
            this.LocationPatterns.Add(
                PrivacyInfoType.Cache, 
                new[]
                    {
                        new InfoPath(InfoPathType.FileRecursive, KnownInformation.SafariCacheTemp), 
                    });

            this.LocationPatterns.Add(
                PrivacyInfoType.Cookies, 
                new[]
                    {
                        new InfoPath(InfoPathType.FileRecursive, KnownInformation.SafariCookiesTemp), 
                    });
            // History lists five separate paths: the history file, its index, two index-database
            // entries and a history temp entry. Each becomes its own InfoPath and is deleted
            // independently.
            this.LocationPatterns.Add(
                PrivacyInfoType.History, 
                new[]
                    {
                        new InfoPath(InfoPathType.FileRecursive, KnownInformation.SafariHistory), 
                        new InfoPath(InfoPathType.FileRecursive, KnownInformation.SafariHistoryIndex), 
                        new InfoPath(InfoPathType.FileRecursive, KnownInformation.SafariHistoryIndexDatabaseTemp6), 
                        new InfoPath(InfoPathType.FileRecursive, KnownInformation.SafariHistoryIndexDatabaseTemp5), 
                        new InfoPath(InfoPathType.FileRecursive, KnownInformation.SafariHistoryTemp), 
                    });
            // Authorization holds only the keys temp path; no registry keys are used for Safari.
            this.LocationPatterns.Add(
                PrivacyInfoType.Authorization, 
                new[]
                    {
                        new InfoPath(InfoPathType.FileRecursive, KnownInformation.SafariKeysTemp), 
                    });
        }

        /// <summary>
        /// Gets the application name.
        /// </summary>
        public override string ApplicationName
        {
            get
            {
                return applicationName;
            }
        }

        /// <summary>
        /// Return extension holder representing current finder and program.
        /// </summary>
        /// <returns>Information about holder program.</returns>
        public override ExtensionHolder GetHolderProgram()
        {
            // The display name matches applicationName, and the process name is the lowercase
            // "safari".
            return new ExtensionHolder { Name = "Safari", ProcessName = "safari" };
        }
    }
}
