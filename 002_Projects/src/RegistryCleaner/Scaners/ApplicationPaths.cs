/*
 * Runs two independent registry checks and records each problem found. ScanInstallFolders treats
 * every value name of one machine key as a directory and reports names whose directory is missing.
 * ScanApplicationPaths inspects each subkey of another machine key, reporting subkeys with no
 * default path and subkeys whose paths cannot be found on disk. Each pass returns false only when
 * its root key is missing or access is denied, and StartScaning has no catch, so other exceptions
 * escaping either pass reach the caller.
 */
using System;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    class ApplicationPaths : BaseScanner
    {
        private static readonly String ScanerValue = "ApplicationPaths_STR_14";
        readonly HelpfulClass _helpfulClass = new HelpfulClass();

        #region Constructor

        public ApplicationPaths(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
        }

        #endregion

        #region Overrides of BaseScanner

        /// <summary>
        /// Имя сканера
        /// </summary>
        public override string ScannerName
        {
            get { return "ApplicationPaths_STR_35"; }
        }

        /// <summary>
        /// старт сканера
        /// </summary>
        /// <returns></returns>
        public override bool StartScaning()
        {
            Logger.Log("StartScaning:" + ScanerValue);

            bool isok = true;
            // &= still evaluates the right side, so the second pass runs even when the first
            // returned false.
            isok &= ScanInstallFolders();
            isok &= ScanApplicationPaths();

            Logger.Log("Finished: " + ScanerValue);
            return isok;
        }

        #endregion

        /// <summary>
        /// Сканирование папок установки
        /// </summary>
        /// <returns></returns>
        private bool ScanInstallFolders()
        {
            try
            {
                // Opened read-only, since this pass only reads value names.
                var key_InstallFolders =
                    Registry.LocalMachine.OpenSubKey(
                        "ApplicationPaths_STR_28_FOR_PATHS");
                if (key_InstallFolders == null)
                {
                    return false;
                }
                PathChanged(key_InstallFolders);
                // The value names themselves are the directory paths; the data of the values is
                // never read.
                foreach (string str_path in key_InstallFolders.GetValueNames())
                {
                    RegScannerMasterClass.WaitWhilePause();
                    if (!_helpfulClass.IsDirExists(str_path))
                    {
                        // The value name is passed both as the faulty value and as its display
                        // text.
                        _helpfulClass.AddNewRegKeyError(ScanersEnum.ApplicationPaths, ScanerValue,
                                                       RegErrorTypes.UninstallNotFound,
                                                       key_InstallFolders.Name,
                                                       str_path, str_path);
                    }
                }
                key_InstallFolders.Close();
            }
            catch (System.Security.SecurityException)
            {
                // Only access denial is turned into false; other exceptions are not caught in this
                // method.
                return false;
            }
            return true;
        }

        /// <summary>
        /// сканирование 
        /// </summary>
        /// <returns></returns>
        private bool ScanApplicationPaths()
        {
            RegistryKey key_AppPaths;
            try
            {
                // Only access denial is converted to false here; a missing key yields null and is
                // handled next.
                key_AppPaths = Registry.LocalMachine.OpenSubKey("ApplicationPaths_STR_30_FOR_PATHS");
            }
            catch (System.Security.SecurityException)
            {
                return false;
            }
            if (key_AppPaths == null)
            {
                return false;
            }
            // Example: a subkey whose default path is C:\a\b.exe and which has no extra path value
            // is checked with FileExists, and if that file is gone it is recorded as
            // UninstallNotFound.
            foreach (string strSub_AppPath in key_AppPaths.GetSubKeyNames())
            {
                RegScannerMasterClass.WaitWhilePause();
                RegistryKey key_AppPath = null;
                try
                {
                    key_AppPath = key_AppPaths.OpenSubKey(strSub_AppPath);
                    PathChanged(key_AppPath);
                    if (key_AppPath == null)
                    {
                        continue;
                    }

                    // Convert.ToInt32 turns a missing (null) value into 0, so only a value equal
                    // to 1 exempts the subkey; non-numeric text throws, and the catch below
                    // silently skips the subkey.
                    if (Convert.ToInt32(key_AppPath.GetValue("ApplicationPaths_STR_18_FOR_PATHS")) == 1)
                    {
                        continue;
                    }
                    
                    // Reads the unnamed default value; data that is not a string becomes null
                    // here.
                    var str_Path = key_AppPath.GetValue("") as string;
                    var str_PathEx = key_AppPath.GetValue("ApplicationPaths_STR_27_FOR_PATHS") as string;

                    // A subkey without a default path is reported as InvalidValue for the whole
                    // subkey.
                    if (string.IsNullOrEmpty(str_Path))
                    {
                        _helpfulClass.AddNewRegKeyError(ScanersEnum.ApplicationPaths, ScanerValue,
                                                       RegErrorTypes.InvalidValue,
                                                       key_AppPath.ToString(),
                                                       "", "CleanVariant_STR_ActionsForDel1");
                        continue;
                    }
                    // When the extra value is set, the entry is reported only if PathExists fails
                    // both with the default path and with the subkey name; either way, the file
                    // checks below are skipped.
                    if (!string.IsNullOrEmpty(str_PathEx))
                    {
                        if (!_helpfulClass.PathExists(str_Path, str_PathEx))
                        {
                            if (!_helpfulClass.PathExists(strSub_AppPath, str_PathEx))
                            {
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.ApplicationPaths, ScanerValue,
                                                               RegErrorTypes.UninstallNotFound,
                                                               key_AppPath.ToString(),
                                                               "ApplicationPaths_STR_27_FOR_PATHS", "ApplicationPaths_STR_27_FOR_PATHS");
                            }

                        }
                        continue;
                    }

                    // Reached only when the extra value is null or empty.
                    if (!( HelpfulClass.FileExists(str_Path) 
                        || HelpfulClass.FileExists(str_PathEx)))
                    {
                        _helpfulClass.AddNewRegKeyError(ScanersEnum.ApplicationPaths, ScanerValue,
                                                       RegErrorTypes.UninstallNotFound,
                                                       key_AppPath.ToString(),
                                                       "CleanVariant_STR_ActionsForDel1");
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Closes the subkey after every outcome, including continue and swallowed
                    // exceptions.
                    if (key_AppPath != null)
                        key_AppPath.Close();
                }
            }
            // Failures inside the loop are swallowed, so once the root key opens the pass returns
            // true.
            key_AppPaths.Close();
            return true;
        }
    }
}
