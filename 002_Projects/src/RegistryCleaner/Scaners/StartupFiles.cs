/*
 * Checks startup-related registry values for entries whose command no longer points to a file. The
 * constructor builds the whole path list once: eight fixed paths, then the per-user names that
 * GetUsersSubKeyNames returns for each of them, and, in a 64-bit process on 64-bit Windows, the
 * same pattern under Wow6432Node. StartScaning opens every path with OpenRegKey and passes it to
 * ScanInvalidFiles. That method reads each value's string data and records data that is empty, or
 * that is neither an existing file nor splittable by GetPathAndArgs. The list order is the scan
 * order, and user keys that appear after construction are not scanned.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    class StartupFiles : BaseScanner
    {
        private static readonly String ScanerValue = "StartupFiles_STR_37";

        #region Constructor

        private List<string> _scanPaths;

        readonly HelpfulClass _helpfulClass = new HelpfulClass();

        /// <summary>
        /// Created on first access and filled only in the constructor.
        /// </summary>
        List<String> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public StartupFiles(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon");
            ScanPaths.Add(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon\userinit");
            ScanPaths.Add(@"Software\Microsoft\Windows NT\CurrentVersion\Windows");
            ScanPaths.Add(@"Software\Microsoft\Windows NT\CurrentVersion\Windows\appinit_dlls");
            ScanPaths.Add(@"Software\Microsoft\Windows NT\CurrentVersion\Windows\load");
            ScanPaths.Add(@"Software\Microsoft\Windows\CurrentVersion\Run");
            ScanPaths.Add(@"Software\Microsoft\Windows\CurrentVersion\RunOnce");
            ScanPaths.Add(@"Software\Microsoft\Windows\CurrentVersion\RunOnceEx");
            // One call per fixed path; the per-user entries for each path are appended as a block,
            // in the same order as the fixed paths.
            ScanPaths.AddRange
                (HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon"));
            ScanPaths.AddRange
                (HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon\userinit"));
            ScanPaths.AddRange
                (HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows NT\CurrentVersion\Windows"));
            ScanPaths.AddRange
                (HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows NT\CurrentVersion\Windows\appinit_dlls"));
            ScanPaths.AddRange
                (HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows NT\CurrentVersion\Windows\load"));
            ScanPaths.AddRange
                (HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows\CurrentVersion\Run"));
            ScanPaths.AddRange
                (HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows\CurrentVersion\RunOnce"));
            ScanPaths.AddRange
                (HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows\CurrentVersion\RunOnceEx"));
            // The Wow6432Node paths are added only for a 64-bit process on 64-bit Windows.
            if (HelpfulClass.IsWinX64)
            {
                if (HelpfulClass.Is64BitProcess)
                {
                    ScanPaths.Add(
                        @"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Winlogon");
                    ScanPaths.Add(
                     @"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Winlogon\userinit");
                    ScanPaths.Add(
                     @"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Windows");
                    ScanPaths.Add(
                     @"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Windows\appinit_dlls");
                    ScanPaths.Add(
                     @"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Windows\load");
                    ScanPaths.Add(
                     @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");
                    ScanPaths.Add(
                     @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce");
                    ScanPaths.Add(
                     @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnceEx");
                    ScanPaths.AddRange
                        (HelpfulClass.GetUsersSubKeyNames(@"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Winlogon"));
                    ScanPaths.AddRange
                        (HelpfulClass.GetUsersSubKeyNames(@"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Winlogon\userinit"));
                    ScanPaths.AddRange
                        (HelpfulClass.GetUsersSubKeyNames(@"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Windows"));
                    ScanPaths.AddRange
                        (HelpfulClass.GetUsersSubKeyNames(@"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Windows\appinit_dlls"));
                    ScanPaths.AddRange
                        (HelpfulClass.GetUsersSubKeyNames(@"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Windows\load"));
                    ScanPaths.AddRange
                        (HelpfulClass.GetUsersSubKeyNames(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run"));
                    ScanPaths.AddRange
                        (HelpfulClass.GetUsersSubKeyNames(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce"));
                    ScanPaths.AddRange
                        (HelpfulClass.GetUsersSubKeyNames(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnceEx"));
                }
            }
        }

        #endregion

        public override string ScannerName
        {
            get { return "StartupFiles_STR_19"; }
        }

        /// <summary>
        /// начало поиска
        /// </summary>
        /// <returns>успешность похода</returns>
        public override bool StartScaning()
        {
            bool isok = true;
            Logger.Log("StartScaning:" + ScanerValue);

            foreach (String str in ScanPaths)
            {
                try
                {
                    // ScanInvalidFiles returns false for a key that could not be opened, which
                    // clears the result without stopping the loop.
                    isok &= ScanInvalidFiles(_helpfulClass.OpenRegKey(str));
                }
                catch (System.Security.SecurityException)
                {
                    // Access denial on a path is skipped without affecting the result; any other
                    // exception marks the scan as failed.
                    continue;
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
        /// <param name="key_Startup"></param>
        /// <returns>успешность поиска</returns>
        private bool ScanInvalidFiles(RegistryKey key_Startup)
        {
            // A key that could not be opened counts as failure.
            if (key_Startup == null)
            {
                return false;
            }

            // Stays true unless reading or checking some value throws.
            bool isok = true;
            string[] names = key_Startup.GetValueNames();
            string str_Raw;
            string strFile = null, string_Args = null;

            foreach (string str_ValueName in names)
            {
                // шагаем
                RegScannerMasterClass.WaitWhilePause();
                try
                {
                    // Data that is not a string, such as a number or a multi-string, becomes null
                    // and is skipped below.
                    str_Raw = key_Startup.GetValue(str_ValueName) as string;
                    // Example: under a key whose name contains \Windows NT\, data 1 has no
                    // backslash or dot and is skipped, while explorer.exe is checked; under a Run
                    // key even foo is checked, and empty text is never skipped here.
                    if (str_Raw == null || (str_Raw.Length > 0 && str_Raw.IndexOfAny(new[] { '\\', '.' }) < 0
                                            && key_Startup.Name.IndexOf(@"\Windows NT\", StringComparison.OrdinalIgnoreCase) >= 0))
                        continue; // число или слово настройки (Winlogon, Windows): файла в нём нет
                    str_Raw = str_Raw.TrimEnd(','); // Userinit: список через запятую
                    if (string.IsNullOrEmpty(str_Raw))
                    { // если значение пусто
                        // Empty data is recorded with the value name as both the faulty value and
                        // its display text.
                        _helpfulClass.AddNewRegKeyError(ScanersEnum.StartupFiles, ScanerValue,
                                                       RegErrorTypes.UninstallNotFound,
                                                       key_Startup.ToString(),
                                                       str_ValueName, str_ValueName);
                        continue;
                    }
                    // Progress is reported only for values that reach the file checks.
                    PathChanged(key_Startup, str_ValueName);
                    // The whole text is tried as a file first, so a path containing spaces needs
                    // no splitting.
                    if (!HelpfulClass.FileExists(str_Raw))
                    { // файл из под пробелами не найден

                        // Only when that fails is the text split into path and arguments, and the
                        // entry is recorded only if GetPathAndArgs returns false.
                        if (!HelpfulClass.GetPathAndArgs(str_Raw, out strFile, out string_Args))
                        {// из под пробелов получить неполучилось.
                            _helpfulClass.AddNewRegKeyError(ScanersEnum.StartupFiles, ScanerValue,
                                                       RegErrorTypes.UninstallNotFound,
                                                       key_Startup.ToString(),
                                                       str_ValueName, str_ValueName);
                        }
                    }
                }
                catch
                {
                    // The failure is noted, but the remaining values are still scanned.
                    isok = false;
                }
            }
            key_Startup.Close();
            return isok;
        }

    }
}
