// Interop declarations of the Windows Task Scheduler 1.0 (mstask.h); Windows only.
using System;
using System.Runtime.InteropServices;

namespace SearchHelper.StartupManager.WindowsTasks.Version1
{
	/// <summary>CLSID_CTaskScheduler.</summary>
	[ComImport, Guid("148BD52A-A2AB-11CE-B11F-00AA00530503")]
	public class CTaskScheduler
	{
	}

	/// <summary>TASK_TRIGGER_TYPE (only the members used).</summary>
	public enum TaskTriggerType
	{
		OnSystemStart = 6,
		OnLogon = 7
	}

	/// <summary>TASK_TRIGGER: the fields up to TriggerType (named Type here); Size keeps the whole 48 bytes the callee writes.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	public struct TaskTrigger
	{
		public ushort cbTriggerSize;
		public ushort Reserved1;
		public ushort wBeginYear;
		public ushort wBeginMonth;
		public ushort wBeginDay;
		public ushort wEndYear;
		public ushort wEndMonth;
		public ushort wEndDay;
		public ushort wStartHour;
		public ushort wStartMinute;
		public uint MinutesDuration;
		public uint MinutesInterval;
		public uint rgFlags;
		public TaskTriggerType Type;
	}

	[ComImport, Guid("148BD527-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ITaskScheduler
	{
		void SetTargetComputer([MarshalAs(UnmanagedType.LPWStr)] string pwszComputer);

		[return: MarshalAs(UnmanagedType.LPWStr)]
		string GetTargetComputer();

		IEnumWorkItems Enum();

		[return: MarshalAs(UnmanagedType.IUnknown)]
		object Activate([MarshalAs(UnmanagedType.LPWStr)] string pwszName, [In] ref Guid riid);
	}

	[ComImport, Guid("148BD528-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumWorkItems
	{
		/// <summary>rgpwszNames: a CoTaskMem array of CoTaskMem LPWSTR names.</summary>
		[PreserveSig]
		int Next(uint celt, out IntPtr rgpwszNames, out uint pceltFetched);
	}

	[ComImport, Guid("148BD52B-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ITaskTrigger
	{
		void SetTrigger([In] ref TaskTrigger pTrigger);

		TaskTrigger GetTrigger();
	}

	/// <summary>ITask with the IScheduledWorkItem slots before it, up to GetApplicationName.</summary>
	[ComImport, Guid("148BD524-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ITask
	{
		// IScheduledWorkItem
		ITaskTrigger CreateTrigger(out ushort piNewTrigger);

		void DeleteTrigger(ushort iTrigger);

		ushort GetTriggerCount();

		ITaskTrigger GetTrigger(ushort iTrigger);

		[return: MarshalAs(UnmanagedType.LPWStr)]
		string GetTriggerString(ushort iTrigger);

		void GetRunTimes(IntPtr pstBegin, IntPtr pstEnd, ref ushort pCount, out IntPtr rgstTaskTimes);

		void GetNextRunTime(IntPtr pstNextRun);

		void SetIdleWait(ushort wIdleMinutes, ushort wDeadlineMinutes);

		void GetIdleWait(out ushort pwIdleMinutes, out ushort pwDeadlineMinutes);

		void Run();

		void Terminate();

		void EditWorkItem(IntPtr hParent, uint dwReserved);

		void GetMostRecentRunTime(IntPtr pstLastRun);

		int GetStatus();

		uint GetExitCode();

		void SetComment([MarshalAs(UnmanagedType.LPWStr)] string pwszComment);

		[return: MarshalAs(UnmanagedType.LPWStr)]
		string GetComment();

		void SetCreator([MarshalAs(UnmanagedType.LPWStr)] string pwszCreator);

		[return: MarshalAs(UnmanagedType.LPWStr)]
		string GetCreator();

		void SetWorkItemData(ushort cBytes, IntPtr rgbData);

		void GetWorkItemData(out ushort pcBytes, out IntPtr ppBytes);

		void SetErrorRetryCount(ushort wRetryCount);

		ushort GetErrorRetryCount();

		void SetErrorRetryInterval(ushort wRetryInterval);

		ushort GetErrorRetryInterval();

		void SetFlags(uint dwFlags);

		uint GetFlags();

		void SetAccountInformation([MarshalAs(UnmanagedType.LPWStr)] string pwszAccountName, [MarshalAs(UnmanagedType.LPWStr)] string pwszPassword);

		[return: MarshalAs(UnmanagedType.LPWStr)]
		string GetAccountInformation();

		// ITask
		void SetApplicationName([MarshalAs(UnmanagedType.LPWStr)] string pwszApplicationName);

		[return: MarshalAs(UnmanagedType.LPWStr)]
		string GetApplicationName();
	}
}
