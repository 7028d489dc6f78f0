using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Common
{
    /// <summary>
    /// One bit per scanner of RegScannerMasterClass.
    /// </summary>
    [Flags]
    public enum ScanersEnum
    {
        NONE = 0,
        ActivexComObjects = 1 << 0,
        ApplicationInfo = 1 << 1,
        ApplicationPaths = 1 << 2,
        ApplicationSettings = 1 << 3,
        SharedDLLs = 1 << 4,
        StartupFiles = 1 << 5,
        SystemDrivers = 1 << 6,
        UserMRULists = 1 << 7,
        WindowsFonts = 1 << 8,
        WindowsHelpFiles = 1 << 9,
        WindowsSounds = 1 << 10
    }

    public enum RegErrorTypes
    {
        MissingEXE8Dot3,
        InvalidValue,
        UninstallNotFound,
        InvalidKey,
        Empty
    }

    /// <summary>
    /// Asked before each error is fixed; false stops the cleaning.
    /// </summary>
    public interface IRegFixController
    {
        bool ReportWantFixError();
    }

    /// <summary>
    /// The UI entry of one registry error.
    /// </summary>
    public class RegInfo
    {
        public bool? Delete { get; set; }
    }

    /// <summary>
    /// One error found in the registry.
    /// </summary>
    public class RegistryError
    {
        public RegistryError(ScanersEnum scanner, string scannerName, RegErrorTypes errorType, string keyPath, string valueName, string data)
        {
            string baseKey, subKey;
            HelpfulClass.SplitKeyPath(keyPath, out baseKey, out subKey);
            Scanner = scanner;
            ScannerName = scannerName;
            ErrorType = errorType;
            RegKeyPath = keyPath;
            BaseKey = baseKey;
            SubKey = subKey;
            ValueName = valueName;
            Data = data;
            UIWrapper = new RegInfo { Delete = true };
        }

        public ScanersEnum Scanner { get; private set; }
        public string ScannerName { get; private set; }
        public RegErrorTypes ErrorType { get; private set; }
        public string RegKeyPath { get; private set; }
        public string BaseKey { get; private set; }
        public string SubKey { get; private set; }
        public string ValueName { get; private set; }
        public string Data { get; private set; }
        public RegInfo UIWrapper { get; set; }

        /// <summary>
        /// What deleting this error removes now (the one value, or every value of the key), as the backup keeps it.
        /// </summary>
        public XmlRegistryError XmlItem
        {
            get
            {
                var values = new List<XmlRegistryKeyValue>();
                using (RegistryKey key = new HelpfulClass().OpenRegKey(RegKeyPath))
                {
                    if (key != null)
                    {
                        foreach (string name in key.GetValueNames())
                        {
                            if (!string.IsNullOrEmpty(ValueName) && name != ValueName)
                                continue;
                            object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                            if (value != null)
                                values.Add(new XmlRegistryKeyValue { Name = name, Value = value, Type = key.GetValueKind(name) });
                        }
                    }
                }
                return new XmlRegistryError { BaseKey = BaseKey, SubKey = SubKey, Values = values.ToArray() };
            }
        }
    }

    /// <summary>
    /// A key and the values of it that a fix removes, as a backup file holds them.
    /// </summary>
    public class XmlRegistryError
    {
        public string BaseKey { get; set; }
        public string SubKey { get; set; }
        public XmlRegistryKeyValue[] Values { get; set; }
    }

    public class XmlRegistryKeyValue
    {
        public string Name { get; set; }

        [XmlElement("String", typeof(string))]
        [XmlElement("DWord", typeof(int))]
        [XmlElement("QWord", typeof(long))]
        [XmlElement("Binary", typeof(byte[]))]
        [XmlElement("MultiString", typeof(string[]))]
        public object Value { get; set; }

        public RegistryValueKind Type { get; set; }
    }
}
