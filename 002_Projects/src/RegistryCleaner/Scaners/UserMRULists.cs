/*
 * Scans three kinds of per-user recently used lists and passes each entry it picks to the shared
 * HelpfulClass instance through AddNewRegKeyError, all under ScanersEnum.UserMRULists and
 * RegErrorTypes.MissingEXE8Dot3. StartScaning runs clearMUICache, clearOpenSaveMRU and
 * clearExplorerDocs in that order and combines their results with a non-short-circuit AND, so all
 * three always run and one false makes the whole result false. Each pass expands a relative path
 * into per-user paths with GetUsersSubKeyNames, calls WaitWhilePause before each item so the
 * master class can hold it, and reports progress through PathChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Common;
using RegistryCleaner.Scaners;

namespace RegistryCleaner.Scaners
{
    internal class UserMRULists : BaseScanner
    {
        /// <summary>
        /// Backing list for ScanPaths, created on first access.
        /// </summary>
        private List<string> _scanPaths;
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();

        public UserMRULists(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
            // Only clearMUICache reads ScanPaths; the other two passes use their own fixed paths.
            ScanPaths.Add(@"Software\Microsoft\Windows\ShellNoRoam\MUICache");
            ScanPaths.Add(@"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32");
        }

        /// <summary>
        /// Label passed to the logger and to every AddNewRegKeyError call from this scanner.
        /// </summary>
        private static readonly string ScanerValue = "UserMRULists";

        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "Mru Cache"; }
        }

        public override bool StartScaning()
        {
            bool retVal = true;
            Logger.Log("Scaner Start: " + ScanerValue);
            retVal &= clearMUICache();
            retVal &= clearOpenSaveMRU();
            retVal &= clearExplorerDocs();
            Logger.Log("Scaner Complited: " + ScanerValue);
            return retVal;
        }

        /// <summary>
        /// Walks the value names of each user's copy of every ScanPaths key and treats each name as
        /// a file path. Names that pass every filter below are passed on. An exception on one user
        /// path ends that path's loop without changing anything, and the method returns true in
        /// every case.
        /// </summary>
        public bool clearMUICache()
        {
            foreach (string scanPath in ScanPaths)
            {
                foreach (string raw_path in HelpfulClass.GetUsersSubKeyNames(scanPath))
                {
                    try
                    {
                        RegistryKey key_Parent = _helpfulClass.OpenRegKey(raw_path);
                        if (key_Parent == null)
                            continue;
                        foreach (string valueName in key_Parent.GetValueNames())
                        {
                            RegScannerMasterClass.WaitWhilePause();
                            if (valueName == "LangID")
                                continue;
                            if (valueName.StartsWith("@"))
                                continue;
                            // Called before the remaining filters, so progress also shows names
                            // that the next checks then skip.
                            PathChanged(key_Parent, valueName);
                            if (valueName.Contains(":\\")) continue;
                            if (valueName.Contains("="))
                                continue;
                            if (HelpfulClass.FileExists(valueName))
                                continue;
                            // The last segment becomes the data argument: for
                            // "\\srv\share\tool.exe" pos points at the last backslash and
                            // "tool.exe" is passed. A name with no backslash, or only one at index
                            // 0, gives pos -1 or 0 and the whole name is passed.
                            int pos = valueName.LastIndexOf('\\');
                            if (pos > 0)
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.UserMRULists, ScanerValue,
                                                                RegErrorTypes.MissingEXE8Dot3, key_Parent.ToString(),
                                                                valueName, valueName.Substring(pos + 1));
                            else
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.UserMRULists, ScanerValue,
                                                                RegErrorTypes.MissingEXE8Dot3, key_Parent.ToString(),
                                                                valueName, valueName);
                        }
                        key_Parent.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For each user's RecentDocs key, finds that user's Recent folder and checks every
        /// numbered MRU entry in each subkey for a matching shortcut file there. A user with no
        /// Recent value is skipped without changing the result; a RecentDocs key that cannot be
        /// opened or any exception makes the result false.
        /// </summary>
        public bool clearExplorerDocs()
        {
            bool retVal = true;
            foreach (string raw_path in HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows\CurrentVersion\Explorer\RecentDocs"))
            {
                try
                {
                    string recent; // this user's Recent folder, as the user's hive names it
                    // The sibling Shell Folders key is reached by swapping "RecentDocs" in the
                    // path; Replace swaps every occurrence in the string.
                    using (RegistryKey key_Folders = _helpfulClass.OpenRegKey(raw_path.Replace("RecentDocs", "Shell Folders")))
                        recent = key_Folders == null ? null : key_Folders.GetValue("Recent") as string;
                    if (string.IsNullOrEmpty(recent))
                        continue;

                    RegistryKey key_Parent = _helpfulClass.OpenRegKey(raw_path);
                    if (key_Parent == null)
                    {
                        retVal = false;
                        continue;
                    }
                    foreach (string str_key in key_Parent.GetSubKeyNames())
                    {
                        RegScannerMasterClass.WaitWhilePause();
                        RegistryKey key = key_Parent.OpenSubKey(str_key);
                        if (key != null)
                        {
                            foreach (string value in key.GetValueNames())
                            {
                                RegScannerMasterClass.WaitWhilePause();
                                // The pattern is not anchored, so any value name containing at
                                // least one digit matches, such as "3" or "a1"; "MRUListEx" has
                                // none and is skipped.
                                if (Regex.IsMatch(value, @"\d+"))
                                {
                                    // Progress shows the parent RecentDocs key, while the error
                                    // below names the subkey.
                                    PathChanged(key_Parent, value);
                                    // The decoded string is treated as a file name: with recent
                                    // "D:\Recent" and MRUFile "report.txt", the check looks for
                                    // "D:\Recent\report.txt.lnk".
                                    string MRUFile =
                                        _helpfulClass.ExtractUnicodeStringFromBinary(key.GetValue(value));
                                    if (!string.IsNullOrEmpty(MRUFile))
                                        if (!HelpfulClass.FileExists(string.Format(@"{0}\{1}.lnk", recent, MRUFile)))
                                            _helpfulClass.AddNewRegKeyError(ScanersEnum.UserMRULists, ScanerValue,
                                                                            RegErrorTypes.MissingEXE8Dot3,
                                                                            key.ToString(), value, MRUFile);
                                }
                            }
                            key.Close();
                        }
                    }
                    key_Parent.Close();
                }
                catch (Exception)
                {
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Passes every value of every subkey under each user's OpenSavePidlMRU key to
        /// AddNewRegKeyError without any file check, giving the value name as both the value and
        /// the data argument. Unlike the other passes, it uses key.Name rather than key.ToString()
        /// for the key path.
        /// </summary>
        public bool clearOpenSaveMRU()
        {
            bool retVal = true;

            foreach (string raw_path in HelpfulClass.GetUsersSubKeyNames(@"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSavePidlMRU"))
            {
                try
                {
                    RegistryKey key_Parent = _helpfulClass.OpenRegKey(raw_path);
                    if (key_Parent == null)
                    {
                        // A user whose OpenSavePidlMRU key cannot be opened makes the result
                        // false, but the other users are still scanned.
                        retVal = false;
                        continue;
                    }
                    foreach (string str_key in key_Parent.GetSubKeyNames())
                    {
                        RegScannerMasterClass.WaitWhilePause();
                        RegistryKey key = key_Parent.OpenSubKey(str_key);
                        if (key != null)
                        {
                            string[] values = key.GetValueNames();
                            foreach (string value in values)
                            {
                                RegScannerMasterClass.WaitWhilePause();
                                PathChanged(key, value);
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.UserMRULists, ScanerValue,
                                                                RegErrorTypes.MissingEXE8Dot3, key.Name, value, value);
                            }
                            key.Close();
                        }
                    }
                    key_Parent.Close();
                }
                catch (Exception)
                {
                    retVal = false;
                }
            }
            return retVal;
        }
    }
}
