using SearchHelper.Extensions;
using System.Windows;
using FsReader;
namespace SearchHelper.Extensions
{
    public class ExtensionHolder
    {
        public ExtensionHolder()
        { }

        public string Name { get; set; }
        public string ProcessName { get; set; }
        public System.Windows.Media.ImageSource Icon { get; set; }
        public bool IsRunning { get; set; }
        public Common.ResultInfo AssosiatedInfo { get; set; }
        public Common.ICleanController AssosiatedCleanContoller { get; set; }
    }
}
