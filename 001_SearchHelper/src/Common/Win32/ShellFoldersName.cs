namespace Common.Win32
{
	public static class ShellFoldersName
	{
		/// <summary>rundll32.exe relative to the Program Files folder (both on the system drive).</summary>
		public const string Rundll32 = @"..\Windows\System32\rundll32.exe";

		/// <summary>rundll32's arguments that clear Internet Explorer's browsing history (1 = history).</summary>
		public const string ClearDestinationsList = "InetCpl.cpl,ClearMyTracksByProcess 1";
	}
}
