// Reads the tasks of the Windows Task Scheduler (2.0 when it can be used, else 1.0) through its COM interfaces; Windows only.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SearchHelper.StartupManager.WindowsTasks
{
	public class WindowsTaskScheduler
	{
		/// <summary>TASK_ENUM_HIDDEN.</summary>
		private const int TaskEnumHidden = 1;

		private readonly Version2.ITaskService _service;

		public WindowsTaskScheduler()
		{
			try
			{
				var service = (Version2.ITaskService)new Version2.TaskScheduler();
				service.Connect(null, null, null, null);
				this._service = service;
			}
			catch (Exception)
			{
				this._service = null;
			}
		}

		/// <summary>True when the Task Scheduler 2.0 service was created and connected.</summary>
		public bool UseV2
		{
			get
			{
				return this._service != null;
			}
		}

		/// <summary>The tasks of every folder from the root, hidden ones included.</summary>
		public List<Version2.IRegisteredTask> GetTasksV2()
		{
			var tasks = new List<Version2.IRegisteredTask>();
			AddTasks(this._service.GetFolder("\\"), tasks);
			return tasks;
		}

		public List<Version1.ITask> GetTasksV1()
		{
			var tasks = new List<Version1.ITask>();
			var scheduler = (Version1.ITaskScheduler)new Version1.CTaskScheduler();
			Version1.IEnumWorkItems workItems = scheduler.Enum();
			Guid taskIid = typeof(Version1.ITask).GUID;
			IntPtr names;
			uint fetched;

			while (workItems.Next(1, out names, out fetched) == 0 && fetched == 1)
			{
				IntPtr name = Marshal.ReadIntPtr(names);
				string taskName = Marshal.PtrToStringUni(name);
				Marshal.FreeCoTaskMem(name);
				Marshal.FreeCoTaskMem(names);

				tasks.Add((Version1.ITask)scheduler.Activate(taskName, ref taskIid));
			}

			return tasks;
		}

		/// <summary>The task's .job file.</summary>
		public static string GetTaskPath(Version1.ITask task)
		{
			string path;
			((IPersistFile)task).GetCurFile(out path);
			return path;
		}

		private static void AddTasks(Version2.ITaskFolder folder, List<Version2.IRegisteredTask> tasks)
		{
			Version2.IRegisteredTaskCollection folderTasks = folder.GetTasks(TaskEnumHidden);
			for (int i = 1; i <= folderTasks.Count; i++)
			{
				tasks.Add(folderTasks[i]);
			}

			Version2.ITaskFolderCollection subFolders = folder.GetFolders(0);
			for (int i = 1; i <= subFolders.Count; i++)
			{
				AddTasks(subFolders[i], tasks);
			}
		}
	}
}
