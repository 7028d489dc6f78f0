/*
 * Holds directory and backup-file settings for the cleaner, with one lazily built Default
 * instance. Building Default formats a settings folder under the common program files folder, and
 * a backup folder inside it, from string-table patterns, then creates both on disk. Other
 * instances fall back to Default's value for any empty path, so reading their properties may build
 * Default and create its folders.
 */
using System;
using System.IO;

namespace RegistryCleaner
{
    public class RegistryCleanerSettings
    {
        private static RegistryCleanerSettings _default;
        private string _registryCleanerSettingsDirectory;
        private string _backupDirectory;
        private string _backupFile;
        private bool _needToDeleteBackupFile = true;
        private bool _optionsRestore = true;

        public static string k18 = EmbeddedStrings.StringTable.Get(790);
        
        public static RegistryCleanerSettings Default
        {
            get { 
                if (_default == null)
                {
                    // Both patterns are composite format strings: the first takes the common
                    // program files path as {0}, and the second takes the settings directory.
                    string settingsDirectory = String.Format(EmbeddedStrings.StringTable.Get(728), Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
                    string backupDirectory = String.Format(EmbeddedStrings.StringTable.Get(767), settingsDirectory);
                    
                    if(!Directory.Exists(settingsDirectory))
                        Directory.CreateDirectory(settingsDirectory);
                    
                    if (!Directory.Exists(backupDirectory))
                        Directory.CreateDirectory(backupDirectory);

                    // _backupFile starts empty, so Default has no backup file until one is set.
                    _default = new RegistryCleanerSettings
                                   {
                                       _registryCleanerSettingsDirectory = settingsDirectory,
                                       _backupDirectory = backupDirectory,
                                       _backupFile = "",
                                       _needToDeleteBackupFile = true,
                                       _optionsRestore = true
                                   };
                }
                return _default;
            }
        }

        public string RegistryCleanerSettingsDirectory
        {
            get
            {
                // An empty value borrows Default's directory and keeps it in this instance from
                // then on.
                if (String.IsNullOrEmpty(_registryCleanerSettingsDirectory)) 
                    _registryCleanerSettingsDirectory = Default.RegistryCleanerSettingsDirectory;
                
                return _registryCleanerSettingsDirectory;
            }
            set
            {
                // Setting the same value does nothing; a new value has its directory created first
                // if it does not exist yet.
                if (value == _registryCleanerSettingsDirectory)
                    return;

                if (!Directory.Exists(value))
                    Directory.CreateDirectory(value);
                    
                _registryCleanerSettingsDirectory = value;
            }
        }

        public string BackupDirectory
        {
            get
            {
                if (String.IsNullOrEmpty(_backupDirectory))
                    _backupDirectory = Default.BackupDirectory;
                return _backupDirectory;
            }
            set
            {
                if (_backupDirectory == value) 
                    return;
                
                if (!Directory.Exists(value))
                    Directory.CreateDirectory(value);

                _backupDirectory = value;
            }
        }

        public string BackupFile
        {
            get
            {
                // The this != Default check stops Default from looking itself up: its own file
                // name starts empty, so without the check this getter would call itself without
                // end.
                if (String.IsNullOrEmpty(_backupFile) && this != Default)
                    _backupFile = Default.BackupFile;

                return _backupFile;
            }
            set
            {
                if (_backupFile == value) return;
                
                _backupFile = value;
            }
        }


        public bool NeedToDeleteBackupFile
        {
            get { return _needToDeleteBackupFile; }
            set { _needToDeleteBackupFile = value;}
        }

        public bool OptionsRestore
        {
            get { return _optionsRestore; } 
            set { _optionsRestore = value;}
        }

    }
}
