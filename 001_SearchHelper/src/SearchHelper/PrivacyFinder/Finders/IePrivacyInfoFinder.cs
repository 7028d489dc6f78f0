/*
 * Describes where Internet Explorer keeps its cache, cookies, history and stored sign-in data, and
 * adds code-driven cleanup steps on top of those paths. The constructor fills LocationPatterns
 * with folder and registry entries. FindPrivacyInfo lets the base class build Records first, then
 * makes sure Authorization and History records exist and appends ExecInfoPath actions to them.
 * Those actions run when each path's Remove is called: they purge IE entries from the Protected
 * Storage COM store, clear URL history through a COM object and, on Windows 7 or later, launch a
 * process to clear the destinations list. A one-minute throttle in AllowPrivacySearch decides
 * whether the actions are attached.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Common;
using Common.Win32;
using Common.Win32.Manager;
using SearchHelper.Extensions;
using Microsoft.Win32;
using SearchHelper.PrivacyFinder.COM;
using Common.Helpers.UninstallList;

namespace SearchHelper.PrivacyFinder.Finders
{
    internal class IePrivacyInfoFinder : PrivacyInfoFinderBase
    {
        /// <summary>
        /// Compared case-insensitively with each Protected Storage subtype's display name to find
        /// the type/subtype pair that holds IE's items.
        /// </summary>
        private const string InternetExplorerSubTypeDisplayName = "Internet Explorer";
        /// <summary>
        /// Used as the owner name of the Authorization and History records that FindPrivacyInfo
        /// creates itself.
        /// </summary>
        private static string applicationName = "Internet Explorer";

        public override string ApplicationName
        {
            get { return applicationName; }
        }

        /// <summary>
        /// Static, so it is shared by every instance: only one thread at a time can walk and delete
        /// Protected Storage items.
        /// </summary>
        private static readonly object PrivacyDataSyncObj = new object();

        public IePrivacyInfoFinder()
        {
            IsInstalled = SystemUninstallListHelper.IsBrowserInstalled(BrowserName.InternetExplorer, UninstallListScopeType.All);
            // Cache and Cookies point at the system's own special folders and are removed
            // recursively.
            LocationPatterns.Add(PrivacyInfoType.Cache, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, Environment.GetFolderPath(Environment.SpecialFolder.InternetCache))});

            LocationPatterns.Add(PrivacyInfoType.Cookies, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, Environment.GetFolderPath(Environment.SpecialFolder.Cookies))});
            // History covers both the history folder and the typed-URL registry key.
            LocationPatterns.Add(PrivacyInfoType.History, new[]{
                                                                 new InfoPath(InfoPathType.FileRecursive, Environment.GetFolderPath(Environment.SpecialFolder.History)),
                                                                 new InfoPath(InfoPathType.Registry, RegKeyNames.InternetExplorerTyped)});
            LocationPatterns.Add(PrivacyInfoType.Authorization, new[]{
                                                                 new InfoPath(InfoPathType.Registry, RegKeyNames.InternetOptions),
                                                                 new InfoPath(InfoPathType.Registry, RegKeyNames.InternetDownloadDirectory)});
        }

        public override void FindPrivacyInfo(params PrivacyInfoType[] types)
        {
            base.FindPrivacyInfo(types);

            PrivacyInfoRecord authorizationRecord = null;
            PrivacyInfoRecord historyRecord = null;

            // If duplicates exist, the last Authorization record and the last History record are
            // kept; the continue only skips the History test for a record already matched.
            foreach(var record in Records)
            {
                if(record.InfoType == PrivacyInfoType.Authorization)
                {
                    authorizationRecord = record;
                    continue;
                }

                if(record.InfoType == PrivacyInfoType.History)
                {
                    historyRecord = record;
                }
            }

            // When the base added no Authorization record, an empty one is created and added so
            // the Protected Storage action has a record to attach to. It is added even if the
            // throttle below then blocks the action.
            if(authorizationRecord == null)
            {
                authorizationRecord = new PrivacyInfoRecord(applicationName, PrivacyInfoType.Authorization);
                Records.Add(authorizationRecord);
            }

            if(AllowPrivacySearch(authorizationRecord.InfoType))
            {
                authorizationRecord.Paths.Add(new ExecInfoPath(CleanOldIePrivacyData));
            }

            if(historyRecord == null)
            {
                historyRecord = new PrivacyInfoRecord(applicationName, PrivacyInfoType.History);
                Records.Add(historyRecord);
            }

            if(AllowPrivacySearch(historyRecord.InfoType))
            {
                // The lambda discards DeleteHistory's bool result, so the call fits the same void,
                // parameterless action type that CleanOldIePrivacyData is passed to as a method
                // group.
                historyRecord.Paths.Add(new ExecInfoPath(() => DeleteHistory()));
                // The destinations-list cleanup is attached only on Windows 7 / Server 2008 R2 or
                // newer; older systems get just the history clear.
                if(SystemProfiler.OsVersion >= SystemProfiler.OsPlatform.Windows7_Server2008R2)
                    historyRecord.Paths.Add(new ExecInfoPath(CleanDestinationsList));
            }            
        }

        /// <summary>
        /// Walks every type and subtype in the current user's Protected Storage and remembers the
        /// last subtype whose display name matches. It then deletes each item under that
        /// type/subtype pair. The outer catch swallows every exception, so any failure ends the
        /// method silently.
        /// </summary>
        private static void CleanOldIePrivacyData()
        {
            try
            {
                lock (PrivacyDataSyncObj)
                {
                    IPStore store = null;
                    // If store comes back null, the EnumTypes call throws and the outer catch ends
                    // the method.
                    int hr = Win32.PStoreCreateInstance(out store, IntPtr.Zero, IntPtr.Zero, 0);
                    // These stay empty Guids and are read only when ieSubtypeFound has been set.
                    Guid ieType = new Guid();
                    Guid ieSubtype = new Guid();
                    bool ieSubtypeFound = false;
                    IEnumPStoreTypes enumTypes;
                    hr = store.EnumTypes(PST_KEY.PST_KEY_CURRENT_USER, 0, out enumTypes);
                    uint typesFetched = 0;
                    Guid type;
                    // Fetches one type per Next call and loops until Next reports zero fetched; a
                    // FileNotFoundException or COMException from Next ends the walk early.
                    do
                    {
                        try
                        {
                            hr = enumTypes.Next(1, out type, ref typesFetched);
                        }
                        catch (FileNotFoundException)
                        {
                            break;
                        }
                        catch (COMException)
                        {
                            break;
                        }

                        // A COMException while listing one type's subtypes is swallowed, so the
                        // outer loop goes on to the next type.
                        try
                        {
                            IEnumPStoreTypes subEnumTypes;
                            hr = store.EnumSubtypes(PST_KEY.PST_KEY_CURRENT_USER, ref type, 0, out subEnumTypes);
                            uint subtypesFetched = 0;
                            Guid subtype;
                            do
                            {
                                try
                                {
                                    hr = subEnumTypes.Next(1, out subtype, ref subtypesFetched);
                                }
                                catch (COMException)
                                {
                                    break;
                                }

                                try
                                {
                                    IntPtr typeInfo;
                                    hr = store.GetSubtypeInfo(PST_KEY.PST_KEY_CURRENT_USER, ref type, ref subtype, out typeInfo, 0);
                                    // GetSubtypeInfo returns a pointer to a native PST_TYPEINFO,
                                    // which is marshalled here only to read its display name.
                                    PST_TYPEINFO pti = (PST_TYPEINFO)Marshal.PtrToStructure(typeInfo, typeof(PST_TYPEINFO));
                                    // The true argument makes the match case-insensitive, so
                                    // "internet explorer" also matches. When several subtypes
                                    // match, the last one found overwrites the earlier ones.
                                    if (string.Compare(IePrivacyInfoFinder.InternetExplorerSubTypeDisplayName, pti.szDisplayName, true) == 0)
                                    {
                                        ieType = type;
                                        ieSubtype = subtype;
                                        ieSubtypeFound = true;
                                    }
                                }
                                catch (COMException)
                                {
                                }
                            } while (subtypesFetched != 0);
                        }
                        catch (COMException)
                        {
                        }

                    } while (typesFetched != 0);

                    // Without a matching subtype, nothing is deleted.
                    if (ieSubtypeFound)
                    {
                        try
                        {
                            IEnumPStoreItems enumItems;
                            hr = store.EnumItems(PST_KEY.PST_KEY_CURRENT_USER, ref ieType, ref ieSubtype, 0, out enumItems);
                            uint itemsFetched = 0;
                            string itemName;
                            // Items are deleted one by one as they are enumerated. The loop stops
                            // when Next fetches zero or throws, and a failed DeleteItem is ignored
                            // so the remaining items are still tried.
                            do
                            {
                                try
                                {
                                    hr = enumItems.Next(1, out itemName, ref itemsFetched);
                                }
                                catch (COMException)
                                {
                                    break;
                                }
                                try
                                {
                                    hr = store.DeleteItem(PST_KEY.PST_KEY_CURRENT_USER, ref ieType, ref ieSubtype, itemName, IntPtr.Zero, 0);
                                }
                                catch (COMException)
                                {
                                }
                            } while (itemsFetched != 0);
                        }
                        catch (COMException)
                        {
                        }
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Builds a path from the Program Files folder and ShellFoldersName.Rundll32, then starts
        /// it with the ShellFoldersName.ClearDestinationsList argument. It does not wait for the
        /// process, and a failure to start is swallowed.
        /// </summary>
        private static void CleanDestinationsList()
        {
            string programDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string rundll32Path = Path.Combine(programDir, ShellFoldersName.Rundll32);

            try
            {
                Process.Start(rundll32Path, ShellFoldersName.ClearDestinationsList);
            }
            catch { }
        }
        
        private static void CleanUrlCacheEntries()
        {
        }

        /// <summary>
        /// Works in two passes over the WinINet cache API: first it deletes cache groups, then it
        /// enumerates every cache entry and deletes it by its source URL.
        /// </summary>
        private static void CleanUrlCacheEntriesByType(string cacheType)
        {
            int keyCacheGroup = 0;
            int dwTrySize = 0;
            int CacheEntryInfoBufferSize = 0;
            IntPtr hEnumHandle = IntPtr.Zero;
            NativeCode.INTERNET_CACHE_ENTRY_INFO CacheEntryInfo;
            IntPtr CacheEntryInfoBuffer = IntPtr.Zero;
            bool returnValue = false;

            hEnumHandle =
                NativeCode.FindFirstUrlCacheGroup(
                    0,
                    0,
                    IntPtr.Zero,
                    0,
                    ref keyCacheGroup,
                    IntPtr.Zero);

            // When there is no first group and the error is ERROR_NO_MORE_ITEMS, the method
            // returns before the entry pass.
            if (hEnumHandle == IntPtr.Zero)
            {
                if (Marshal.GetLastWin32Error() == NativeCode.ERROR_NO_MORE_ITEMS)
                    return;
            }

            // A successful delete does not advance the enumeration. Only a failed delete whose
            // error is ERROR_FILE_NOT_FOUND calls FindNextUrlCacheGroup to move keyCacheGroup on.
            do
            {
                returnValue = NativeCode.DeleteUrlCacheGroup(
                    keyCacheGroup,
                    2,
                    IntPtr.Zero);

                if (!returnValue)
                {
                    if (Marshal.GetLastWin32Error() == NativeCode.ERROR_FILE_NOT_FOUND)
                    {
                        returnValue = NativeCode.FindNextUrlCacheGroup(
                            hEnumHandle,
                            ref keyCacheGroup,
                            IntPtr.Zero);
                    }
                }

                // Ends the group loop once the last call has failed with either no-more-items or
                // file-not-found.
                if (!returnValue &&
                    ((Marshal.GetLastWin32Error() == NativeCode.ERROR_NO_MORE_ITEMS) ||
                    (Marshal.GetLastWin32Error() == NativeCode.ERROR_FILE_NOT_FOUND)))
                {
                    break;
                }
            } while (true);

            NativeCode.FindCloseUrlCache(hEnumHandle);

            // The first call passes no buffer, so it serves as a size probe: dwTrySize receives
            // the bytes needed for the first entry, and the call is repeated with a buffer of that
            // size.
            hEnumHandle =
                NativeCode.FindFirstUrlCacheEntry(
                    null,
                    IntPtr.Zero,
                    ref dwTrySize);

            if (hEnumHandle == IntPtr.Zero)
            {
                if (Marshal.GetLastWin32Error() == NativeCode.ERROR_NO_MORE_ITEMS)
                    return;
            }

            CacheEntryInfoBufferSize = dwTrySize;
            CacheEntryInfoBuffer = Marshal.AllocHGlobal(CacheEntryInfoBufferSize);
            hEnumHandle = NativeCode.FindFirstUrlCacheEntry(
                null,
                CacheEntryInfoBuffer,
                ref dwTrySize);

            
            do
            {
                CacheEntryInfo =
                    (NativeCode.INTERNET_CACHE_ENTRY_INFO)Marshal.PtrToStructure(
                    CacheEntryInfoBuffer,
                    typeof(NativeCode.INTERNET_CACHE_ENTRY_INFO));

                // dwTrySize is reset to the buffer's real capacity before each FindNext, because
                // each call overwrites it with a size.
                dwTrySize = CacheEntryInfoBufferSize;

                returnValue = NativeCode.DeleteUrlCacheEntry(
                    CacheEntryInfo.lpszSourceUrlName);

                returnValue = NativeCode.FindNextUrlCacheEntry(
                    hEnumHandle,
                    CacheEntryInfoBuffer,
                    ref dwTrySize);

                if (!returnValue &&
                    (Marshal.GetLastWin32Error() == NativeCode.ERROR_NO_MORE_ITEMS))
                {
                    break;
                }

                // When the next entry does not fit, the buffer grows to the reported size and the
                // same fetch is retried. For example, with a 512-byte buffer and an entry needing
                // 700, dwTrySize comes back as 700, the buffer is reallocated to 700 bytes and
                // FindNext is called again.
                if (!returnValue && dwTrySize > CacheEntryInfoBufferSize)
                {
                    CacheEntryInfoBufferSize = dwTrySize;
                    IntPtr cacheEntryInfoBufferSizeTmp = new IntPtr(CacheEntryInfoBufferSize);
                    CacheEntryInfoBuffer = Marshal.ReAllocHGlobal(CacheEntryInfoBuffer, cacheEntryInfoBufferSizeTmp);

                    returnValue = NativeCode.FindNextUrlCacheEntry(
                        hEnumHandle,
                        CacheEntryInfoBuffer,
                        ref dwTrySize);
                }
            } while (true);

            NativeCode.FindCloseUrlCache(hEnumHandle);
            Marshal.FreeHGlobal(CacheEntryInfoBuffer);
        }

        /// <summary>
        /// Creates the COM history object from its CLSID and asks it to clear history. Returns true
        /// only when ClearHistory returns 0; a missing type, a null instance or any exception gives
        /// false. The finally block releases the COM object even when ClearHistory throws.
        /// </summary>
        private static bool DeleteHistory()
        {
            try
            {
                Guid clsid = new Guid(IECLSID.URLHistory);
                Type historyType = Type.GetTypeFromCLSID(clsid);
                if (historyType == null) { return false; }

                IUrlHistoryStg2 urlHistory = (IUrlHistoryStg2)Activator.CreateInstance(historyType);
                if (urlHistory == null) { return false; }

                try
                {
                    return urlHistory.ClearHistory() == 0;
                }
                finally
                {
                    Marshal.FinalReleaseComObject(urlHistory);
                }
            }
            catch { return false; }
        }

        public override ExtensionHolder GetHolderProgram()
        {
            // Pairs the browser's display name with its process name, "iexplore".
            return new ExtensionHolder { Name = "Internet Explorer", ProcessName = "iexplore" };
        }

        /// <summary>
        /// Returns true when this type has never been cleaned, or when its last clean is more than
        /// a minute old. For example, with a last clean at 10:00:00, a check at 10:00:45 gives
        /// false and one at 10:01:01 gives true.
        /// </summary>
        protected override bool AllowPrivacySearch(PrivacyInfoType type)
        {//this block allows every minute same browsing privacy search from same BrowserFinder   
            DateTime? lastPrivacyTime = GetLastCleanTime(type);
            if(lastPrivacyTime != null)
                return lastPrivacyTime.Value.AddMinutes(1) < DateTime.Now;
            else
                return true;
        }
    }
}
