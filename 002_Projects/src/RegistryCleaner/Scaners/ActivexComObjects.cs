using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Common;

namespace RegistryCleaner.Scaners
{
    class ActivexComObjects : BaseScanner
    {
        private static readonly String ScanerValue = "ActivexComObjects";

        #region Constructor

        private List<string> _scanPaths;
        readonly HelpfulClass _helpfulClass = new HelpfulClass();

        List<String> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public ActivexComObjects(RegScannerMasterClass regScannerMasterClass)
            : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"HKEY_CLASSES_ROOT\CLSID");
        }
        #endregion

        public override string ScannerName
        {
            get { return "ActiveX/COM objects"; }
        }

        /// <summary>
        /// начало поиска
        /// </summary>
        /// <returns>успешность похода</returns>
        public override bool StartScaning()
        {
            bool isok = true;
            Logger.Log("StartScaning:" + ScanerValue);

            foreach (string str_path in ScanPaths)
            {
                try
                {
                    using (RegistryKey key_CLSID = _helpfulClass.OpenRegKey(str_path))
                        isok &= ScanServers(key_CLSID);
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
        /// Поиск серверов InprocServer32 и LocalServer32, указывающих на отсутствующий файл
        /// </summary>
        /// <param name="key_CLSID"></param>
        /// <returns>успешность поиска</returns>
        private bool ScanServers(RegistryKey key_CLSID)
        {
            if (key_CLSID == null)
            {
                return false;
            }
            foreach (string str_clsid in key_CLSID.GetSubKeyNames())
            {
                foreach (string str_server in new[] { "InprocServer32", "LocalServer32" })
                {
                    // шагаем
                    RegScannerMasterClass.WaitWhilePause();
                    RegistryKey key_Server = null;
                    try
                    {
                        key_Server = key_CLSID.OpenSubKey(str_clsid + "\\" + str_server);
                        if (key_Server == null)
                        {
                            continue;
                        }
                        PathChanged(key_Server);
                        string str_File = key_Server.GetValue("") as string;
                        if (!string.IsNullOrEmpty(str_File) && !ServerFileExists(str_File))
                        {
                            _helpfulClass.AddNewRegKeyError(ScanersEnum.ActivexComObjects, ScanerValue,
                                                           RegErrorTypes.InvalidKey,
                                                           key_Server.ToString(),
                                                           str_File);
                        }
                    }
                    catch (System.Security.SecurityException)
                    {
                    }
                    finally
                    {
                        if (key_Server != null)
                            key_Server.Close();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Файл сервера существует: полный путь (с аргументами или без) или имя файла из папок PATH
        /// </summary>
        private bool ServerFileExists(string str_File)
        {
            string strFile, string_Args;
            return HelpfulClass.GetPathAndArgs(str_File, out strFile, out string_Args);
        }
    }
}
