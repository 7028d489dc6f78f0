/*
 * Polls the process list to see whether any program in Holders is still running. RunningHolders is
 * rebuilt on each check. Start runs a timer and checks once at once, and each timer tick marshals
 * the check onto the WPF dispatcher. When no holder is running, Stop disposes the timer, raises
 * MonitoringEnded once and then clears its subscribers. If Stop is called while holders still run,
 * their items are unmarked for deletion. KillAll ends every process whose name matches a holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace SearchHelper.Extensions
{
    public class HolderProgramMonitor
    {
        /// <summary>
        /// A null timer means monitoring is not active, and Stop does nothing then.
        /// </summary>
        Timer _timer = null;
        public event ThreadStart MonitoringEnded;

        public List<ExtensionHolder> Holders { get; set; }
        public ObservableCollection<ExtensionHolder> RunningHolders { get; set; }

        public HolderProgramMonitor()
        {
            Holders = new List<ExtensionHolder>();
            RunningHolders = new ObservableCollection<ExtensionHolder>();
        }
        public HolderProgramMonitor(IEnumerable<ExtensionHolder> holders): this()
        {
            Holders.AddRange(holders);
        }

        /// <summary>
        /// The period is in milliseconds. A due time of zero fires the first tick at once on a pool
        /// thread, and CheckHolders also runs here on the caller's thread.
        /// </summary>
        public void Start(long timeout = 1000)
        {
            this._timer = new Timer(TimerTick, this, 0, timeout);
            CheckHolders();
        }

        /// <summary>
        /// The method is static and gets its monitor from the timer state. It needs
        /// Application.Current, and Dispatcher.Invoke blocks the pool thread until CheckHolders
        /// finishes.
        /// </summary>
        static void TimerTick(object state)
        {
            HolderProgramMonitor monitor = state as HolderProgramMonitor;
            if (monitor != null)
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(monitor.CheckHolders));
        }

        private void CheckHolders()
        {
            if (CheckIfHoldersExited())
                Stop();
        }
        private bool CheckIfHoldersExited()
        {
            // The lock covers the clear-and-refill step, so Stop does not walk a half-built list.
            lock (RunningHolders)
            {                
                List<Process> processes = new List<Process>(Process.GetProcesses());
                RunningHolders.Clear();

                foreach (ExtensionHolder holder in Holders)
                {
                    if (holder != null)
                    {
                        string processName = holder.ProcessName;
                        // Names are compared ignoring case, so a holder named "firefox" matches a
                        // process named "Firefox". The check uses one process snapshot taken
                        // above.
                        holder.IsRunning = processes.Exists(p => string.Compare(processName, p.ProcessName, StringComparison.CurrentCultureIgnoreCase) == 0);
                        if (holder.IsRunning)
                            RunningHolders.Add(holder);
                    }
                }
            }
            // Returns true when there are no holders at all, so monitoring ends on the first
            // check.
            return RunningHolders.Count == 0;
        }
      
        public void Stop()
        {
            if (this._timer != null)
            {
                this._timer.Dispose();
                this._timer = null;

                // Items of holders that are still running are excluded from deletion
                if (!CheckIfHoldersExited())
                {
                    lock (RunningHolders)
                    {
                        foreach (ExtensionHolder holder in RunningHolders)
                        {
                            if (holder != null)
                            {
                                if (holder.AssosiatedInfo != null)
                                {
                                    // The controller is told the selected size before the item is
                                    // unmarked and that state is memorized.
                                    if (holder.AssosiatedCleanContoller != null)
                                        holder.AssosiatedCleanContoller.ReportUncheckedItemsSize(holder.AssosiatedInfo.SelectedSize);
                                    holder.AssosiatedInfo.Delete = false;
                                    holder.AssosiatedInfo.MemorizeDeleteState(true);
                                }
                            }
                        }
                    }
                }

                if (MonitoringEnded != null)
                {
                    MonitoringEnded();
                    // Subscribers must attach again before the next Start.
                    this.MonitoringEnded = null;
                }
            }
        }

        public void KillAll()
        {

            try
            {
                // Failures here, such as a missing service, are swallowed so that killing the
                // holder processes still goes ahead.
                var controller = new System.ServiceProcess.ServiceController("iaStorDataSvc");
                controller.ExecuteCommand(150);
            }
            catch
            {
            }


            List<Process> processes = new List<Process>(Process.GetProcesses());

            foreach (var holder in Holders)
            {
                if (holder != null)
                {
                    String processName = holder.ProcessName;
                    // Every process whose name matches the holder, ignoring case, is killed, and
                    // failures such as access denied are ignored.
                    List<Process> suitables = processes.FindAll(p => string.Compare(p.ProcessName, processName, true) == 0);

                    foreach (Process p in suitables)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
