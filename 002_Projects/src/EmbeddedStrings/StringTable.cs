/*
 * Holds one decoded byte table built from an assembly resource and reads length-prefixed UTF-16
 * strings out of it by byte offset. The static constructor loads the manifest resource whose name
 * is the assembly name written twice, passes it through ResourceDecoder.Decode and stores the
 * result, so the first use of Get triggers that load.
 */
using System.Reflection;
using System.IO;

namespace EmbeddedStrings
{
	internal class StringTable
	{
		internal static readonly byte[] data;

		static StringTable()
		{
			if (data == null)
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + assembly.GetName().Name);
				data = ResourceDecoder.Decode(stream);
			}
		}

    	/// <summary>
    	/// i is the byte offset where an entry starts in data, not a string number. A big-endian
    	/// length prefix gives the string's size in bytes: one byte when the top bit is clear (0 to
    	/// 127), two bytes when the top bits are 10 (up to 16383), and four bytes when they are 11.
    	/// Example: the prefix 0x81 0x04 gives ((0x81 &amp; 0x7f) &lt;&lt; 8) | 0x04 = 260 bytes,
    	/// that is, 130 UTF-16 characters read from i + 2.
    	/// </summary>
    	internal static string Get(int i)
        {

            int l = 0;
            if ((data[i] & 0x80) == 0)
            {
                l = data[i];
                i += 1;
            }

            else if ((data[i] & 0x40) == 0)
            {
                l = ((data[i] & 0x7f) << 8) | (data[i + 1]);
                i += 2;
            }

            else
            {
                l = ((data[i] & 0x3f) << 24) |
                    (data[i + 1] << 16) |
                    (data[i + 2] << 8) |
                    (data[i + 3]);
                i += 4;
            }

            // A zero length yields string.Empty without reading further.
            if (l < 1) return string.Empty;
   
            string s = System.Text.Encoding.Unicode.GetString(data, i, l);
            
            // Interning makes repeated lookups of equal text return one shared string instance.
            return string.Intern(s);
        
        }
        
    }
}
