/*
 * Checks the values under the Fonts registry path: each value's data is a font file name, and when
 * FileExists does not find it and no file of that name exists in the Fonts special folder, the
 * value name goes to AddNewRegKeyError. StartScaning opens each path, hands the key to
 * ScanForInvalidFonts and ANDs the results; an exception on any path sets the result to false, and
 * the remaining paths are still scanned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    internal class WindowsFonts : BaseScanner
    {
        private List<string> _scanPaths;
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();

        public WindowsFonts(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"Software\Microsoft\Windows NT\CurrentVersion\Fonts");
        }

        private static readonly string ScanerValue = "WindowsFonts";

        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "Installed fonts"; }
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
                    // The using block disposes the key even when the scan throws; a null key is
                    // passed through and makes ScanForInvalidFonts return false.
                    using (RegistryKey key_Fonts = _helpfulClass.OpenRegKey(ScanPath))
                        retVal &= ScanForInvalidFonts(key_Fonts);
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

        private bool ScanForInvalidFonts(RegistryKey key_Fonts)
        {
            // Returns false only when the key or the Fonts folder path is missing; finding entries
            // does not change the true result.
            if (key_Fonts == null) return false;
            string FontsFolderPath = HelpfulClass.GetSpecialFolderPath(Environment.SpecialFolder.Fonts );
            if (string.IsNullOrEmpty(FontsFolderPath)) return false;
            foreach (string valueName in key_Fonts.GetValueNames())
            {
                RegScannerMasterClass.WaitWhilePause();
                PathChanged(key_Fonts, valueName);
                var FontFilename = key_Fonts.GetValue(valueName) as string;
                if (!string.IsNullOrEmpty(FontFilename))
                    if (!HelpfulClass.FileExists(FontFilename))
                    {
                        // Second lookup for data that is a bare file name: with FontsFolderPath
                        // "C:\Windows\Fonts" and data "arial.ttf" it checks
                        // "C:\Windows\Fonts\arial.ttf". A value is passed on only when both
                        // lookups fail.
                        var file = string.Format(@"{0}\{1}", FontsFolderPath, FontFilename);
                        if (!File.Exists(file))
                            _helpfulClass.AddNewRegKeyError(ScanersEnum.WindowsFonts, ScanerValue, RegErrorTypes.MissingEXE8Dot3, key_Fonts.ToString(), valueName,valueName );
                    }
            }
            return true;

        }
    }
}
