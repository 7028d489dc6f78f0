/*
 * Base for registry scanners tied to one RegScannerMasterClass. Subclasses supply a name and the
 * scan itself, and call the PathChanged overloads to report the key they are visiting. Each
 * overload ignores a null argument and forwards a path string to the master's
 * InvokeScaningPathChanged.
 */
using System;
using Microsoft.Win32;

namespace RegistryCleaner
{
    internal abstract class BaseScanner
    {
        protected readonly RegScannerMasterClass RegScannerMasterClass;
        public bool MediaDriveForFix;
        
        public abstract string ScannerName { get; }

        public abstract bool StartScaning();

        protected BaseScanner(RegScannerMasterClass master)
        {
            RegScannerMasterClass = master;
        }

        protected void PathChanged(RegistryKey key)
        {
            if (key == null) return;
            RegScannerMasterClass.InvokeScaningPathChanged(key.ToString());
        }

        protected void PathChanged(string key)
        {
            if (key == null) return;
            RegScannerMasterClass.InvokeScaningPathChanged(key);
        }

        /// <summary>
        /// Reports the key's full name joined to the value name by a separator taken from the
        /// string table.
        /// </summary>
        protected void PathChanged(RegistryKey startup,string name)
        {
            if (startup == null) return;
            RegScannerMasterClass.InvokeScaningPathChanged(startup.Name + EmbeddedStrings.StringTable.Get(187)+name);
        }

      
        /// <summary>
        /// When the key starts with the string-table prefix, ignoring case, returns the text after
        /// the first 11 characters up to the next backslash. It returns an empty string when the
        /// key does not match or nothing follows the prefix. Example: a matching key whose text
        /// after those 11 characters is abc\def gives abc.
        /// </summary>
        protected string GetUserSubKeyNameFromKeyPath(string key)
        {
            string subKeyName = "";

            if (key.StartsWith(EmbeddedStrings.StringTable.Get(190), StringComparison.OrdinalIgnoreCase))
            {
                string userPart = key.Substring(11, key.Length - 11);
                int subkeySplitterIndex = userPart.IndexOf('\x5c');

                if (subkeySplitterIndex >= 0)
                    subKeyName = userPart.Substring(0, subkeySplitterIndex);
                else if (userPart.Length > 0)
                    subKeyName = userPart;
            }

            return subKeyName;
        }
    }
}
