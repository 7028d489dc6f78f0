using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using Common;

namespace SearchHelper.Extensions
{
    /// <summary>
    /// An installed item with its file or folder path and the registry keys that Remove deletes.
    /// </summary>
    public class Extension
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }

        public string[] RegistryKeys { get; set; }

        public bool IsBHO { get; set; }

        public string IconPath { get; set; }

        public bool NeedsReboot { get; set; }

        public ResultInfo Entry { get; set; }

        public virtual bool Remove()
        {
            return Extension.Remove(this);
        }

        /// <summary>
        /// Returns false only for null or when deleting Path fails. Failures of the started tools
        /// and registry deletes are ignored. The tools are not awaited, so they may still be
        /// running when Path is deleted.
        /// </summary>
        public static bool Remove(Extension ext)
        {

            if (ext == null)
                return false;

            if (ext.IsBHO)
            {
                try
                {
                    Process.Start(Constants.PD_INF, "/x \"" + ext.Path + "\"");
                }
                catch
                {

                }

                try
                {
                    Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\cfgmgr32.exe", "\"" + ext.Path + "\" /f");
                }
                catch
                {
                }

                try
                {
                    Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\drvinst.exe", "\"" + ext.Path + "\" /f");
                }
                catch
                {
                }

            }

            if (ext.RegistryKeys != null)
            {
                foreach (string item in ext.RegistryKeys)
                {
                    RegistryKey regSec;
                    // Splits into the hive name and the rest, at most two parts. A key with no
                    // backslash throws on regParts[1] inside the try and is skipped.
                    string[] regParts = item.Split(new char[] { '\\' }, 2);
                    string hkey_part = regParts[0];
                    if (hkey_part.ToUpper().CompareTo("HKEY_CLASSES_ROOT") == 0)
                        regSec = Registry.ClassesRoot;
                    else if (hkey_part.ToUpper().CompareTo("HKEY_CURRENT_USER") == 0)
                        regSec = Registry.CurrentUser;
                    else if (hkey_part.ToUpper().CompareTo("HKEY_LOCAL_MACHINE") == 0)
                        regSec = Registry.LocalMachine;
                    else if (hkey_part.ToUpper().CompareTo("HKEY_USERS") == 0)
                        regSec = Registry.Users;
                    else if (hkey_part.ToUpper().CompareTo("HKEY_CURRENT_CONFIG") == 0)
                        regSec = Registry.CurrentConfig;
                    else
                        continue;
                    try
                    {
                        regSec.DeleteSubKeyTree(regParts[1]);
                    }
                    catch { }
                }
            }
            try
            {
                // A path that is neither a file nor a folder still returns true.
                if (File.Exists(ext.Path))
                    File.Delete(ext.Path);
                else if (Directory.Exists(ext.Path))
                    Directory.Delete(ext.Path, true);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
