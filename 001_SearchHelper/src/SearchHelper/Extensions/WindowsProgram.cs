/*
 * Extension that carries the DISM feature name used to query or disable it.
 */
namespace SearchHelper.Extensions
{
	public class WindowsProgram:Extension
	{
		public string FeatureName{get;set;}
	}
}
