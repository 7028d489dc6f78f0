/*
 * Writes every entry in HelpfulClass.RegistryCleaner.Error to the given file as an XML array of
 * their XmlItem snapshots, replacing any existing content, and logs before and after.
 * Restorer.RestoreBackup reads this same XmlRegistryError[] format back.
 */
using System.IO;
using System.Xml.Serialization;
using Common;

namespace RegistryCleaner
{
    internal static class Backuper
    {
        public static void CreateBackup(string fileName, RegScannerMasterClass scan)
        {
            Logger.Log(EmbeddedStrings.StringTable.Get(1));
            var ser = new XmlSerializer(typeof(XmlRegistryError[]));

            var writer = new StreamWriter(fileName, false);

            // The array keeps the error list's order, taken at the moment of the call.
            var array = new XmlRegistryError[HelpfulClass.RegistryCleaner.Error.Count];
            
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = HelpfulClass.RegistryCleaner.Error[i].XmlItem;
            }

            ser.Serialize(writer, array);

            writer.Close();
            Logger.Log(EmbeddedStrings.StringTable.Get(96));
        }
    }
}
