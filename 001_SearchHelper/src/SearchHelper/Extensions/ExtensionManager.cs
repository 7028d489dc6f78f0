/*
 * Runs the scan and clean passes over every extension finder, each pass only after all holder
 * programs have stopped running. The manager forwards each finder's found and removed events to
 * its own subscribers. StartScan and Clean both reload the monitor's holder list and start it;
 * when the monitor reports that no holder is running, the manager starts every finder's search or
 * clean. SearchComplete fires once every finder is back in the Free state. Progress during
 * cleaning is the share of removed items against the number marked for deletion when Clean began.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SearchHelper.Extensions
{
    public class ExtensionManager
    {
        /// <summary>
        /// The order of this list sets the order in which holders are gathered and finders are
        /// searched and cleaned.
        /// </summary>
        private List<ExtensionFinder> _finders = new List<ExtensionFinder> { new IePluginFinder(), new MozillaPluginFinder(), new OperaExtensionFinder(), new ChromeExtensionFinder(), new SafariExtensionFinder(), new GadgetFinder(), new WindowsProgramFinder() };

        public event ThreadStart SearchComplete;
        public event Action<Extension> ExtensionFound;
        public event Action<Extension> ExtensionRemoved;
        public event Action<double> Progress;
        public event ThreadStart CleanComplete;

        /// <summary>
        /// Both counters are reset by Clean and feed Progress, for example 3 removed of 12 marked
        /// gives 25.
        /// </summary>
        private int _removedCount;
        private int _totalCount;

        public ExtensionManager()
        {
            foreach (ExtensionFinder finder in _finders)
            {
                try
                {
                    // Found items go through a lambda so the manager's subscribers get every
                    // finder's results from one event.
                    finder.ExtensionFound += (Extension ext) => { ExtensionFound.Invoke(ext); };
                    // Each finder's completion rechecks all finders, so the last one to finish
                    // raises SearchComplete.
                    finder.SearchComplete += CheckSearchComplete;
                    finder.ExtensionRemoved += ExtensionRemovedHandler;
                }
                catch
                {
                }
            }

            Monitor = new HolderProgramMonitor();
        }

        public HolderProgramMonitor Monitor { get; set; }

        private void ExtensionRemovedHandler(Extension ext)
        {          
            _removedCount++;
            if (ExtensionRemoved != null)
                ExtensionRemoved(ext);
            if (Progress != null)
                Progress(100d * _removedCount / _totalCount);
        }

        /// <summary>
        ///  Метод для получения приложений-каталогов
        /// </summary>
        /// <returns>Массив объектов ExtensionHolder</returns>
        public ExtensionHolder[] GetHolderPrograms()
        {
            List<ExtensionHolder> output = new List<ExtensionHolder>();
            // An exception from any finder ends the loop, and the holders gathered before it are
            // still returned.
            try
            {
                foreach (ExtensionFinder finder in _finders)
                {
                    ExtensionHolder program = finder.GetHolderProgram();
                    // A null result means the finder has no holder program to watch.
                    if (program != null)
                        output.Add(program);
                }
            }
            catch { }
            return output.ToArray();
        }

        public void StartScan()
        {
            Monitor.Holders.Clear();
            Monitor.Holders.AddRange(this.GetHolderPrograms());
            
            // Monitor.Stop clears MonitoringEnded after raising it, so this handler runs once per
            // StartScan.
            Monitor.MonitoringEnded += DoStartScan;
            Monitor.Start();
        }

        /// <summary>
        /// Private method to use in conjuction with StartScan
        /// </summary>
        private void DoStartScan()
        {
            foreach (ExtensionFinder finder in _finders)
            {
                if (finder != null)
                {
                    // A finder that is still busy is stopped before restarting. Setting
                    // WillBeStarted makes CheckSearchComplete treat it as pending until it returns
                    // to Free.
                    if (finder.State != FinderState.Free)
                        finder.Stop();
                    finder.State = FinderState.WillBeStarted;
                    try
                    {
                        finder.Find();
                    }
                    catch { }
                }
            }
        }

        public void Clean()
        {
            try
            {
                _removedCount = 0;
                _totalCount = 0;
                // The total is counted before any finder cleans, because cleaning removes items
                // from Results.
                AddToTotalCount();
                Monitor.Holders.Clear();
                Monitor.Holders.AddRange(this.GetHolderPrograms());

                Monitor.MonitoringEnded += Monitor_MonitoringEndedBeforeClean;
                Monitor.Start();
            }
            catch
            {
            }
        }

        private void Monitor_MonitoringEndedBeforeClean()
        {
            // Cleaning runs on a pool thread and not on the thread that raised MonitoringEnded,
            // which can be the dispatcher thread through TimerTick.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    foreach (ExtensionFinder finder in _finders)
                        finder.Clean();
                    if (CleanComplete != null)
                        CleanComplete();
                }
                catch { }
            });
        }

        public void StopScan()
        {
            foreach (ExtensionFinder finder in _finders)
            {
                try
                {
                    finder.Stop();
                }
                catch { }
            }
        }

        /// <summary>
        /// Метод срабатывает при завершении поиска каждым экземпляром ExtensionFinder
        /// </summary>
        private void CheckSearchComplete()
        {
            // Any finder not in the Free state keeps SearchComplete from being raised.
            bool waitingForComplete = false;
            foreach (ExtensionFinder finder in _finders)
            {
                if (finder.State != FinderState.Free)
                    waitingForComplete = true;
            }
            if (!waitingForComplete && SearchComplete != null)
                SearchComplete();
        }

        private void AddToTotalCount()
        {
            foreach (ExtensionFinder currentFinder in _finders)
                _totalCount += currentFinder.Results.FindAll(e => e.Entry != null && e.Entry.Delete == true).Count;
        }
    }
}
