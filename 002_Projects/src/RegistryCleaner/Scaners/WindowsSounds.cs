/*
 * Collects, when constructed, every key in each user's AppEvents\Schemes\Apps tree as a scan path,
 * so the path list is fixed for the scanner's lifetime. StartScaning opens each collected key,
 * looks only at subkeys named .Default or .Current (any letter case), and passes the key of any
 * whose default value names a file FileExists does not find to AddNewRegKeyError. Any exception
 * ends the whole scan, logs termination and returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    internal class WindowsSounds : BaseScanner
    {
        private List<string> _scanPaths;
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();

        public WindowsSounds(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
            foreach (string raw_path in HelpfulClass.GetUsersSubKeyNames(@"AppEvents\Schemes\Apps"))
            {
                RegistryKey key_SchemesApps = _helpfulClass.OpenRegKey(raw_path);
                if (key_SchemesApps != null)
                {
                    // The constructor already touches the registry and calls WaitWhilePause, so
                    // building this scanner walks the whole sound tree.
                    CreateScanPathes(key_SchemesApps);
                    key_SchemesApps.Close();
                }
            }
        }

        private static readonly string ScanerValue = "WindowsSounds";

        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "Windows sounds"; }
        }

        /// <summary>
        /// Depth-first walk that adds each key's full name before visiting its subkeys; for
        /// Apps\.Default\Beep the list gets Apps, then Apps\.Default, then Apps\.Default\Beep. Each
        /// opened child is closed after its own subtree is done.
        /// </summary>
        private void CreateScanPathes(RegistryKey parrent)
        {
            // Stores the full name including the hive root, unlike the relative paths used by the
            // other scanners, and this name is later handed back to OpenRegKey.
            ScanPaths.Add(parrent.Name);
            foreach (string item in parrent.GetSubKeyNames())
            {
                RegScannerMasterClass.WaitWhilePause();
                RegistryKey key = parrent.OpenSubKey(item);
                if (key != null)
                {
                    CreateScanPathes(key);
                    key.Close();
                }
            }
        }

        public override bool StartScaning()
        {
            // Declared outside the try so the finally block can close whichever key was open when
            // an exception occurred.
            RegistryKey key = null;
            try
            {
                Logger.Log("Scaner Start: " + ScanerValue);
                foreach (var ScanPath in ScanPaths)
                {
                    key = _helpfulClass.OpenRegKey(ScanPath);
                    if (key != null)
                    {
                        foreach (string str_sound in key.GetSubKeyNames())
                        {
                            RegScannerMasterClass.WaitWhilePause();
                            if (!string.IsNullOrEmpty(str_sound))
                                if (string.Equals(str_sound, ".Default", StringComparison.OrdinalIgnoreCase) || string.Equals(str_sound, ".Current", StringComparison.OrdinalIgnoreCase))
                                {
                                    RegistryKey key_Sound = key.OpenSubKey(str_sound);
                                    if (key_Sound != null)
                                    {
                                        PathChanged(key_Sound);
                                        // An empty name reads the key's default value, which holds
                                        // the sound file path.
                                        string sound = key_Sound.GetValue("") as string;
                                        if (!string.IsNullOrEmpty(sound))
                                            if (!HelpfulClass.FileExists(sound))
                                                _helpfulClass.AddNewRegKeyError(ScanersEnum.WindowsSounds, ScanerValue,
                                                                                RegErrorTypes.MissingEXE8Dot3,
                                                                                key_Sound.ToString(), @"Values...");
                                        key_Sound.Close();
                                    }
                                }
                        }
                        key.Close();
                    }
                }
                Logger.Log("Scaner Complited: " + ScanerValue);
                return true;
            }
            catch (Exception)
            {
                Logger.Log("Scaner terminated: " + ScanerValue);
                return false;
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }
    }
}
