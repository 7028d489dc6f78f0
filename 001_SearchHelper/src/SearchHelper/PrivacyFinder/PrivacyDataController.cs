/*
 * Coordinates the finders that look for stored privacy data and then erase it. StartSearch
 * rebuilds the finder list, runs each finder's search and drops finders whose IsShownAsInstalled
 * is false. DeleteAllFinders folds the tri-state FullDelete of every finder into one tri-state,
 * and its setter pushes a value down to every finder; the ChangeFromParent and SetterFromChild
 * flags keep a change from echoing back. Erase works on whatever Finders holds, so it follows
 * StartSearch. It gathers every path flagged NeedsToBeDeleted, checks the programs that hold those
 * paths, and erases on a background thread only when none of them are still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using SearchHelper.PrivacyFinder.Finders;
using Common;
using SearchHelper.Extensions;

namespace SearchHelper.PrivacyFinder
{
    /// <summary>
    /// Bindings watch this class through PropertyChanged. The finders list is the state that
    /// search, selection and erasing all share.
    /// </summary>
    public class PrivacyDataController : INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// Создаем новый контроллер данных о личной информации
        /// </summary>
        public PrivacyDataController()
        {
        }
        #endregion

        #region private void OnPropertyChanged(string propName)
        /// <summary>
        /// Упор. пор. событие изменения данных
        /// </summary>
        /// <param name="propName">Имя изменившегося свойства</param>
        private void OnPropertyChanged(string propName)
        {
            // как обычно...
            if (PropertyChanged != null)
            {
                // The event field is null when nothing is subscribed, which is why the call is
                // guarded.
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region public bool? DeleteAllFinders
        /// <summary>
        /// Если true, нужно очищать все найденные инфо
        /// </summary>
        public bool? DeleteAllFinders
        {
            get
            {
                // Only finders with non-empty records are counted. Each one adds 1 if FullDelete
                // is true, 0.5 if it is null and 0 if it is false. For example, three such finders
                // with true, null and false give 1.5 against 3, so the result is null; three
                // finders that are all true give 3 against 3, so the result is true.
                double selectedScore = 0;
                int findersWithRecords = 0;
                // определяем, выделен ли каждый из поисковиков
                foreach (IPrivacyInfoFinder finder in Finders)
                {
                    if (finder.FullDelete == true && ((PrivacyInfoFinderBase)finder).HasNotEmptyRecords) selectedScore += 1.0;
                    else if (finder.FullDelete == null && ((PrivacyInfoFinderBase)finder).HasNotEmptyRecords) selectedScore += 0.5;
                    if (((PrivacyInfoFinderBase)finder).HasNotEmptyRecords) findersWithRecords++;
                }
                // The zero test comes first, so having no finders with records gives false rather
                // than the true that 0 == 0 would give.
                if (selectedScore == 0) return false;
                else if (selectedScore == findersWithRecords) return true;
                else return null;
            }
            // While SetterFromChild is true, a finder is updating this aggregate itself, so only
            // the notification is raised. Otherwise the value goes down to every finder.
            set
            {
                // no need if it is called from child
                if (!SetterFromChild)
                {
                    // тогда обрабатываем каждый из детей
                    foreach (IPrivacyInfoFinder finder in Finders)
                    {
                        var finderBase = finder as PrivacyInfoFinderBase;

                        // ChangeFromParent is true only for the length of this one assignment. It
                        // tells the finder that the change came from here, so the finder does not
                        // push the value back up.
                        finderBase.ChangeFromParent = true;
                        finder.FullDelete = value;
                        finderBase.ChangeFromParent = false;
                    }
                }
                // событие
                OnPropertyChanged("DeleteAllFinders");
            }
        }
        #endregion // public bool? DeleteAllFinders

        #region public ObservableList<IPrivacyInfoFinder> Finders
        private readonly ObservableList<IPrivacyInfoFinder> finders = new ObservableList<IPrivacyInfoFinder>();

        /// <summary>
        /// Список обработчиков с личной инфо
        /// </summary>
        public ObservableList<IPrivacyInfoFinder> Finders
        {
            get
            {
                return finders;
            }
        }
        #endregion // public ObservableList<IPrivacyInfoFinder> Finders

        /// <summary>
        /// One monitor is reused across Erase calls. Its Holders list is cleared at the start of
        /// each call.
        /// </summary>
        private readonly HolderProgramMonitor Monitor = new HolderProgramMonitor();

        #region public event ProgramsNeedToBeClosedEventHandler ProgramsNeedToBeClosed
        /// <summary>
        /// Делегат для обработчика события закрытия приложений
        /// </summary>
        public delegate bool ProgramsNeedToBeClosedEventHandler(HolderProgramMonitor monitor);
        /// <summary>
        /// Событие закрытия приложений (вызывается, при необходимости,
        /// до очистки информации).
        /// </summary>
        public event ProgramsNeedToBeClosedEventHandler ProgramsNeedToBeClosed;
        #endregion // public ProgramsNeedToBeClosedEventHandler ProgramsNeedToBeClosed

        #region public void AddAllKnownFinders()
        /// <summary>
        /// Добавляет в массив поисковиков сведений все известные программы
        /// </summary>
        public void AddAllKnownFinders()
        {
            // Each finder gets Parent set to this controller. The method appends and does not
            // clear, so calling it twice would list every finder twice.
            finders.Add(new IePrivacyInfoFinder { Parent = this });
            finders.Add(new OperaPrivacyInfoFinder { Parent = this });
            finders.Add(new MozillaPrivacyInfoFinder { Parent = this });
            finders.Add(new ChromePrivacyInfoFinder { Parent = this });
            finders.Add(new SafariPrivacyInfoFinder { Parent = this });
            finders.Add(new ExplorerPrivacyInfoFinder { Parent = this});
        }
        #endregion // public void AddAllKnownFinders()

        #region public void StartSearch()
        /// <summary>
        /// Запускает поиск личной информации.
        /// </summary>
        public void StartSearch()
        {
            // Clearing first lets repeated searches start again without duplicate finders.
            finders.Clear();

            AddAllKnownFinders();

            foreach (var finder in finders)
            {
                finder.FindPrivacyInfo();
            }

            // find all finders with info
            for (int idx = finders.Count - 1; idx >= 0; --idx)
            {
                // The loop runs backwards so that RemoveAt does not shift entries that are still
                // to be visited. A finder that does not derive from PrivacyInfoFinderBase is
                // always kept.
                var privacyFinder = finders[idx] as PrivacyInfoFinderBase;

                if (privacyFinder != null)
                {
                    if (!privacyFinder.IsShownAsInstalled)
                    {
                        finders.RemoveAt(idx);
                    }
                }
            }
        }
        #endregion

        #region private void RaiseProgramsNeedToBeClosed(HolderProgramMonitor monitor)
        private void RaiseProgramsNeedToBeClosed(HolderProgramMonitor monitor)
        {
            // The handler's bool return value is not used; only RunningHolders, read after the
            // handler returns, decides whether erasing goes ahead.
            if (ProgramsNeedToBeClosed != null) ProgramsNeedToBeClosed(monitor);
        }
        #endregion

        #region public void Erase(Action<bool> onErasingFinished)
        /// <summary>
        /// Pairs a path with the record that owns it. The worker then removes the path from that
        /// record's Paths and stamps the last cleaned time on the record's finder.
        /// </summary>
        private struct ItemToErase
        {
            public PrivacyInfoRecord Container;
            public IInfoPath Item;
        };
        /// <summary>
        /// Удаляем (очищаем) выбранные приложения
        /// </summary>
        public void Erase(Action<bool> onErasingFinished)
        {
            // Every flagged path across all finders and records is collected before anything is
            // removed.
            var itemsToErase = new List<ItemToErase>();

            // Prepare erase:
            Monitor.Holders.Clear();
            foreach (IPrivacyInfoFinder finder in Finders)
            {
                bool processHolder = false;
                foreach (PrivacyInfoRecord record in finder.Records)
                {
                    foreach (IInfoPath info in record.Paths)
                    {
                        if (info.NeedsToBeDeleted)
                        {
                            // на данный момент для чистки файлов
                            // запомним всё !!!
                            itemsToErase.Add(new ItemToErase 
                            { 
                                Container = record, 
                                Item = info 
                            });
                            // этот процессов нужно закрыть
                            processHolder = true;
                        }
                    }
                }
                // A finder adds its holder program once, and only if at least one of its paths is
                // flagged.
                if (processHolder) Monitor.Holders.Add(finder.GetHolderProgram());
            }

            // If holders are running after the start, the event is raised synchronously so the
            // handler can get them closed. The count is read again after the handler returns, and
            // erasing happens only when it is zero.
            Monitor.Start(1000); // heart monitor start
            if (Monitor.RunningHolders.Count > 0)
            {
                RaiseProgramsNeedToBeClosed(Monitor);
            }
            bool success = Monitor.RunningHolders.Count == 0;
            Monitor.Stop();

            // Now we should wait until we can clear data from all 
            // running programs or stop if the user says so.
            if (success)
            {
                // Now we should clean all items      
                var destinationDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
                // The worker removes the items and sets the cleaned time on its own thread.
                // Paths.Remove and the final callback go through the caller's dispatcher when the
                // caller has one. Invoke is synchronous, so each removal finishes before the next
                // item starts.
                Thread worker = new Thread(delegate()
                {
                    foreach (ItemToErase itemToErase in itemsToErase)
                    {
                        // remove the item
                        itemToErase.Item.Remove();
                        // set the last time of cleaning
                        itemToErase.Container.Parent.SetLastCleanedTime(itemToErase.Container.InfoType);
                        // Remove this element from collection
                        if (destinationDispatcher != null)
                        {
                            destinationDispatcher.Invoke(DispatcherPriority.Normal, (Common.Action) delegate
                                                                                                   	{
                            														itemToErase.Container.Paths.Remove(itemToErase.Item);
                                                                                                   	});
                        }
                        else
                        {
                            itemToErase.Container.Paths.Remove(itemToErase.Item);
                        }
                    }

                    // finished!
                    if (onErasingFinished != null)
                    {
                        if (destinationDispatcher != null)
                            destinationDispatcher.Invoke(DispatcherPriority.Normal, onErasingFinished, true);
                        else
                            onErasingFinished(true);
                    }
                });
                // As a background thread, the worker does not keep the process alive on exit.
                worker.IsBackground = true;
                worker.Name = "Erasing last cleaned infos worker thread";
                worker.Start();
            }
            else
            {
                // On this path the callback runs at once on the calling thread with false, and
                // nothing is removed.
                if (onErasingFinished != null) onErasingFinished(false);
            }
        }
        #endregion // public void Erase()

        #region public event PropertyChangedEventHandler PropertyChanged
        /// <summary>
        /// Событие изменения данных (INotifyPropertyChanged)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // public event PropertyChangedEventHandler PropertyChanged

        #region public bool SetterFromChild
        /// <summary>
        /// Able to not update parent setter
        /// </summary>
        public bool SetterFromChild;

        #endregion
    }
}
