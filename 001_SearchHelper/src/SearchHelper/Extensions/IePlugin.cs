/*
 * IePlugin adds only an empty constructor to Extension.
 */
using Microsoft.Win32;

namespace SearchHelper.Extensions
{
    public class IePlugin:Extension
    {
        public IePlugin()
        {
        }
    }
}
