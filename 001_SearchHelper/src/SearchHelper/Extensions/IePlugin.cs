using Microsoft.Win32;
using SearchHelper.Commands;

namespace SearchHelper.Extensions
{
    public class IePlugin:Extension
    {
        public IePlugin()
        {
        }
    }
}
