// Interop declarations of the Windows Task Scheduler 2.0 (taskschd.h, dual interfaces); Windows only.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SearchHelper.StartupManager.WindowsTasks.Version2
{
	/// <summary>CLSID_TaskScheduler ("Schedule.Service").</summary>
	[ComImport, Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")]
	public class TaskScheduler
	{
	}

	/// <summary>TASK_TRIGGER_TYPE2 (only the members used).</summary>
	public enum TaskTriggerType
	{
		Boot = 8,
		Logon = 9,
		SessionStateChange = 11
	}

	/// <summary>TASK_ACTION_TYPE (only the member used).</summary>
	public enum TaskActionType
	{
		Execute = 0
	}

	[ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITaskService
	{
		ITaskFolder GetFolder([MarshalAs(UnmanagedType.BStr)] string path);

		[return: MarshalAs(UnmanagedType.Interface)]
		object GetRunningTasks(int flags);

		ITaskDefinition NewTask(uint flags);

		void Connect(
			[In, Optional, MarshalAs(UnmanagedType.Struct)] object serverName,
			[In, Optional, MarshalAs(UnmanagedType.Struct)] object user,
			[In, Optional, MarshalAs(UnmanagedType.Struct)] object domain,
			[In, Optional, MarshalAs(UnmanagedType.Struct)] object password);
	}

	[ComImport, Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITaskFolder
	{
		string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }

		string Path { [return: MarshalAs(UnmanagedType.BStr)] get; }

		ITaskFolder GetFolder([MarshalAs(UnmanagedType.BStr)] string path);

		ITaskFolderCollection GetFolders(int flags);

		ITaskFolder CreateFolder([MarshalAs(UnmanagedType.BStr)] string subFolderName, [In, Optional, MarshalAs(UnmanagedType.Struct)] object sddl);

		void DeleteFolder([MarshalAs(UnmanagedType.BStr)] string subFolderName, int flags);

		IRegisteredTask GetTask([MarshalAs(UnmanagedType.BStr)] string path);

		IRegisteredTaskCollection GetTasks(int flags);
	}

	[ComImport, Guid("79184A66-8664-423F-97F1-637356A5D812"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITaskFolderCollection
	{
		int Count { get; }

		/// <summary>1-based.</summary>
		ITaskFolder this[[MarshalAs(UnmanagedType.Struct)] object index] { get; }
	}

	[ComImport, Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IRegisteredTask
	{
		string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }

		string Path { [return: MarshalAs(UnmanagedType.BStr)] get; }

		/// <summary>TASK_STATE.</summary>
		int State { get; }

		bool Enabled { [return: MarshalAs(UnmanagedType.VariantBool)] get; [param: MarshalAs(UnmanagedType.VariantBool)] set; }

		[return: MarshalAs(UnmanagedType.Interface)]
		object Run([MarshalAs(UnmanagedType.Struct)] object parameters);

		[return: MarshalAs(UnmanagedType.Interface)]
		object RunEx([MarshalAs(UnmanagedType.Struct)] object parameters, int flags, int sessionID, [MarshalAs(UnmanagedType.BStr)] string user);

		[return: MarshalAs(UnmanagedType.Interface)]
		object GetInstances(int flags);

		DateTime LastRunTime { get; }

		int LastTaskResult { get; }

		int NumberOfMissedRuns { get; }

		DateTime NextRunTime { get; }

		ITaskDefinition Definition { get; }
	}

	[ComImport, Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IRegisteredTaskCollection
	{
		int Count { get; }

		/// <summary>1-based.</summary>
		IRegisteredTask this[[MarshalAs(UnmanagedType.Struct)] object index] { get; }
	}

	[ComImport, Guid("F5BC8FC5-536D-4F77-B852-FBC1356FDEB6"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITaskDefinition
	{
		/// <summary>IRegistrationInfo.</summary>
		object RegistrationInfo { [return: MarshalAs(UnmanagedType.Interface)] get; [param: MarshalAs(UnmanagedType.Interface)] set; }

		ITriggerCollection Triggers { get; set; }

		/// <summary>ITaskSettings.</summary>
		object Settings { [return: MarshalAs(UnmanagedType.Interface)] get; [param: MarshalAs(UnmanagedType.Interface)] set; }

		string Data { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

		/// <summary>IPrincipal.</summary>
		object Principal { [return: MarshalAs(UnmanagedType.Interface)] get; [param: MarshalAs(UnmanagedType.Interface)] set; }

		IActionCollection Actions { get; }
	}

	[ComImport, Guid("85DF5081-1B24-4F32-878A-D9D14DF4CB77"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITriggerCollection
	{
		int Count { get; }

		/// <summary>1-based.</summary>
		ITrigger this[int index] { get; }
	}

	[ComImport, Guid("09941815-EA89-4B5B-89E0-2A773801FAC3"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITrigger
	{
		TaskTriggerType Type { get; }

		string Id { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

		/// <summary>IRepetitionPattern.</summary>
		object Repetition { [return: MarshalAs(UnmanagedType.Interface)] get; [param: MarshalAs(UnmanagedType.Interface)] set; }

		string ExecutionTimeLimit { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

		string StartBoundary { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

		string EndBoundary { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

		bool Enabled { [return: MarshalAs(UnmanagedType.VariantBool)] get; }
	}

	[ComImport, Guid("02820E19-7B98-4ED2-B2E8-FDCCCEFF619B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IActionCollection
	{
		int Count { get; }

		IAction this[int index] { get; }

		/// <summary>_NewEnum: IEnumVARIANT seen as IEnumerator (foreach).</summary>
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		IEnumerator GetEnumerator();
	}

	[ComImport, Guid("BAE54997-48B1-4CBE-9965-D6BE263EBEA4"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IAction
	{
		string Id { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

		TaskActionType Type { get; }
	}

	/// <summary>IExecAction with the IAction slots before it.</summary>
	[ComImport, Guid("4C3D624D-FD6B-49A3-B9B7-09CB3CD3F047"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IExecAction
	{
		// IAction
		string Id { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

		TaskActionType Type { get; }

		// IExecAction
		string Path { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

		string Arguments { [return: MarshalAs(UnmanagedType.BStr)] get; }
	}
}
