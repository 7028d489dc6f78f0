/*
 * Checks one driver registry path for named values whose string data points to a missing file, and
 * records each such value as UninstallNotFound. StartScaning opens each listed path through
 * OpenRegKey, and ScanMissingDrivers walks its values; unlike the SharedDLLs scan, the file path
 * is the value's data, not its name. Problems found are recorded without making the result false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    class SystemDrivers : BaseScanner
    {
        private static readonly String ScanerValue = "SystemDrivers_STR_18";

        #region Constructor

        private List<string> _scanPaths;
        readonly HelpfulClass _helpfulClass = new HelpfulClass();

        List<String> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public SystemDrivers(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Drivers32");
        }
        #endregion

        public override string ScannerName
        {
            get { return "SystemDrivers_STR_81"; }
        }

        /// <summary>
        /// начало поиска
        /// </summary>
        /// <returns>успешность похода</returns>
        public override bool StartScaning()
        {
            bool isok = true;
            Logger.Log("StartScaning:" + ScanerValue);

            foreach (string str_path in ScanPaths)
            {
                try
                {
                    // A key that cannot be opened makes ScanMissingDrivers return false, and any
                    // exception also clears the result.
                    isok &= ScanMissingDrivers(_helpfulClass.OpenRegKey(str_path));
                }
                catch (Exception)
                {
                    isok = false;
                }
            }
            Logger.Log("Finished: " + ScanerValue);
            return isok;
        }

        /// <summary>
        /// Поиск неверных файлов
        /// </summary>
        /// <param name="key_Driver"></param>
        /// <returns>успешность поиска</returns>
        private bool ScanMissingDrivers(RegistryKey key_Driver)
        {
            if (key_Driver == null)
            {
                return false;
            }
            foreach (string str_ValueName in key_Driver.GetValueNames())
            {
                // шагаем
                RegScannerMasterClass.WaitWhilePause();
                // The unnamed default value is ignored.
                if (!string.IsNullOrEmpty(str_ValueName))
                {
                    // Non-string data becomes null and is not checked, though progress is still
                    // reported for it.
                    string str = key_Driver.GetValue(str_ValueName) as string;
                    PathChanged(key_Driver, str_ValueName);
                    // Empty data is not recorded, unlike in the startup scan.
                    if (!string.IsNullOrEmpty(str))
                    {
                        // поиск запись по значению, путь к значению  указывает на отсутствующий файл
                        if (!HelpfulClass.FileExists(str))
                        {
                            _helpfulClass.AddNewRegKeyError(ScanersEnum.SystemDrivers, ScanerValue,
                                                           RegErrorTypes.UninstallNotFound,
                                                           key_Driver.ToString(),
                                                           str_ValueName, str_ValueName);
                        }
                    }
                }
            }
            key_Driver.Close();
            // True even when errors were recorded; false only for a key that could not be opened.
            return true;
        }

    }
}
