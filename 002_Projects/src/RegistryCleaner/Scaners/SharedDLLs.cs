/*
 * Checks that every file listed as a value name under one or two registry paths still exists. The
 * constructor builds the path list and adds the Wow6432Node path only in a 64-bit process on
 * 64-bit Windows. StartScaning opens each path through OpenRegKey, and ScanDLLs records each
 * non-empty value name that FileExists rejects as UninstallNotFound. Value data is never read, and
 * problems found do not make the result false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    class SharedDLLs : BaseScanner
    {
        private static readonly String ScanerValue = "SharedDLLs_STR_25";

        #region Constructor

        private List<string> _scanPaths;
        readonly HelpfulClass _helpfulClass = new HelpfulClass();

        List<String> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public SharedDLLs(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
            // Opened later through OpenRegKey rather than directly from Registry.LocalMachine.
            ScanPaths.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs");
            if (HelpfulClass.IsWinX64)
            {
                // только в 64битном процессе
                if (HelpfulClass.Is64BitProcess)
                {
                    ScanPaths.Add(
                        @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\SharedDLLs");
                }
            }

        }
        #endregion

        public override string ScannerName
        {
            get { return "SharedDLLs_STR_12"; }
        }

        /// <summary>
        /// начало поиска
        /// </summary>
        /// <returns>успешность похода</returns>
        public override bool StartScaning()
        {
            try
            {
                bool isok = true;
                Logger.Log("StartScaning:при сканировании {0}.");

                foreach (string str_path in ScanPaths)
                {
                    // A false from one path clears the result, but the remaining paths are still
                    // scanned.
                    isok &= ScanDLLs(_helpfulClass.OpenRegKey(str_path));
                }
                Logger.Log("Finished: " + ScanerValue);
                return isok;
            }
            catch (Exception)
            {
                Logger.Log("EndWitheErr:при сканировании {0}." + ScanerValue);
                return false;
            }

        }

        /// <summary>
        /// сканировани файлов DLL
        /// </summary>
        /// <param name="key_SharedDLLs"></param>
        /// <returns></returns>
        private bool ScanDLLs(RegistryKey key_SharedDLLs)
        {
            try
            {
                if (key_SharedDLLs == null)
                {
                    // A key that could not be opened counts as failure.
                    return false;
                }
                string[] dllname = key_SharedDLLs.GetValueNames();
                foreach (string str_dll in dllname)
                {
                    // шагаем
                    RegScannerMasterClass.WaitWhilePause();
                    // Progress is reported for every value name, including the empty name that is
                    // skipped just below.
                    PathChanged(key_SharedDLLs.Name + "\\" + str_dll);
                    // The default value has an empty name and is never treated as a file.
                    if (!string.IsNullOrEmpty(str_dll))
                    {
                        if (!HelpfulClass.FileExists(str_dll))
                        {
                            // The display text is the part after the last backslash: for
                            // C:\Win\a.dll the index is 6 and the text is a.dll; a name with no
                            // backslash, or with its only backslash at index 0, is shown whole.
                            int SubstringIndex = str_dll.LastIndexOf("\\");
                            if (SubstringIndex > 0)
                            {
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.SharedDLLs, ScanerValue,
                                                               RegErrorTypes.UninstallNotFound,
                                                               key_SharedDLLs.ToString(),
                                                               str_dll, str_dll.Substring(SubstringIndex + 1));
                            }

                            else
                            {
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.SharedDLLs, ScanerValue,
                                                              RegErrorTypes.UninstallNotFound,
                                                              key_SharedDLLs.ToString(),
                                                              str_dll, str_dll);
                            }
                        }
                    }
                }
                key_SharedDLLs.Close();
                return true;
            }
            catch
            {
                // Any exception during the walk ends this path with false.
                return false;
            }
        }

    }
}
