using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Common
{
    /// <summary>
    /// The registry, file and path services of the registry cleaner's scanners.
    /// </summary>
    public partial class HelpfulClass
    {
        /// <summary>
        /// The errors that the scanners found.
        /// </summary>
        public static class RegistryCleaner
        {
            public static readonly List<RegistryError> Error = new List<RegistryError>();
        }

        /// <summary>
        /// Adds an error on a whole key.
        /// </summary>
        public void AddNewRegKeyError(ScanersEnum scanner, string scannerName, RegErrorTypes errorType, string keyPath, string data)
        {
            AddNewRegKeyError(scanner, scannerName, errorType, keyPath, "", data);
        }

        /// <summary>
        /// Adds an error on one value of a key (on the whole key when valueName is empty).
        /// </summary>
        public void AddNewRegKeyError(ScanersEnum scanner, string scannerName, RegErrorTypes errorType, string keyPath, string valueName, string data)
        {
            RegistryCleaner.Error.Add(new RegistryError(scanner, scannerName, errorType, keyPath, valueName, data));
        }

        internal static void SplitKeyPath(string keyPath, out string baseKey, out string subKey)
        {
            int index = keyPath.IndexOf('\\');
            string first = index < 0 ? keyPath : keyPath.Substring(0, index);
            if (first.StartsWith("HKEY_", StringComparison.OrdinalIgnoreCase))
            {
                baseKey = first.ToUpper();
                subKey = index < 0 ? "" : keyPath.Substring(index + 1);
            }
            else
            {
                baseKey = "HKEY_LOCAL_MACHINE";
                subKey = keyPath;
            }
        }

        private static RegistryKey GetHive(string baseKey)
        {
            switch (baseKey.ToUpper())
            {
                case "HKEY_CLASSES_ROOT": return Registry.ClassesRoot;
                case "HKEY_CURRENT_USER": return Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
                case "HKEY_USERS": return Registry.Users;
                case "HKEY_CURRENT_CONFIG": return Registry.CurrentConfig;
                default: return null;
            }
        }

        /// <summary>
        /// Opens "HKEY_...\sub" read-only (a path without a hive name under HKEY_LOCAL_MACHINE); null when missing or denied.
        /// </summary>
        public RegistryKey OpenRegKey(string path)
        {
            if (path == null)
                return null;
            string baseKey, subKey;
            SplitKeyPath(path, out baseKey, out subKey);
            try
            {
                return GetHive(baseKey).OpenSubKey(subKey);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens subKey of the hive named baseKey for writing; null when missing or denied.
        /// </summary>
        public static RegistryKey OpenRegKey(string baseKey, string subKey)
        {
            try
            {
                RegistryKey hive = GetHive(baseKey);
                return hive == null ? null : hive.OpenSubKey(subKey, true);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// "HKEY_USERS\user\subKey" for each user hive that holds subKey; "HKEY_USERS\user" for each when subKey is null.
        /// </summary>
        public static List<string> GetUsersSubKeyNames(string subKey)
        {
            var names = new List<string>();
            try
            {
                foreach (string user in Registry.Users.GetSubKeyNames())
                {
                    string path = subKey == null ? user : user + "\\" + subKey;
                    try
                    {
                        using (RegistryKey key = Registry.Users.OpenSubKey(path))
                        {
                            if (key != null)
                                names.Add("HKEY_USERS\\" + path);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return names;
        }

        /// <summary>
        /// True when the file exists; a name without a folder is also looked up in the PATH folders.
        /// </summary>
        public static bool FileExists(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            try
            {
                string file = Environment.ExpandEnvironmentVariables(path).Trim().Trim('"');
                return File.Exists(file)
                       || file.IndexOfAny(new[] { '\\', '/' }) < 0
                       && new HelpfulClass().PathExists(file, (Environment.GetEnvironmentVariable("PATH") ?? "").Replace(Path.PathSeparator, ';'));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsWinX64
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static bool Is64BitProcess
        {
            get { return Environment.Is64BitProcess; }
        }

        public static string GetSpecialFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }

        /// <summary>
        /// Splits a command line, quoted or unquoted with spaces, into an existing file and its arguments ("" when none).
        /// </summary>
        /// <returns>false when no existing file is found</returns>
        public static bool GetPathAndArgs(string commandLine, out string path, out string args)
        {
            path = null;
            args = "";
            if (string.IsNullOrEmpty(commandLine))
                return false;

            string line = Environment.ExpandEnvironmentVariables(commandLine).Trim();
            int end;
            if (line.StartsWith("\"") && (end = line.IndexOf('"', 1)) > 0)
            {
                path = line.Substring(1, end - 1);
                args = line.Substring(end + 1).Trim();
                return FileExists(path);
            }

            for (int space = line.IndexOf(' '); ; space = line.IndexOf(' ', space + 1))
            {
                string candidate = space < 0 ? line : line.Substring(0, space);
                if (FileExists(candidate))
                {
                    path = candidate;
                    args = space < 0 ? "" : line.Substring(space + 1).Trim();
                    return true;
                }
                if (space < 0)
                    return false;
            }
        }

        public bool IsDirExists(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(Environment.ExpandEnvironmentVariables(path));
        }

        /// <summary>
        /// True when the file's name stands in one of the ';'-separated folders.
        /// </summary>
        public bool PathExists(string file, string dirs)
        {
            try
            {
                string name = Path.GetFileName(Environment.ExpandEnvironmentVariables(file).Trim('"'));
                foreach (string dir in dirs.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (File.Exists(Path.Combine(Environment.ExpandEnvironmentVariables(dir.Trim()), name)))
                        return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool IsEmptyRegistryKey(RegistryKey key)
        {
            return key != null && key.ValueCount == 0 && key.SubKeyCount == 0;
        }

        /// <summary>
        /// The UTF-16 text of a REG_BINARY value up to its first NUL.
        /// </summary>
        public string ExtractUnicodeStringFromBinary(object value)
        {
            var bytes = value as byte[];
            if (bytes == null)
                return "";
            string text = Encoding.Unicode.GetString(bytes, 0, bytes.Length - bytes.Length % 2);
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }
    }
}
