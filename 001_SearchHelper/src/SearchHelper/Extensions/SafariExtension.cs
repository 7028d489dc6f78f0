using System.Collections.Generic;

namespace SearchHelper.Extensions
{
	public class SafariExtension : Extension
	{
		public SafariExtension()
		{
			PreviouseInstallations = new List<string>();
		}

		/// <summary>
		/// The .safariextz package the extension was installed from, or null.
		/// </summary>
		public string InstallerPath { get; set; }

		/// <summary>
		/// Older folders of the same extension, removed with it.
		/// </summary>
		public List<string> PreviouseInstallations { get; set; }
	}
}
