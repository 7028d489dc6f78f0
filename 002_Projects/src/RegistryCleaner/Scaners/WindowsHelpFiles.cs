/*
 * Checks the values held directly on the two App Paths keys, native and Wow6432Node; subkeys are
 * not read. A value is passed to AddNewRegKeyError when FileExists finds neither its data, its
 * name, nor the two joined as a path. StartScaning scans each path in turn and ANDs the results,
 * and an exception on one path makes the result false without stopping the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    internal class WindowsHelpFiles : BaseScanner
    {
        private List<string> _scanPaths;
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();

        public WindowsHelpFiles(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"Software\Microsoft\Windows\CurrentVersion\App Paths");
            ScanPaths.Add(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths");
        }

        private static readonly string ScanerValue = "WindowsHelpFiles";

        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "Windows HELP files"; }
        }

        public override bool StartScaning()
        {
            bool retVal = true;
            Logger.Log("Scaner Start: " + ScanerValue);
            foreach (string ScanPath in ScanPaths)
            {
                RegScannerMasterClass.WaitWhilePause();
                try
                {
                    if (ScanPath == null) continue;
                    retVal &= ScanForMissingHelpFiles(ScanPath);
                }
                catch (System.Security.SecurityException)
                {
                    retVal = false;
                }
                catch (Exception)
                {
                    retVal = false;
                }
            }
            Logger.Log("Scaner Complited: " + ScanerValue);
            return retVal;
        }

        private bool ScanForMissingHelpFiles(string ScanPath)
        {
            RegistryKey key_AppPaths = _helpfulClass.OpenRegKey(ScanPath);
            // A path that OpenRegKey cannot open returns false and so makes the whole StartScaning
            // result false.
            if (key_AppPaths == null) return false;
            foreach (string valueName in key_AppPaths.GetValueNames())
            {
                RegScannerMasterClass.WaitWhilePause();
                var pathToHelpFile = key_AppPaths.GetValue(valueName) as string;
                PathChanged(key_AppPaths, valueName);
                // Skips the default value, whose name is empty, and any value whose data is empty
                // or not a string. Path.Combine joins data "C:\Help" and name "app.chm" into
                // "C:\Help\app.chm"; a rooted name replaces the data entirely.
                if (!string.IsNullOrEmpty(valueName))
                    if (
                        !string.IsNullOrEmpty(pathToHelpFile))
                        if (!HelpfulClass.FileExists(pathToHelpFile) &&
                            !HelpfulClass.FileExists(valueName) &&
                            !HelpfulClass.FileExists(Path.Combine(pathToHelpFile, valueName)))
                            _helpfulClass.AddNewRegKeyError(ScanersEnum.WindowsHelpFiles, ScanerValue, RegErrorTypes.MissingEXE8Dot3, key_AppPaths.ToString(), valueName,valueName);
            }
            key_AppPaths.Close();
            return true;
        }
    }

}
