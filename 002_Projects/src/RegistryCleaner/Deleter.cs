/*
 * Removes the registry keys or values recorded in HelpfulClass.RegistryCleaner.Error. DeleteErrors
 * walks the list, waits while paused, asks the controller for a go-ahead and marshals each removal
 * onto the WPF dispatcher thread. There RemoveError deletes the registry data through
 * DeleteRegistryKey, drops the entry from the list and raises ErrorDeleted. DeleteRegistryKey
 * removes either a single value through the native RegDeleteValue call or a whole subtree through
 * the managed registry API, and reports the outcome as a bool instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Permissions;
using Common;

namespace RegistryCleaner
{
    public class Deleter
    {
        private readonly Common.HelpfulClass _helpfulClass = new Common.HelpfulClass();
        private readonly RegScannerMasterClass RegScannerMasterClass;
    
        public static string k17 = EmbeddedStrings.StringTable.Get(598);

        public Deleter(RegScannerMasterClass regScannerMasterClass)
        {
            RegScannerMasterClass = regScannerMasterClass;
        }

        /// <summary>
        /// Raised on the dispatcher thread with the entry's UI wrapper, after the entry's registry
        /// data was deleted and the entry left the error list.
        /// </summary>
        public event Action<RegInfo> ErrorDeleted;

        public void DeleteErrors(IRegFixController controller)
        {
            Logger.Log(EmbeddedStrings.StringTable.Get(213));
            
            // Runs from the last index down, so removing the current entry never shifts entries
            // still to be visited.
            for(int i=HelpfulClass.RegistryCleaner.Error.Count-1;i>=0;i--)
            {
                RegistryError error = HelpfulClass.RegistryCleaner.Error[i];
                
                RegScannerMasterClass.WaitWhilePause();

                // Stops the whole run as soon as the controller declines; entries not yet reached
                // stay in the list.
                if (!controller.ReportWantFixError()) break;

                RegScannerMasterClass.InvokeCleaningPathChanged(error.RegKeyPath);
                // Dispatcher.Invoke blocks until RemoveError has finished, so the list has already
                // changed before the next index is read.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<RegistryError>(RemoveError),error);

            }
            Logger.Log(EmbeddedStrings.StringTable.Get(310));
        }

        private void RemoveError(RegistryError key)
        {
            RegInfo wrapper = key.UIWrapper;
            // Only entries whose UI wrapper is marked for deletion are touched; other entries, and
            // entries whose deletion failed, stay in the list.
            if (wrapper != null && wrapper.Delete == true)
            {
                if (DeleteRegistryKey(key.BaseKey, key.SubKey, key.ValueName))
                {
                    HelpfulClass.RegistryCleaner.Error.Remove(key);
                    if (ErrorDeleted != null)
                        ErrorDeleted(wrapper);
                }
            }
        }

        /// <summary>
        /// A non-empty strLimitValue names a single value to delete under the key; otherwise the
        /// whole subkey tree under the named hive is deleted. The hive name is matched
        /// case-insensitively against the five standard root names, and any other name returns
        /// false. A key that cannot be opened returns true and counts as already gone.
        /// </summary>
        public static bool DeleteRegistryKey(string strBaseKey, string strSubKey, string strLimitValue)
        {
            RegistryKey regKey = null;

            //First open key that will be deleted for check that there are needed permittions 
            if((regKey = HelpfulClass.OpenRegKey(strBaseKey,strSubKey))== null)
            {
                return true;
            }
                
            RegistryKey deleteKey;
            
            try
            {
                //Check that there local machine rights and etc

                
                RegistryPermission perm = new RegistryPermission(RegistryPermissionAccess.AllAccess, regKey.Name);
                // Demand throws when the code lacks full access to this key path, and the catch
                // below turns that into false.
                perm.Demand();


                //if delete only value
                if (!String.IsNullOrEmpty(strLimitValue))
                {
                    // Reads the RegistryKey's non-public handle field through reflection, using a
                    // field name from the string table, to get the native handle for the Win32
                    // call.
                    FieldInfo handle = regKey.GetType().GetField(EmbeddedStrings.StringTable.Get(403), BindingFlags.NonPublic | BindingFlags.Instance);
                    var keyHandle = (SafeHandle)handle.GetValue(regKey);

                    int ikey = keyHandle.DangerousGetHandle().ToInt32();
                    if (!DeleteRegistryKeyValue(ikey, strLimitValue))
                    {
                        regKey.Close();
                        return false;
                    }
                }
                else //if delete all
                {
                    if (strBaseKey.ToUpper().CompareTo("HKEY_CLASSES_ROOT") == 0)
                    {
                        deleteKey = Registry.ClassesRoot;
                        // DeleteSubKeyTree removes the subkey and everything under it, and Flush
                        // asks for the change to be written out.
                        deleteKey.DeleteSubKeyTree(strSubKey);
                        deleteKey.Flush();
                        deleteKey.Close();
                        regKey.Close();
                    }
                    else
                        if (strBaseKey.ToUpper().CompareTo("HKEY_CURRENT_USER") == 0)
                        {
                            deleteKey = Registry.CurrentUser;
                            deleteKey.DeleteSubKeyTree(strSubKey);
                            deleteKey.Flush();
                            deleteKey.Close();
                            regKey.Close();
                        }
                        else

                            if (strBaseKey.ToUpper().CompareTo("HKEY_LOCAL_MACHINE") == 0)
                            {
                                deleteKey = Registry.LocalMachine;
                                deleteKey.DeleteSubKeyTree(strSubKey);
                                deleteKey.Flush();
                                deleteKey.Close();
                                regKey.Close();
                            }
                            else

                                if (strBaseKey.ToUpper().CompareTo("HKEY_USERS") == 0)
                                {
                                    deleteKey = Registry.Users;
                                    deleteKey.DeleteSubKeyTree(strSubKey);
                                    deleteKey.Flush();
                                    deleteKey.Close();
                                    regKey.Close();
                                }
                                else
                                    if (strBaseKey.ToUpper().CompareTo("HKEY_CURRENT_CONFIG") == 0)
                                    {
                                        deleteKey = Registry.CurrentConfig;
                                        deleteKey.DeleteSubKeyTree(strSubKey);
                                        deleteKey.Flush();
                                        deleteKey.Close();
                                        regKey.Close();
                                    }
                                    else
                                        return false;
                }
            }
            catch
            {
                // Any failure while demanding or deleting closes the opened key and reports false.
                regKey.Close();
                return false;
            }

            regKey.Close();
            return true;
        }

        /// <summary>
        /// A zero handle returns false without making the call. A name equal, ignoring case, to a
        /// string-table entry becomes an empty string, which Win32 RegDeleteValue treats as the
        /// key's default value.
        /// </summary>
        private static bool DeleteRegistryKeyValue(int hKey, string strName)
        {
            if (hKey != 0)
            {
                strName = (strName.ToUpper().CompareTo(EmbeddedStrings.StringTable.Get(579)) == 0) ? "" : strName;
                int result = RegDeleteValueA(hKey, strName);
                return result == 0 || result == 2; // 2 (not found): the value is already gone, as a missing key counts as deleted above
            }
            return false;
        }

        /// <summary>
        /// With the default ANSI character set, the runtime resolves this entry point to
        /// RegDeleteValueA and marshals lpValueName as an ANSI string; a result of zero means
        /// success.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegDeleteValue")]
        private static extern int RegDeleteValueA(int hKey, string lpValueName);
	}
}
