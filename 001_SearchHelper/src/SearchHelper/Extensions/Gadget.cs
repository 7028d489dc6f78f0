/*
 * Gadget adds only an empty constructor to Extension.
 */
namespace SearchHelper.Extensions
{
    public class Gadget : Extension
    {
        public Gadget()
        {
        }
    }
}
