/*
 * Finds programs that start with Windows and lets the user switch them off and on again. Load
 * rebuilds the shared grouped list from autorun registry keys and the two startup folders, then
 * adds entries from an XML file as disabled items. Disabling writes an entry to that XML file and
 * then deletes its registry value or shortcut. Enabling removes the entry from the file and
 * recreates it. The path to the XML file is given once in the constructor and used for every read
 * and write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Common;
using Common.VirtualMachine;
using Microsoft.Win32;
using SearchHelper.StartupManager.WindowsTasks;
using SearchHelper.StartupManager.WindowsTasks.Version1;
using IExecAction = SearchHelper.StartupManager.WindowsTasks.Version2.IExecAction;
using ITaskTrigger = SearchHelper.StartupManager.WindowsTasks.Version1.ITaskTrigger;
using TaskTrigger = SearchHelper.StartupManager.WindowsTasks.Version1.TaskTrigger;
using TaskTriggerType = SearchHelper.StartupManager.WindowsTasks.Version1.TaskTriggerType;
using Version2 = SearchHelper.StartupManager.WindowsTasks.Version2;
using System.Security;
using System.Security.AccessControl;
using System.ServiceProcess;

namespace SearchHelper.StartupManager
{
	public class StartupManager : INotifyPropertyChanged
	{
		/// <summary>
		/// The XML file at this path holds the entries that have been disabled; Load, Store and
		/// Restore all read or rewrite it.
		/// </summary>
		public StartupManager(string pathToXml)
		{
			this._pathToXml = pathToXml;
		}

		/// <summary>
		/// Each group holds every entry that shares one FilePath. The list is cleared and refilled
		/// by Load, and the enable and disable calls change the items in it.
		/// </summary>
		public ObservableList<StartupGroupedElement> Elements
		{
			get
			{
				return this._elements;
			}
		}

		/// <summary>
		/// Each entry is marked enabled before its restore is tried, and the result of the restore
		/// is not checked. A failed restore still leaves the entry shown as enabled.
		/// </summary>
		public void EnableElement(StartupGroupedElement element)
		{
			foreach (StartupElement elem in element.Elements)
			{
				elem.IsEnabled = true;

				this.RestoreDisabledElement(elem);
			}

			// The group is signalled only once, after all of its entries have changed.
			element.SignalIsEnabledChanged();
		}

		/// <summary>
		/// The XML entry is written before the live registry value or shortcut is deleted. A failed
		/// store leaves the startup item in place and sets the entry back to enabled, so the
		/// program is never removed without a saved copy.
		/// </summary>
		public void DisableElement(StartupGroupedElement element)
		{
			foreach (StartupElement elem in element.Elements)
			{
				elem.IsEnabled = false;

				if (this.StoreDisabledElement(elem))
				{
					RemoveStartupElement(elem);
				}
				else
				{
					elem.IsEnabled = true;
				}
			}

			element.SignalIsEnabledChanged();
		}

		public void ToggleElementEnable(StartupGroupedElement element)
		{
			// Disabling needs nothing else. Enabling first sends a custom command to the scheduler
			// service named in the resources.
			if (element.IsEnabled)
			{
				this.DisableElement(element);
			}
			else
			{
				try
				{
					using (var service = new ServiceController(SearchHelperResources.schedulerServiceName))
					{
						// Errors from this command are swallowed, so enabling goes ahead even if
						// the service is missing or refuses the command.
						service.ExecuteCommand(151);
					}
				}
				catch
				{
					//ignored
				}
				this.EnableElement(element);
			}
		}

		/// <summary>
		/// The removal works in two ways. For a registry entry it deletes the value named by Value
		/// from that entry's key. For a folder entry it deletes the file at SectionString joined
		/// with Value. Every failure is ignored.
		/// </summary>
		private static void RemoveStartupElement(StartupElement elementToRemove)
		{
			if (elementToRemove == null)
			{
				return;
			}

			if (elementToRemove.IsRegistryElement)
			{
				RegistryKey key = elementToRemove.GetKey();

				try
				{
					if (key != null)
					{
						// The value is deleted only if it is still present, so removing it a
						// second time does nothing.
						if (Array.Exists(key.GetValueNames(), x => x == elementToRemove.Value))
						{
							key.DeleteValue(elementToRemove.Value);
						}
					}
				}
				catch (Exception)
				{
					// ignored
				}
				finally
				{
					// The key from GetKey is closed here whether or not the delete worked.
					if (key != null)
					{
						key.Close();
					}
				}
			}
			else
			{
				// For folder entries SectionString is the startup folder and Value is the shortcut
				// file name, matching what AddStartupFolder stores.
				string pathInFolder = Path.Combine(elementToRemove.SectionString, elementToRemove.Value);
				try
				{
					if (File.Exists(pathInFolder))
					{
						File.Delete(pathInFolder);
					}
				}
				catch (Exception)
				{
					//ignored
				}
			}
		}

		/// <summary>
		/// The live items have to load first. LoadSavedItems compares each saved entry against them
		/// to decide whether to drop it from the file.
		/// </summary>
		public void Load(bool loadSaved = true)
		{
			this._elements.Clear();

			this.LoadRegisteredStartup();

			if (loadSaved)
			{
				this.LoadSavedItems();
			}
		}

		/// <summary>
		/// Builds entries from scheduled tasks that have logon, boot or session-change triggers.
		/// The V2 path is used when the scheduler supports it; otherwise the older V1 API is read.
		/// Each matching trigger adds its own entry, so a task with two such triggers shows up
		/// twice in one group.
		/// </summary>
		private void LoadWindowsTasks()
		{
			var scheduler = new WindowsTaskScheduler();

			if (scheduler.UseV2)
			{
				List<Version2.IRegisteredTask> tasks = scheduler.GetTasksV2();

				for (int i = 0; i < tasks.Count; i++)
				{
					Version2.IRegisteredTask task = tasks[i];

					// The trigger indices run from 1 to Count inclusive.
					for (int j = 1; j <= task.Definition.Triggers.Count; j++)
					{
						Version2.ITrigger trigger = task.Definition.Triggers[j];
						if (trigger.Type == Version2.TaskTriggerType.Logon
							|| trigger.Type == Version2.TaskTriggerType.Boot
							|| trigger.Type == Version2.TaskTriggerType.SessionStateChange)
						{
							var app = "";
							string arguments = null;
							// If a task has more than one execute action, the path and arguments
							// of the last one are kept.
							foreach (object action in task.Definition.Actions)
							{
								var taskAction = (Version2.IAction)action;
								if (taskAction.Type == Version2.TaskActionType.Execute)
								{
									var executeAction = (IExecAction)taskAction;
									app = executeAction.Path;
									arguments = executeAction.Arguments;
								}
							}
							// The folder is the task path up to its last separator, and it is put
							// after the scheduled-tasks prefix.
							int lastSlash = task.Path.LastIndexOf(Path.DirectorySeparatorChar);
							string folderPath = task.Path.Substring(0, lastSlash);

							StartupElement element = new StartupElement
							{
								SectionString = SearchHelperResources.scheduledTasksPath + folderPath,
								FilePath = app,
								Value = task.Name,
								Arguments = arguments,
								IsEnabled = task.Enabled && trigger.Enabled,
								Icon = IconHelper.GetIcon(StartupManager.GetNormalFilePath(app), true, IconSize.Large)
							};

							this.AddElement(element);
						}
					}
				}
				return;
			}

			List<ITask> tasksV1 = scheduler.GetTasksV1();

			for (int i = 0; i < tasksV1.Count; i++)
			{
				ITask task = tasksV1[i];
				ushort count = task.GetTriggerCount();

				for (ushort j = 0; j < count; j++)
				{
					ITaskTrigger trigger = task.GetTrigger(j);
					TaskTrigger execTrigger = trigger.GetTrigger();
					// Only logon and system-start triggers count here. V1 entries are always shown
					// as enabled and carry no arguments.
					if (execTrigger.Type == TaskTriggerType.OnLogon
						|| execTrigger.Type == TaskTriggerType.OnSystemStart)
					{
						string taskPath = WindowsTaskScheduler.GetTaskPath(task);
						int lastSlash = taskPath.LastIndexOf(Path.DirectorySeparatorChar);

						string folderPath = taskPath.Substring(0, lastSlash);
						string taskName = taskPath.Substring(lastSlash + 1);
						string applicationPath = task.GetApplicationName();

						StartupElement element = new StartupElement
						{
							SectionString = folderPath,
							FilePath = applicationPath,
							Value = taskName,
							IsEnabled = true,
							Icon = IconHelper.GetIcon(StartupManager.GetNormalFilePath(applicationPath), true, IconSize.Large)
						};

						this.AddElement(element);
					}
				}
			}
		}

		/// <summary>
		/// Each saved entry that is now back among the live items is removed from the file. Every
		/// other saved entry is shown as a disabled item with its own icon.
		/// </summary>
		private void LoadSavedItems()
		{
			var startupItemsXmlFile = this.OpenStartupXmlFile() ?? new StartupXmlFile();

			var _elementsToRemove = new List<StartupElement>();

			foreach (StartupElement elem in startupItemsXmlFile.Elements)
			{
				try
				{
					// Any exception while checking or building an entry also marks that saved
					// entry for removal.
					if (this.StartupItemExists(elem))
					{
						_elementsToRemove.Add(elem);
					}
					else
					{
						var item = new StartupElement
						{
							SectionString = elem.SectionString,
							FilePath = elem.FilePath,
							Value = elem.Value,
							Arguments = elem.Arguments,
							IsEnabled = false,
							Icon = IconHelper.GetIcon(StartupManager.GetNormalFilePath(elem.FilePath), true, IconSize.Large)
						};

						this.AddElement(item);
					}
				}
				catch
				{
					_elementsToRemove.Add(elem);
				}
			}

			try
			{
				// The file is rewritten after each removal. If one write fails, the entries after
				// it are not removed.
				foreach (StartupElement elem in _elementsToRemove)
				{
					startupItemsXmlFile.Elements.Remove(elem);
					startupItemsXmlFile.ToXmlFile(this._pathToXml);
				}
			}
			catch
			{
				//ignored
			}
		}

		/// <summary>
		/// Entries are grouped by exact, case-sensitive FilePath, so paths that differ only in case
		/// make separate groups.
		/// </summary>
		private void AddElement(StartupElement element)
		{
			var groupedElement = this._elements.Find(el => el.FilePath == element.FilePath);
			if (groupedElement == null)
			{
				groupedElement = new StartupGroupedElement();

				_elements.Add(groupedElement);
			}

			// A trailing shortcut extension is cut off Value, by four characters, before it is
			// checked against the forbidden list. A match locks the whole group so it can't be
			// toggled.
			if (VirtualMachineRestrictionsBase.Current.AutorunManagerForbiddenApplications.Contains(
						element.Value.EndsWith(AppFilesResources.LNK,
							StringComparison.CurrentCultureIgnoreCase)
							? element.Value.Remove(element.Value.Length - 4)
							: element.Value))
			{
				groupedElement.ChangingEnabled = false;
			}

			groupedElement.Elements.Add(element);
		}

		/// <summary>
		/// Compares FilePath, Arguments and SectionString without regard to case, and ignores
		/// Value. A null in any of these fields throws, and LoadSavedItems catches that.
		/// </summary>
		private bool StartupItemExists(StartupElement elem)
		{
			return this.Elements.Exists(sge => sge.Elements.Exists(element => elem.FilePath.ToLower() == element.FilePath.ToLower() && elem.Arguments.ToLower() == element.Arguments.ToLower() && elem.SectionString.ToLower() == element.SectionString.ToLower()));
		}

		private void LoadRegisteredStartup()
		{
			this.LoadRegistryAutoRun();
			// The per-user startup folder and the all-users startup folder are both scanned.
			this.AddStartupFolder((int)WindowsStartupPaths.CsidlStartup);
			this.AddStartupFolder((int)WindowsStartupPaths.CsidlCommonStartup);
		}

		private void LoadRegistryAutoRun()
		{
			try
			{
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryAutoRunHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryOncerunHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryPoliciesHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryWindowsUserinitHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryWindowsHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryExplorerRunHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryExplorerRunOnceHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryPoliciesRunOnceHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryOncerunHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryPoliciesHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryWindowsUserinitHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryWindowsHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryExplorerRunHKLM));

				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryExplorerRunOnceHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryPoliciesRunOnceHKLM));
				this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryAutoRunHKLM));

				// The Wow6432 keys are only read on 64-bit Windows.
				if (HelpfulClass.IsWinX64)
				{
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryAutoRunHKLMWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryOncerunHKLMWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryPoliciesHKLMWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryWindowsHKLMWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryExplorerRunHKLMWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryExplorerRunOnceHKLMWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryPoliciesRunOnceHKLMWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.LocalMachine, StartupManagerResources.registryRunOnceHKCUWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryAutoRunHKCUWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryOncerunHKCUWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryPoliciesHKCUWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryWindowsHKCUWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryExplorerRunHKCUWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryExplorerRunOnceHKCUWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryPoliciesRunOnceHKCUWow6432));
					this.LoadRegistryAutoRun(OpenAutoRunKey(Registry.CurrentUser, StartupManagerResources.registryRunOnceHKCUWow6432));
				}
			}
			catch (SecurityException)
			{
				//ignored
			}
		}

		/// <summary>
		/// The key is opened with full control, so only keys the current user is allowed to change
		/// are listed; a key the user can't change yields null.
		/// </summary>
		private static RegistryKey OpenAutoRunKey(RegistryKey hive, string path)
		{
			try
			{
				return hive.OpenSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
			}
			catch (SecurityException)
			{
				return null; // a key this user may not change is not listed; the others still are
			}
		}

		/// <summary>
		/// Each non-empty value is split into a path and arguments. Values that can't be split are
		/// skipped. The key is always closed, and any exception drops the rest of that key's
		/// values.
		/// </summary>
		private void LoadRegistryAutoRun(RegistryKey regKey)
		{
			try
			{
				if (regKey != null)
				{
					if (regKey.ValueCount > 0)
					{
						string[] names = regKey.GetValueNames();
						foreach (string name in names)
						{
							string value = regKey.GetValue(name).ToString();
							if (!string.IsNullOrEmpty(value))
							{
								string path, args;
								if (HelpfulClass.GetPathAndArgs(value, out path, out args))
								{
									// SectionString gets the full key name, hive included, and
									// Value gets the value name. RemoveStartupElement relies on
									// this to delete the value later.
									var element = new StartupElement
									{
										SectionString = regKey.Name,
										FilePath = path,
										Value = name,
										Arguments = args,
										IsEnabled = true,
										Icon = IconHelper.GetIcon(
											StartupManager.GetNormalFilePath(path),
											true, IconSize.Large)
									};
									this.AddElement(element);
								}
							}
						}
					}
				}
			}
			catch
			{
				//ignored
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}
		}

		/// <summary>
		/// Only shortcut files whose target can be read become entries. Other files and subfolders
		/// are left out, and any exception stops the scan of that folder.
		/// </summary>
		private void AddStartupFolder(int CSIDL)
		{
			string path = HelpfulClass.GetSpecialFolderPath(CSIDL);
			string target;
			string args;
			try
			{
				if (!string.IsNullOrEmpty(path))
				{
					if (Directory.Exists(path))
					{
						string[] files = Directory.GetFiles(path);
						foreach (string file in files)
						{
							string fileName = Path.GetFileName(file);
							if (string.Equals(Path.GetExtension(file), AppFilesResources.LNK, StringComparison.OrdinalIgnoreCase))
							{
								if (HelpfulClass.ReadShortcut(file, out target, out args))
								{
									var element = new StartupElement
									{
										SectionString = path,
										Value = fileName,
										FilePath = target,
										Arguments = args,
										IsEnabled = true,
										Icon = IconHelper.GetIcon(StartupManager.GetNormalFilePath(target), true, IconSize.Large)
									};

									this.AddElement(element);
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				//ignored
			}
		}

		/// <summary>
		/// The marker from AppFilesResources.EXE is located at its last occurrence. The path is
		/// then cut at the first double quote at or after that point. If there is no marker or no
		/// closing quote, the trimmed input is returned.
		/// </summary>
		public static string GetNormalFilePath(string path)
		{
			int pos = path.LastIndexOf(AppFilesResources.EXE);
			if (pos < 0)
			{
				return path.Trim();
			}

			int startPos = path.IndexOf(HelpfulClass.DoubleQuotesString, pos);
			if (startPos < 0)
			{
				return path.Trim();
			}

			// This searches backward from the marker for an opening quote. With quotes at index 0
			// and 15, the result is Substring(1, 15 - 0 - 1), which is the 14 characters between
			// them. With no opening quote, the text before the closing quote is returned.
			int rpos = path.LastIndexOf(HelpfulClass.DoubleQuotesString, pos);
			if (rpos >= 0)
			{
				return path.Substring(rpos + 1, startPos - rpos - 1).Trim();
			}

			return path.Substring(0, startPos).Trim();
		}

		private StartupXmlFile OpenStartupXmlFile()
		{
			return XmlParser<StartupXmlFile>.TryFromXmlFile(this._pathToXml);
		}

		/// <summary>
		/// Stores disabled element in xml
		/// </summary>
		public bool StoreDisabledElement(StartupElement elementToStore)
		{
			try
			{
				// Entries whose Section is Default are never stored, and for them the method
				// returns false.
				if (elementToStore == null ||
					elementToStore.Section == StartupSection.Default)
				{
					return false;
				}

				StartupXmlFile startupItemsXmlFile = this.OpenStartupXmlFile() ?? new StartupXmlFile();

				// The entry is appended and the whole file is rewritten. Only after that is
				// elementToStore.Remove() called. The method returns true only if every step
				// succeeds.
				startupItemsXmlFile.Elements.Add(elementToStore);
				startupItemsXmlFile.ToXmlFile(this._pathToXml);

				elementToStore.Remove();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Restores disabled element from xml
		/// </summary>
		public bool RestoreDisabledElement(StartupElement elementToRestore)
		{
			StartupXmlFile startupItemsXmlFile;
			try
			{
				// Default-section entries can't be restored either.
				if (elementToRestore == null ||
					elementToRestore.Section == StartupSection.Default)
				{
					return false;
				}

				startupItemsXmlFile = this.OpenStartupXmlFile();
				// Every saved entry whose Section, Value, Arguments and FilePath match exactly is
				// removed, so duplicates disappear together.
				startupItemsXmlFile.Elements.RemoveAll(x => x.Section == elementToRestore.Section &&
								 x.Value == elementToRestore.Value &&
								 x.Arguments == elementToRestore.Arguments &&
								 x.FilePath == elementToRestore.FilePath);

				startupItemsXmlFile.ToXmlFile(this._pathToXml);

				// The live item is recreated only after the file has been rewritten. Any
				// exception, including from the file, returns false.
				elementToRestore.Create();

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// PropertyChanged is raised for the given name only when there is a handler.
		/// </summary>
		private void SignalPropertyChanged(String propName)
		{
			if (this.PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private readonly ObservableList<StartupGroupedElement> _elements = new ObservableList<StartupGroupedElement>();
		private string _pathToXml;
	}
}
