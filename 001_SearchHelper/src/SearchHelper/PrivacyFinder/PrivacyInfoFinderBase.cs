/*
 * Provides the shared search and selection logic behind each per-application privacy finder.
 * Subclasses fill LocationPatterns in their constructors, and FindPrivacyInfo rebuilds Records
 * from it. A collection-change handler keeps NotEmptyRecordsCount, and with it IsShownAsInstalled,
 * in step with the records. FullDelete ties three levels of selection together: it pushes a choice
 * down to the records and rolls the finders' states up into the parent controller. The
 * ChangeFromParent and SetterFromChild flags mark which direction a change is flowing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using SearchHelper.Extensions;

namespace SearchHelper.PrivacyFinder
{
    public abstract class PrivacyInfoFinderBase:IPrivacyInfoFinder, INotifyPropertyChanged
    {
        /// <summary>
        /// Maps each data kind to the paths searched for it. A kind with no entry produces no
        /// record at all.
        /// </summary>
        protected readonly Dictionary<PrivacyInfoType,IEnumerable<InfoPath>> LocationPatterns=new Dictionary<PrivacyInfoType, IEnumerable<InfoPath>>();
        private readonly ObservableCollection<PrivacyInfoRecord> _records = new ObservableCollection<PrivacyInfoRecord>();

        public abstract string ApplicationName { get; }
        public abstract ExtensionHolder GetHolderProgram();

        public PrivacyInfoFinderBase()
        {
            // This subscription in the constructor is what keeps NotEmptyRecordsCount current. It
            // recounts on every add, remove or clear of the collection.
            _records.CollectionChanged += _records_CollectionChanged;
        }
        private void _records_CollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            int counter = 0;
            // A record's paths changing later does not raise this event. The count is right after
            // FindPrivacyInfo because each record gets its patterns before it is added.
            foreach (var privacyInfoRecord in Records)
            {
                if (privacyInfoRecord.Paths.Count>0)
                    counter ++;
            }
            NotEmptyRecordsCount = counter;
        }
		public PrivacyDataController Parent { get; set; }
        public bool ChangeFromParent = false;
        public bool SetterFromChild = false;
        private int safetyLevel = 3; /*0- никакой, 1-низкий, 2- нормальный, 3 - полный*/
        public int SafetyLevel
        {
            get
            {
                return safetyLevel;
            }
            set
            {
                safetyLevel = value;
            }
        }
        /// <summary>
        /// The getter is tri-state. It returns true when every record is marked, false when none
        /// is, and null for a partial selection. An empty Records collection gives true, because 0
        /// equals a count of 0.
        /// </summary>
        public bool? FullDelete
        {
            get
            {
                double selected = 0;
                foreach (var record in _records)
                {
                    if (record.Delete)
                    {
                        ++selected;
                    }
                }

                if (selected == _records.Count)
                    return true;
                return selected <= 0 ? false : (bool?) null;
            }
            set
            {
                // When the change comes from a child record, that record already holds its new
                // value, so the push-down to the records is skipped.
                if (!SetterFromChild)
                {
                    foreach (PrivacyInfoRecord privacyInfoRecord in _records)
                    {
                        privacyInfoRecord.ChangeFromParent = true;
                        privacyInfoRecord.Delete = (value == true);
                        privacyInfoRecord.ChangeFromParent = false;
                    }
                }
                int counter = 0;
                foreach (PrivacyInfoRecord privacyInfoRecord in _records)
                {
                    if (privacyInfoRecord.Delete)
                        ++ counter;
                }
                // Sets SafetyLevel from how many records are marked. For example, with 5 records,
                // 5 marked gives 3, 2 marked gives 2, 1 marked gives 1 and 0 marked gives 0. An
                // empty collection gives 3.
                if (counter>= _records.Count)
                    SafetyLevel = 3;
                else if (counter>1)
                    SafetyLevel = 2;
                else if (counter>0)
                    SafetyLevel = 1;
                else
                    SafetyLevel = 0;
                // Rolls the finders up into the parent, where a full finder scores 1 and a partial
                // one scores 0.5. For example, with 3 finders where one is full and one partial,
                // the score is 1.5, so DeleteAllFinders becomes null.
                if (Parent != null && !ChangeFromParent)
                {
                    // Parent.SetterFromChild is held true only while DeleteAllFinders is assigned
                    // and is then cleared.
                    Parent.SetterFromChild = true;
                    double selectedScore = 0;
                    foreach (var privacyInfoFinder in Parent.Finders)
                    {
                        if (privacyInfoFinder.FullDelete == true)
                            ++ selectedScore;
                        else if (privacyInfoFinder.FullDelete == null)
                            selectedScore += 0.5;
                    }
                    if (selectedScore == 0)
                        Parent.DeleteAllFinders = false;
                    else if (selectedScore == Parent.Finders.Count)
                        Parent.DeleteAllFinders = true;
                    else
                        Parent.DeleteAllFinders = null;
                    Parent.SetterFromChild = false;
                }
                RaisePropertyChanged("FullDelete");
                RaisePropertyChanged("SafetyLevel");
            }
        }
		
		private int notEmptyRecordsCount;
        public bool HasNotEmptyRecords
        {
            get
            {
                return NotEmptyRecordsCount > 0;
            }
        }
        private bool isShownAsInstalled = true;
        public bool IsShownAsInstalled
        {
            get { return isShownAsInstalled; }
            private set
            {
                if (isShownAsInstalled != value)
                {
                    isShownAsInstalled = value;
                    RaisePropertyChanged("IsShownAsInstalled");
                }
            }
        }

        private bool isInstalled = true;
        public bool IsInstalled
        {
            get
            {
                return isInstalled;
            }
            set
            {
                if (isInstalled != value)
                {
                    isInstalled = value;
                    RaisePropertyChanged("IsInstalled");
                    // The finder stays visible when it is not installed but leftover data was
                    // found.
                    IsShownAsInstalled = isInstalled || notEmptyRecordsCount > 0;
                }
            }
        }
        public int NotEmptyRecordsCount
        {
            get
            {
                return notEmptyRecordsCount;
            }
            private set
            {
                if (notEmptyRecordsCount != value)
                {
                    notEmptyRecordsCount = value;
                    RaisePropertyChanged("NotEmptyRecordsCount");
                    IsShownAsInstalled = isInstalled || notEmptyRecordsCount > 0;
                }
            }
        }

        public ObservableCollection<PrivacyInfoRecord> Records
        {
            get { return _records; }
        }

        public virtual void FindPrivacyInfo()
        {
            FindPrivacyInfo((PrivacyInfoType[]) Enum.GetValues(typeof (PrivacyInfoType)));
        }

        /// <summary>
        /// Clears and rebuilds Records in the order given. A type listed twice yields two records.
        /// When AllowPrivacySearch refuses a type, its record is still added but carries no
        /// patterns.
        /// </summary>
        public virtual void FindPrivacyInfo(params PrivacyInfoType[] types)
        {
            _records.Clear();
            foreach (PrivacyInfoType type in types)
            {
                IEnumerable<InfoPath> paths;
                if (LocationPatterns.TryGetValue(type, out paths))
                {
                    PrivacyInfoRecord infoRecord = new PrivacyInfoRecord(ApplicationName, type) {Parent = this};
                    if (AllowPrivacySearch(type))
                    {
                        infoRecord.AddPatterns(paths);
                    }
                    _records.Add(infoRecord);
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Builds the key from the display name and the type, for example "Google Chrome.History".
        /// </summary>
        protected string GetLastTimeCleanedKey(PrivacyInfoType type)
        {
            return $"{this.ApplicationName}.{type}";
        }
        public void SetLastCleanedTime(PrivacyInfoType type)
        {
            SetLastCleanedTime(type, DateTime.Now);
        }
        /// <summary>
        /// A null time removes the stored entry, so GetLastCleanTime returns null again for that
        /// type.
        /// </summary>
        protected void SetLastCleanedTime(PrivacyInfoType type, DateTime? time)
        {
            string key = GetLastTimeCleanedKey(type);
            if (time.HasValue)
            {
                lastTimeCleaned[key] = time.Value;
            }
            else
            {
                lastTimeCleaned.Remove(key);
            }
        }
        /// <summary>
        /// This dictionary is static, so all finders share it, and the ApplicationName prefix keeps
        /// their keys apart. Entries live only in memory.
        /// </summary>
        static Dictionary<string, DateTime> lastTimeCleaned= new Dictionary<string, DateTime>();
        /// <summary>
        /// Время последней очистки
        /// </summary>
        public DateTime? GetLastCleanTime(PrivacyInfoType type)
        {
            string key = GetLastTimeCleanedKey(type);
            if (lastTimeCleaned.ContainsKey(key))
                return lastTimeCleaned[key];
            return null;
        }
        /// <summary>
        /// Subclasses override this to make records that skip the path search.
        /// </summary>
        protected virtual bool AllowPrivacySearch(PrivacyInfoType type)
        {
            return true;
        }
    }
}
