/*
 * Checks registry entries for broken records and records each problem through
 * HelpfulClass.AddNewRegKeyError. StartScaning first runs SearchAddRemoveList, which walks the
 * subkeys of a machine key and of per-user keys, flagging subkeys that have no values and subkeys
 * whose value under a fixed name is not an existing file. It then runs checkARPCache on a machine
 * cache key and on each user's copy, flagging cache subkeys that have no matching machine key.
 * Step results are combined with &=, so one false step makes the whole result false, while an
 * exception aborts the remaining steps. Problems that are found never make the result false; they
 * are only recorded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    class ApplicationInfo:BaseScanner
    {
        /// <summary>
        /// Tag that names this scanner in every log line and in every error this class records.
        /// </summary>
        private static readonly String ScanerValue = "ApplicationInfo_STR_47";
        /// <summary>
        /// Helper for opening user keys and recording errors; each scanner instance has its own.
        /// </summary>
        readonly HelpfulClass _helpfulClass = new HelpfulClass();
        #region Constructor

        public ApplicationInfo(RegScannerMasterClass regScannerMasterClass)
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
            get { return "ApplicationInfo_STR_19"; }
        }

        /// <summary>
        /// начало поиска
        /// </summary>
        /// <returns>успешность похода</returns>
        public override bool StartScaning()
        {
            Logger.Log("StartScaning:" + ScanerValue);

            bool isok = true;
            try
            {
                // SearchAddRemoveList returns true on every path, so only checkARPCache can turn
                // the result false.
                isok &= SearchAddRemoveList();
                // checkARPCache returns false when this key is missing (null), so a missing
                // machine cache key makes the scan report failure, although the per-user keys are
                // still checked.
                using (RegistryKey key_ARPCache = Registry.LocalMachine.OpenSubKey("ApplicationInfo_STR_38"))
                    isok &= checkARPCache(key_ARPCache);
                // проверить пользовательские ветки
                foreach (string tusername in HelpfulClass.GetUsersSubKeyNames("ApplicationInfo_STR_38"))
                {
                    // Each name from GetUsersSubKeyNames is opened through OpenRegKey, and the
                    // using block disposes the key after its check.
                    using (RegistryKey key_ARPCache = _helpfulClass.OpenRegKey(tusername))
                        isok &= checkARPCache(key_ARPCache);
                }
                Logger.Log("Finished: " + ScanerValue);
                return isok;
            }
            catch (Exception)
            {
                // An exception anywhere above skips the remaining user keys and logs the error
                // marker instead of the Finished line.
                Logger.Log("EndWitheErr:" + ScanerValue);
                return false;
            }

        }

        #endregion

        /// <summary>
        /// Gathers the root keys to walk, then inspects every direct subkey of each one; per-key
        /// failures are swallowed, so one unreadable entry does not stop the walk.
        /// </summary>
        private bool SearchAddRemoveList()
        {
            // Opened writable; the list can hold null entries for keys that do not exist, and the
            // walk below skips them.
            var list=new List<RegistryKey>
                         {
                             Registry.LocalMachine.OpenSubKey(
                                 "ApplicationInfo_STR_35", true)
                         };
            // A failure opening one user's key is ignored, so the remaining users are still
            // collected.
            foreach (string subKeyName in HelpfulClass.GetUsersSubKeyNames(null))
            {
                try
                {
                    // The subkey returned by OpenSubKey is its own handle, so it stays usable
                    // after the user key is disposed at the end of this using.
                    using (RegistryKey key_User = _helpfulClass.OpenRegKey(subKeyName))
                        list.Add(key_User.OpenSubKey(
                            "ApplicationInfo_STR_40", true));
                }
                catch (Exception)
                {
                }
            }
            // The second per-user path is added only for a 64-bit process on 64-bit Windows.
            if (HelpfulClass.IsWinX64)
            {
                if (HelpfulClass.Is64BitProcess)
                {
                    foreach (string subKeyName in HelpfulClass.GetUsersSubKeyNames(null))
                    {
                        try
                        {
                            using (RegistryKey key_User = _helpfulClass.OpenRegKey(subKeyName))
                                list.Add(key_User.OpenSubKey(
                                    "ApplicationInfo_STR_41", true));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            foreach (RegistryKey key_ARP in list)
            {
                try
                {
                    if (key_ARP == null)
                    {
                        continue;
                    }
                    foreach (String subkeystr_Prog in key_ARP.GetSubKeyNames())
                    {
                        // Blocks here while the master scanner is paused, so a pause takes effect
                        // between subkeys.
                        RegScannerMasterClass.WaitWhilePause();
                        RegistryKey key_prog = null;
                        try
                        {
                            key_prog = key_ARP.OpenSubKey(subkeystr_Prog);
                            if (key_prog == null)
                            {
                                continue;
                            }
                            PathChanged(key_prog);
                            //если в разделе нет параметров, что может нарушать работу деинсталлятора
                            if (key_prog.ValueCount <= 0)
                            {
                                // Subkeys whose name ends with this constant are exempt from the
                                // no-values report.
                                if (key_prog.Name.EndsWith("ApplicationInfo_STR_14"))
                                    continue;
                                // Reported as InvalidValue with an empty value name, so the whole
                                // subkey is the faulty item.
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.ApplicationInfo, ScanerValue,
                                                                RegErrorTypes.InvalidValue,
                                                                key_prog.ToString(), "",
                                                                "CleanVariant_STR_ActionsForDel1");
                            }
                            else
                            {
                                // Any non-null value is converted to text and tested as a file
                                // path; a missing value is not reported.
                                object value_displayname = key_prog.GetValue("ApplicationInfo_STR_42");
                                if (value_displayname != null)
                                {
                                    string str_displayname = value_displayname.ToString();
                                    if (!HelpfulClass.FileExists(str_displayname))
                                    {
                                        _helpfulClass.AddNewRegKeyError(ScanersEnum.ApplicationInfo, 
                                            ScanerValue,
                                                       RegErrorTypes.UninstallNotFound,
                                                       key_prog.ToString(),
                                                       "ApplicationInfo_STR_42",
                                                       "ApplicationInfo_STR_42");
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // Runs after continue and after a swallowed exception, so every subkey
                            // opened here is closed.
                            if (key_prog != null)
                                key_prog.Close();
                        }
                    }
                    key_ARP.Close();
                }
                catch
                {
                }
           
            }
            // Problems are recorded as errors, not signalled through the result.
            return true;
        }

        private bool checkAppPaths(RegistryKey registryKey)
        {
          return true;
        }


        /// <summary>
        /// Проверка ключа Cache
        /// </summary>
        /// <param name="key_ARPCache"></param>
        /// <returns></returns>
        private bool checkARPCache(RegistryKey key_ARPCache)
        {
            // A missing cache key counts as a failure, not as an empty result.
            if (key_ARPCache == null)
            {
                return false;
            }
            // Example: if cache subkeys A and B exist and only A has a matching machine key, one
            // InvalidKey error is recorded for B and the method returns true.
            foreach (String str in key_ARPCache.GetSubKeyNames())
            {
                // шагаем
                RegScannerMasterClass.WaitWhilePause();
                try
                {
                    // The machine key path is the prefix constant plus the cache subkey name; the
                    // key is opened only to test that it exists and is closed at once.
                    RegistryKey key_Uninstall = Registry.LocalMachine.OpenSubKey("ApplicationInfo_STR_43" + str);
                    if (key_Uninstall == null)
                    {
                        // Progress is reported only for names that have no matching key.
                        PathChanged("ApplicationInfo_STR_43" + str);
                        _helpfulClass.AddNewRegKeyError(ScanersEnum.ApplicationInfo, ScanerValue,
                                                       RegErrorTypes.InvalidKey,
                                                       string.Format("ApplicationInfo_STR_44", key_ARPCache.Name, str),
                                                       "",
                                                       "CleanVariant_STR_ActionsForDel1");
                    }
                    else
                        key_Uninstall.Close();
                }
                catch (System.Security.SecurityException)
                {
                    // A denied key skips just this entry; any other exception ends the check with
                    // false.
                    continue;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
    }
}
