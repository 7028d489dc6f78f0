using System.Collections.ObjectModel;
using SearchHelper.Extensions;

namespace SearchHelper.PrivacyFinder
{
    /// <summary>
    /// Finder of one program's privacy data
    /// </summary>
    public interface IPrivacyInfoFinder
    {
        ObservableCollection<PrivacyInfoRecord> Records { get; }
        bool? FullDelete { get; set; }
        void FindPrivacyInfo();
        ExtensionHolder GetHolderProgram();
        void SetLastCleanedTime(PrivacyInfoType type);
    }

    /// <summary>
    /// Kind of privacy data
    /// </summary>
    public enum PrivacyInfoType
    {
        Cache,
        History,
        Cookies,
        Authorization
    }

    /// <summary>
    /// How an InfoPath pattern is read and removed
    /// </summary>
    public enum InfoPathType
    {
        FileRecursive,
        FileDirect,
        Registry
    }

    /// <summary>
    /// Action run to remove the data of an ExecInfoPath
    /// </summary>
    public delegate void ExecInfoPathAction();
}
