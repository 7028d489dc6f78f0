using System;

namespace Common
{
	public static class SystemProfiler
	{
		public enum OsPlatform
		{
			Unknown,
			WindowsXP_Server2003,
			WindowsVista_Server2008,
			Windows7_Server2008R2,
			Windows8_Server2012,
			Windows81_Server2012R2,
			Windows10_Server2016
		}

		/// <summary>
		/// The running Windows version; Unknown on any other system.
		/// </summary>
		public static OsPlatform OsVersion
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				if (os.Platform != PlatformID.Win32NT)
				{
					return OsPlatform.Unknown;
				}

				Version v = os.Version;
				if (v.Major >= 10) return OsPlatform.Windows10_Server2016;
				if (v.Major == 6 && v.Minor >= 3) return OsPlatform.Windows81_Server2012R2;
				if (v.Major == 6 && v.Minor == 2) return OsPlatform.Windows8_Server2012;
				if (v.Major == 6 && v.Minor == 1) return OsPlatform.Windows7_Server2008R2;
				if (v.Major == 6) return OsPlatform.WindowsVista_Server2008;
				if (v.Major == 5) return OsPlatform.WindowsXP_Server2003;
				return OsPlatform.Unknown;
			}
		}
	}
}
