/*
 * Lists the Explorer history locations, which are the Recent folder and three shell registry keys,
 * for the base finder to search. IsInstalled is never set here, so it keeps the base default of
 * true.
 */
using SearchHelper.Extensions;

namespace SearchHelper.PrivacyFinder.Finders
{
    class ExplorerPrivacyInfoFinder:PrivacyInfoFinderBase
    {
        public ExplorerPrivacyInfoFinder()
        {
            LocationPatterns.Add(PrivacyInfoType.History, new InfoPath[]
            {
                new InfoPath(InfoPathType.FileDirect, @"%APPDATA%\Microsoft\Windows\Recent\"),
                new InfoPath(InfoPathType.Registry, @"HKEY_CURRENT_USER\Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\BagMRU"),
                new InfoPath(InfoPathType.Registry, @"HKEY_CURRENT_USER\Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\Bags"),
                new InfoPath(InfoPathType.Registry, @"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\BagMRU")
            });
        }
        private static string applicationName = @"Проводник";
        public override string ApplicationName
        {
            get { return applicationName; }
        }

        /// <summary>
        /// Returns null, so no holder program is given for this finder.
        /// </summary>
        public override ExtensionHolder GetHolderProgram()
        {
            return null;
        }
    }
}
