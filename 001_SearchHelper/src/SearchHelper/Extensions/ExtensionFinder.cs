using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace SearchHelper.Extensions
{
    public abstract class ExtensionFinder
    {
        public ExtensionFinder()
        {
            Results = new List<Extension>();
        }
        public abstract event Action<Extension> ExtensionFound;
        public abstract event Action<Extension> ExtensionRemoved;

        public List<Extension> Results { get; protected set; }
        public FinderState State { get; set; }

        protected Thread FinderThread;

        public event ThreadStart SearchComplete;
        public abstract ExtensionHolder GetHolderProgram();

        public virtual void Find()
        {
            try
            {
                Type thisType = this.GetType();
                Common.Logger.Log("ExtensionFinder.Find " + thisType.Name);
            }
            catch { }

            if (State != FinderState.WillBeStarted)
                Stop();
            State = FinderState.Scanning;
        }
        public virtual void Stop()
        {
            State = FinderState.Idle;
            if (FinderThread != null)
            {
                try
                {
                    FinderThread.Abort();
                }
                catch (ThreadAbortException) { }
            }
        }
        public virtual void Pause()
        {
            if (State != FinderState.Scanning)
                throw new InvalidOperationException("Pause can't called when finder in current state!");
            State = FinderState.Paused;
        }
        public virtual void Resume()
        {
            if (State != FinderState.Paused)
                throw new InvalidOperationException("Resume can't called when finder in current state!");
            State = FinderState.Scanning;
        }

        public virtual void Clean()
        {
            try
            {
                Type thisType = this.GetType();
                Common.Logger.Log("ExtensionFinder.Clean " + thisType.Name);
            }
            catch { }

            if (State != FinderState.Idle)
                throw new InvalidOperationException("Clean can't be called when finder is in current state!");
            State = FinderState.Cleaning;
        }

        protected void SleepPause()
        {
            while (State == FinderState.Paused)
                Thread.Sleep(10);
        }
        protected void InvokeSearchComplete()
        {
            State = FinderState.Idle;
            try
            {
                Type thisType = this.GetType();
                Common.Logger.Log("ExtensionFinder.InvokeSearchComplete " + thisType.Name + " complete");
            }
            catch { }

            if (SearchComplete != null)
                SearchComplete();
        }
        protected void InvokeCleanComplete()
        {
            State = FinderState.Idle;
            try
            {
                Type thisType = this.GetType();
                Common.Logger.Log("ExtensionFinder.InvokeCleanComplete " + thisType.Name + " complete");
            }
            catch { }
        }

        protected bool MustExtensionBeDeleted(Extension ext)
        {
            if (ext != null && ext.Entry != null)
            {
                bool res = false;
                ext.Entry.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => 
                {
                    res = ext.Entry.Delete == true;
                }));//using UI thread.
                return res;
            }
            return false;
        }
    }
}
