// P/Invoke declaration of pstorec.dll (Protected Storage); Windows only.
using System;
using System.Runtime.InteropServices;
using SearchHelper.PrivacyFinder.COM;

namespace Common.Win32
{
	public static class Win32
	{
		/// <summary>The HRESULT; ppProvider is the default (system) provider when pProviderID is null.</summary>
		[DllImport("pstorec.dll")]
		public static extern int PStoreCreateInstance(out IPStore ppProvider, IntPtr pProviderID, IntPtr pReserved, int dwFlags);
	}
}
