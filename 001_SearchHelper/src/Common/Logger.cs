using System;
using System.Diagnostics;

namespace Common
{
	/// <summary>
	/// Writes the cleaner's log lines through System.Diagnostics.Trace.
	/// </summary>
	public static class Logger
	{
		public static void Log(string message)
		{
			Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message));
		}
	}
}
