/*
 * Reports empty subkeys found directly under settings keys. The constructor fixes the list of key
 * paths and adds a second path only in a 64-bit process on 64-bit Windows. StartScaning opens each
 * path under the local machine and under every user, and Check records each direct subkey that
 * HelpfulClass.IsEmptyRegistryKey considers empty. Check closes the key it is given, so callers
 * hand over ownership of it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    class ApplicationSettings : BaseScanner
    {
        private static readonly String ScanerValue = "ApplicationSettings_STR_21";

        #region Constructor

        private List<string> _scanPaths;

        Common.HelpfulClass _helpfulClass= new HelpfulClass();

        /// <summary>
        /// Created on first access, so the constructor can add to it without a separate
        /// initializer.
        /// </summary>
        List<String> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public ApplicationSettings(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
            ScanPaths.Add("CleanVariant_STR_SOFTWARE");
            if (HelpfulClass.IsWinX64)
            {
                // только в 64битном процессе
                if (HelpfulClass.Is64BitProcess)
                {
                    ScanPaths.Add("ApplicationSettings_STR_17");
                }
            }

        }
        #endregion

        public override string ScannerName
        {
            get { return "ApplicationSettings_STR_15"; }
        }


        /// <summary>
        /// начало поиска
        /// </summary>
        /// <returns>успешность похода</returns>
        public override bool StartScaning()
        {
            try
            {
                Logger.Log("StartScaning:" + ScanerValue);
                bool isok = true;
                // проверяем все ветки, содержащие настройки программ
                foreach (String str_path in ScanPaths)
                {
                    // A path that is missing under the local machine gives Check a null key, which
                    // turns the result false while the loop goes on.
                    isok &= Check(Registry.LocalMachine.OpenSubKey(str_path));
                    // проверить пользовательские ветки
                    foreach (string tusername in HelpfulClass.GetUsersSubKeyNames(str_path))
                    {
                        isok &= Check(_helpfulClass.OpenRegKey(tusername));
                    }
                }
                Logger.Log("Finished: " + ScanerValue);
                return isok;
            }
            catch (Exception)
            {
                Logger.Log("EndWitheErr:" + ScanerValue);
                return false;
            }

        }

        /// <summary>
        /// проверка параметра
        /// </summary>
        /// <param name="regKey"></param>
        /// <returns></returns>
        private bool Check(RegistryKey regKey)
        {
            // Returns false without recording anything when the key could not be opened.
            if (regKey == null)
            {
                return false;
            }

            PathChanged(regKey);
            string[] key_names = regKey.GetSubKeyNames();
            foreach (string str_name in key_names)
            {
                // шагаем
                RegScannerMasterClass.WaitWhilePause();
                try
                {
                    // The subkey is opened writable; a subkey that cannot be opened or tested is
                    // skipped by the catch.
                    if (_helpfulClass.IsEmptyRegistryKey(regKey.OpenSubKey(str_name, true)))
                    {
                        // The recorded location is the parent key's full name joined to the subkey
                        // name with a backslash.
                        _helpfulClass.AddNewRegKeyError(ScanersEnum.ApplicationSettings, ScanerValue,
                                                            RegErrorTypes.Empty,
                                                            regKey.Name+"\\"+str_name,
                                                            "", "CleanVariant_STR_ActionsForDel1");
                    }
                }
                catch (Exception)
                {
                }
            }
            regKey.Close();
            return true;
        }

    }
}
