namespace SearchHelper.StartupManager
{
	/// <summary>
	/// The registry keys (under HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER) whose values start programs.
	/// </summary>
	public static class StartupManagerResources
	{
		public const string registryAutoRunHKLM = @"Software\Microsoft\Windows\CurrentVersion\Run";
		public const string registryOncerunHKLM = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
		public const string registryPoliciesHKLM = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run";
		public const string registryWindowsUserinitHKLM = @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon";
		public const string registryWindowsHKLM = @"Software\Microsoft\Windows NT\CurrentVersion\Windows";
		public const string registryExplorerRunHKLM = @"Software\Microsoft\Windows\CurrentVersion\RunServices";
		public const string registryExplorerRunOnceHKLM = @"Software\Microsoft\Windows\CurrentVersion\RunServicesOnce";
		public const string registryPoliciesRunOnceHKLM = @"Software\Microsoft\Windows\CurrentVersion\RunOnceEx";

		public const string registryAutoRunHKLMWow6432 = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";
		public const string registryOncerunHKLMWow6432 = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce";
		public const string registryPoliciesHKLMWow6432 = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run";
		public const string registryWindowsHKLMWow6432 = @"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Windows";
		public const string registryExplorerRunHKLMWow6432 = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunServices";
		public const string registryExplorerRunOnceHKLMWow6432 = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunServicesOnce";
		public const string registryPoliciesRunOnceHKLMWow6432 = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnceEx";

		public const string registryAutoRunHKCUWow6432 = registryAutoRunHKLMWow6432;
		public const string registryOncerunHKCUWow6432 = registryOncerunHKLMWow6432;
		public const string registryPoliciesHKCUWow6432 = registryPoliciesHKLMWow6432;
		public const string registryWindowsHKCUWow6432 = registryWindowsHKLMWow6432;
		public const string registryExplorerRunHKCUWow6432 = registryExplorerRunHKLMWow6432;
		public const string registryExplorerRunOnceHKCUWow6432 = registryExplorerRunOnceHKLMWow6432;
		public const string registryPoliciesRunOnceHKCUWow6432 = registryPoliciesRunOnceHKLMWow6432;
		public const string registryRunOnceHKCUWow6432 = @"Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion\Winlogon";

		/// <summary>
		/// Every key above, for telling a known startup place from any other.
		/// </summary>
		internal static readonly string[] AllKeys =
		{
			registryAutoRunHKLM, registryOncerunHKLM, registryPoliciesHKLM, registryWindowsUserinitHKLM, registryWindowsHKLM,
			registryExplorerRunHKLM, registryExplorerRunOnceHKLM, registryPoliciesRunOnceHKLM,
			registryAutoRunHKLMWow6432, registryOncerunHKLMWow6432, registryPoliciesHKLMWow6432, registryWindowsHKLMWow6432,
			registryExplorerRunHKLMWow6432, registryExplorerRunOnceHKLMWow6432, registryPoliciesRunOnceHKLMWow6432,
			registryRunOnceHKCUWow6432
		};
	}

	public static class SearchHelperResources
	{
		public const string schedulerServiceName = "Schedule";
		public const string scheduledTasksPath = @"%SystemRoot%\System32\Tasks";
	}

	public static class AppFilesResources
	{
		public const string LNK = ".lnk";
		public const string EXE = ".exe";
	}

	/// <summary>
	/// The CSIDL numbers of the two startup folders.
	/// </summary>
	public enum WindowsStartupPaths
	{
		CsidlStartup = 0x0007,
		CsidlCommonStartup = 0x0018
	}
}
