/*
 * Coordinates registry scanning, cleaning and restoring, each running on its own worker thread
 * started by a Begin method and ended by a Stop method. Three working-state flags are kept
 * mutually exclusive: setting one to true forces the other two to false, and every real change
 * raises that operation's state event. Pausing only clears a flag, and WaitWhilePause polls until
 * some flag is true again. Errors and Settings are created on first access. The Deleter and
 * Restorer helpers receive this instance when the parameterless constructor is used. Public Invoke
 * methods let outside code raise progress events.
 */
using System;
using System.Collections.Generic;
using Common;
using System.Threading;


namespace RegistryCleaner
{
    /// <summary>
    /// Полнофункциональный класс - основа этой прогомки для уборки в реестре.
    /// Инкапсулирует в себе все методы и средства для сканирования реестра на ошибки,
    /// обработки найденных ошибок, создания бекапов, восстановления и т.д.
    /// </summary>
    public class RegScannerMasterClass
    {
        /// <summary>
        /// Timeout in milliseconds for the Join calls in SleepScaning, SleepRestoring and
        /// WaitWhilePause, so one poll step or wait lasts at most 500 ms by default.
        /// </summary>
        public int TimeOfReaction = 500;
        /// <summary>
        /// Takes ready-made helpers instead of building them, so the caller decides which master
        /// class (if any) they refer to.
        /// </summary>
        public RegScannerMasterClass(Deleter deleter, Restorer restorer)
        {
            Deleter  = deleter;
            Restorer = restorer;
         }
        /// <summary>
        /// Builds a Deleter and a Restorer bound to this instance.
        /// </summary>
        public RegScannerMasterClass()
        {
            Deleter  = new Deleter(this);
            Restorer = new Restorer(this);
        }


        #region Events

        #region Scanning
        public event ScaningPathChangedDelegate ScaningPathChanged;
        public event ScaningStateChangedDelegate ScaningStateChanged;
        public event ScaningScanerChangedDelegate ScaningScanerChanged;
        public event ScaningComplitedDelegate ScaningCompited;
        #endregion

        #region Cleaning
        public event CleaningComplitedDelegate CleaningComplited;
        public event CleaningStateChangedDelegate CleaningStateChanged;
        public event CleaningRegKeyChangedDelegate CleaningRegKeyChanged;
        #endregion

        #region Restoring

        public event RestoringComplitedDelegate RestoringComplited;
        public event RestoringStateChangedDelegate RestoringStateChanged;
        public event RestoringRegKeyChangedDelegate RestoringRegKeyChanged;
        #endregion

        #endregion

        #region Radical classes and properties

        #region Settings
        private RegistryCleanerSettings _settings;
        /// <summary>
        /// Created on first read, so every later read returns the same settings object.
        /// </summary>
        public RegistryCleanerSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new RegistryCleanerSettings();
                }
                return _settings;
            }
        }
        #endregion

        #region Errors
        private List<RegistryError> _errors;
        /// <summary>
        /// On first read it caches whatever HelpfulClass.RegistryCleaner.Error returns, and later
        /// reads return that cached list.
        /// </summary>
        public ICollection<RegistryError> Errors
        {
            get
            {
                if (_errors == null)
                {
                    _errors = HelpfulClass.RegistryCleaner.Error;
                }
                return _errors;
            }
            private set
            {
                // Empties the current list first, so the new contents replace the old ones rather
                // than adding to them. A null value throws in the foreach that follows.
                ClearAllRegistryErrors();
                foreach (RegistryError err in value)
                {
                    Errors.Add(err);
                }
            }
        }
        #endregion

        #region Deleter
        private Deleter m_deleter;
        public Deleter Deleter
        {
            get
            {
                return m_deleter;
            }
            private set
            {
                m_deleter = value;
            }
        }
        #endregion

        #region Restore

        private Restorer m_restorer;
        public Restorer Restorer
        {
            get
            {
                return m_restorer;
            }
            private set
            {
                m_restorer = value;
            }
        }
        #endregion

        #endregion //Radical classes and properties

        #region Scaning
        #region Fields



        /// <summary>
        /// Replaced by each BeginScaning or BeginScaningAll call after the previous thread has been
        /// stopped.
        /// </summary>
        public Thread ScaningThread;
        private bool _scanerIsOnWorkingState;


        /// <summary>
        /// Bit mask of the scanners the next scanning run should execute, read by ScanerToRun on
        /// the worker thread.
        /// </summary>
        private ScanersEnum ScanersNeedToBeRun;

        #endregion Fields
        #region Scaning State
        public bool ScanerIsOnWorkingState
        {
            get
            {
                return _scanerIsOnWorkingState;
            }
            private set
            {
                // Returning early on an unchanged value means the state event fires only on real
                // transitions, which also prevents endless recursion between the three setters.
                if (_scanerIsOnWorkingState == value)
                {
                    return;
                }
                _scanerIsOnWorkingState = value;
                // Turning scanning on clears the cleaning and restoring flags, so at most one of
                // the three flags is true at a time.
                if (value)
                {
                    CleanerIsOnWorkingState = false;
                    RestorerIsOnWorkingState = false;
                }
                if (ScaningStateChanged != null)
                {
                    ScaningStateChanged(_scanerIsOnWorkingState);
                }
            }
        }
        /// <summary>
        /// C# only lets the declaring class raise an event, so this public wrapper lets other code
        /// report the path being scanned.
        /// </summary>
        public void InvokeScaningPathChanged(string path)
        {
            if (ScaningPathChanged != null)
            {
                ScaningPathChanged(path);
            }
        }
        #endregion //Scaning State
        #region Scaning Handling
        public void WaitForScaning()
        {
            if (ScaningThread != null)
            {
                ScaningThread.Join();
            }
        }
        /// <summary>
        /// Blocks the caller for up to TimeOfReaction ms, or until the scanning thread ends, but
        /// only while scanning is paused. Otherwise it returns at once.
        /// </summary>
        public void SleepScaning()
        {
                if (ScanerIsOnWorkingState == false)
                {
                    if (ScaningThread != null)
                    {
                        ScaningThread.Join(TimeOfReaction);
                    }
                }
        }
        /// <summary>
        /// Only clears the flag; the thread keeps running unless its code waits, for example
        /// through WaitWhilePause.
        /// </summary>
        public void PauseScaning()
        {
            ScanerIsOnWorkingState = false;
        }

        public void ResumeScaning()
        {
            ScanerIsOnWorkingState = true;
        }

        /// <summary>
        /// Abort followed by Join waits until the thread has actually ended. The flag is cleared
        /// afterwards, which raises ScaningStateChanged(false) only if it was true.
        /// </summary>
        public void StopScaning()
        {
            if (ScaningThread != null) 
                try
                {
                    ScaningThread.Abort();
                    ScaningThread.Join();
                }
                catch (ThreadAbortException) { }
            ScanerIsOnWorkingState = false;
        }

        /// <summary>
        /// A NONE mask does nothing, leaving any running scan untouched. Otherwise the old scan is
        /// stopped first. The mask and flag are set before Start, so the new thread sees them from
        /// its first instruction.
        /// </summary>
        public void BeginScaning(ScanersEnum scanersToRun)
        {
            if (scanersToRun == ScanersEnum.NONE) return;
            StopScaning();
            ScaningThread = new Thread(ScaningThreadMethod);
            ScanersNeedToBeRun = scanersToRun;
            ScanerIsOnWorkingState = true;
                ScaningThread.Start();
        }
        public void BeginScaningAll()
        {
            StopScaning();
            // Marked as a background thread, so it does not keep the process alive on its own.
            ScaningThread = new Thread(ScaningThreadMethod) { IsBackground = true };
            // With NONE acting as the empty mask in ScanerToRun, its complement has every bit set,
            // so each scanner test passes.
            ScanersNeedToBeRun = ~ScanersEnum.NONE;
            ScanerIsOnWorkingState = true;
                ScaningThread.Start();
        }


        /// <summary>
        /// Runs the selected scanners one after another in this fixed order, each on this thread
        /// and given this instance. Only after the last one is the flag cleared and completion
        /// raised, both on the scanning thread.
        /// </summary>
        private void ScaningThreadMethod()
        {
            if (ScanerToRun(ScanersEnum.ActivexComObjects)) new Scaners.ActivexComObjects(this).StartScaning();
            if (ScanerToRun(ScanersEnum.ApplicationInfo)) new Scaners.ApplicationInfo(this).StartScaning();
            if (ScanerToRun(ScanersEnum.ApplicationPaths)) new Scaners.ApplicationPaths(this).StartScaning();
            if (ScanerToRun(ScanersEnum.ApplicationSettings)) new Scaners.ApplicationSettings(this).StartScaning();
            if (ScanerToRun(ScanersEnum.SharedDLLs)) new Scaners.SharedDLLs(this).StartScaning();
            if (ScanerToRun(ScanersEnum.StartupFiles)) new Scaners.StartupFiles(this).StartScaning();
            if (ScanerToRun(ScanersEnum.SystemDrivers)) new Scaners.SystemDrivers(this).StartScaning();
            if (ScanerToRun(ScanersEnum.UserMRULists)) new Scaners.UserMRULists(this).StartScaning();
            if (ScanerToRun(ScanersEnum.WindowsFonts)) new Scaners.WindowsFonts(this).StartScaning();
            if (ScanerToRun(ScanersEnum.WindowsHelpFiles)) new Scaners.WindowsHelpFiles(this).StartScaning();
            if (ScanerToRun(ScanersEnum.WindowsSounds)) new Scaners.WindowsSounds(this).StartScaning();
            ScanerIsOnWorkingState = false;
				if (ScaningCompited != null)
				{
					ScaningCompited();
				}
        }

        /// <summary>
        /// Reports a scanner through ScaningScanerChanged only when it is selected and just before
        /// it runs. For example, with mask ApplicationInfo|SharedDLLs, only those two are announced
        /// and run.
        /// </summary>
        private bool ScanerToRun(ScanersEnum scaner)
        {
            if ((ScanersNeedToBeRun & scaner) == ScanersEnum.NONE) return false;
            if (ScaningScanerChanged != null)
            {
                ScaningScanerChanged(scaner);
            }
            return true;
        }
        #endregion Scaning Handling

        #endregion //Scaning

        #region Cleaning

        #region Fields

        private bool _cleanerIsOnWorkingState;


        /// <summary>
        /// Private, so it can only be started through BeginCleaning.
        /// </summary>
        private Thread CleaningThread;
        #endregion //Fields



        #region Cleaning State
        public bool CleanerIsOnWorkingState
        {
            get
            {
                return _cleanerIsOnWorkingState;
            }
            private set
            {
                if (_cleanerIsOnWorkingState == value)
                {
                    return;
                }
                _cleanerIsOnWorkingState = value;
                if (value)
                {
                    ScanerIsOnWorkingState = false;
                    RestorerIsOnWorkingState = false;
                }
                if (CleaningStateChanged != null)
                {
                    CleaningStateChanged(_cleanerIsOnWorkingState);
                }
            }
        }
        /// <summary>
        /// Public wrapper so other code can report the registry key currently being cleaned.
        /// </summary>
        public void InvokeCleaningPathChanged(string KeyPath)
        {
            if (CleaningRegKeyChanged != null)
            {
                CleaningRegKeyChanged(KeyPath);
            }
        }
        #endregion //Cleaning State
        #region Cleaning Handling

        public void WaitForCleaning()
        {
            if (CleaningThread != null)
            {
                CleaningThread.Join();
            }
        }
        /// <summary>
        /// The controller arrives as object through Thread.Start. The as cast yields null for
        /// anything that is not an IRegFixController.
        /// </summary>
        private void CleaningThreadMethod(object controllerObj)
        {
            IRegFixController controller = controllerObj as IRegFixController;
            // Reads the error list directly from HelpfulClass. Deleter is called only when it
            // holds at least one entry, but the flag is cleared and completion raised in either
            // case.
            if (HelpfulClass.RegistryCleaner.Error.Count > 0)
            {
                Deleter.DeleteErrors(controller);
            }
            CleanerIsOnWorkingState = false;
            if (CleaningComplited != null)
            {
                CleaningComplited();
            }
        }
        /// <summary>
        /// Stops any earlier cleaning run, then sets the flag before starting the thread, which
        /// also clears the scanning and restoring flags.
        /// </summary>
        public void BeginCleaning(IRegFixController controller)
        {

            StopCleaning();
            CleaningThread = new Thread(CleaningThreadMethod);
            CleanerIsOnWorkingState = true;
                CleaningThread.Start(controller);
            
        }
        public void PauseCleaning()
        {
            CleanerIsOnWorkingState = false;
        }
        public void ResumeCleaning()
        {
            CleanerIsOnWorkingState = true;
        }
        /// <summary>
        /// Same stop sequence as StopScaning: abort, wait for the thread to end, then clear the
        /// flag.
        /// </summary>
        public void StopCleaning()
        {
            if (CleaningThread != null)
                try
                {
                    CleaningThread.Abort();
                    CleaningThread.Join();
                }
                catch (ThreadAbortException)
                { }
            CleanerIsOnWorkingState = false;

        }
        #endregion //Cleaning Handling
        #endregion //Cleaning



        #region Restoring

        #region Fields
        private Thread RestoringThread;
        private bool _restorerIsOnWorkingState;

        #endregion //Fields

        #region Restoring State
        public bool RestorerIsOnWorkingState
        {
            get
            {
                return _restorerIsOnWorkingState;
            }
            private set
            {
                if (_restorerIsOnWorkingState == value)
                {
                    return;
                }
                _restorerIsOnWorkingState = value;
                if (value)
                {
                    CleanerIsOnWorkingState = false;
                    ScanerIsOnWorkingState = false;
                }
                if (RestoringStateChanged != null)
                {
                    RestoringStateChanged(_restorerIsOnWorkingState);
                }
            }
        }
        #endregion //Restoring State
        #region Restoring Handling

        public void WaitForRestoring()
        {
            if (RestoringThread != null)
            {
                RestoringThread.Join();
            }
        }

        /// <summary>
        /// Unlike SleepScaning, it waits regardless of the restoring state: up to TimeOfReaction
        /// ms, or until the restore thread ends.
        /// </summary>
        public void SleepRestoring()
        {
            if (RestoringThread != null)
            {
                RestoringThread.Join(TimeOfReaction);
            }

        }
        /// <summary>
        /// Public wrapper so other code can report the registry key currently being restored.
        /// </summary>
        public void InvokeRestoringRegKeyChangedDelegate(string KeyPath)
        {
            if (RestoringRegKeyChanged != null)
            {
                RestoringRegKeyChanged(KeyPath);
            }
        }
        public void PauseRestoring()
        {
            RestorerIsOnWorkingState = false;
        }

        public void ResumeRestoring()
        {
            RestorerIsOnWorkingState = true;
        }

        public void StopRestoring()
        {
            if (RestoringThread != null)
                try
                {
                    RestoringThread.Abort();
                    RestoringThread.Join();
                }
                catch (ThreadAbortException) { }
            RestorerIsOnWorkingState = false;
        }
        /// <summary>
        /// A null or empty backup name is ignored, leaving any running restore untouched.
        /// </summary>
        public void BeginRestoring(string backupFileName)
        {
            if (string.IsNullOrEmpty(backupFileName))
            {
                return;
            }
            StopRestoring();
            RestoringThread = new Thread(RestoringThreadMethod);
            RestorerIsOnWorkingState = true;
            RestoringThread.Start(backupFileName);

        }


        /// <summary>
        /// Receives the name as object through Thread.Start. If the name is not a non-empty string,
        /// the method returns without clearing the flag or raising completion.
        /// </summary>
        private void RestoringThreadMethod(object backupFileNameObject)
        {
            string backupFileName = backupFileNameObject as string;
            if (backupFileName == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(backupFileName))
            {
                return;
            }
            // Runs synchronously on this thread. The flag is cleared and completion raised only
            // after Restore returns.
            Restorer.Restore(backupFileName);
            RestorerIsOnWorkingState = false;
            if (RestoringComplited != null)
            {
                RestoringComplited();
            }
        }
        #endregion //Restoring Handling

        #endregion //Restoring



        #region Global
        #region Error Handling
        /// <summary>
        /// Goes through the Errors property, so the first call also loads the list before clearing
        /// it.
        /// </summary>
        public void ClearAllRegistryErrors()
        {
            Errors.Clear();
        }
        #endregion //Error Handling
        #region Backup
        public void CreateBackup()
        {
            // Names the file after the local time down to milliseconds, so backups made in
            // different milliseconds get distinct names.
            string s = string.Format("Backup_{0:yyyyMMdd_HHmmss_fff}.xml", DateTime.Now);
            // Joins the directory and file name with no separator, so BackupDirectory must already
            // end with one. This reads RegistryCleanerSettings.Default, not the Settings property.
            string path = string.Format("{0}{1}", RegistryCleanerSettings.Default.BackupDirectory, s);
            Backuper.CreateBackup(path, this);
        }
        #endregion

        #region Service
        /// <summary>
        /// Loops while all three flags are false, sleeping up to TimeOfReaction ms per pass, since
        /// joining the current thread can only time out. It returns as soon as any operation is
        /// resumed or begun.
        /// </summary>
        public void WaitWhilePause()
        {
            while (!ScanerIsOnWorkingState && !CleanerIsOnWorkingState && !RestorerIsOnWorkingState)
            {
                Thread.CurrentThread.Join(TimeOfReaction);
            }
        }

        /// <summary>
        /// Waits only for the thread whose flag is true at the moment of each check, so a paused
        /// operation is not waited for.
        /// </summary>
        public void WaitWhileMasterClassWarking()
        {
            if (ScanerIsOnWorkingState)
            {
                if (ScaningThread != null)
                {
                    ScaningThread.Join();
                }
            }
            if (CleanerIsOnWorkingState)
            {
                if (CleaningThread != null)
                {
                    CleaningThread.Join();
                }
            }
            if (RestorerIsOnWorkingState)
            {
                if (RestoringThread != null)
                {
                    RestoringThread.Join();
                }
            }
        }
        #endregion

        #endregion //Global
    }
}
