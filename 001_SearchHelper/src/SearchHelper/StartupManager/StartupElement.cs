using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using Common;
using Microsoft.Win32;

namespace SearchHelper.StartupManager
{
	public enum StartupSection
	{
		/// <summary>
		/// No known startup place.
		/// </summary>
		Default,
		LocalMachine,
		CurrentUser,
		StartupFolder,
		CommonStartupFolder
	}

	/// <summary>
	/// One startup entry: a registry value or a shortcut in a startup folder.
	/// </summary>
	[Serializable]
	public class StartupElement
	{
		/// <summary>
		/// The registry key's name ("HKEY_...\...") or the startup folder.
		/// </summary>
		public string SectionString { get; set; }

		/// <summary>
		/// The value's name or the shortcut's file name.
		/// </summary>
		public string Value { get; set; }

		public string FilePath { get; set; }

		public string Arguments { get; set; }

		public bool IsEnabled { get; set; }

		[XmlIgnore]
		public Icon Icon { get; set; }

		[XmlIgnore]
		public StartupSection Section
		{
			get
			{
				if (IsRegistryElement)
				{
					string baseKey, subKey;
					HelpfulClass.SplitKeyPath(SectionString, out baseKey, out subKey);
					if (!Array.Exists(StartupManagerResources.AllKeys, key => string.Equals(key, subKey, StringComparison.OrdinalIgnoreCase)))
					{
						return StartupSection.Default;
					}
					return baseKey == "HKEY_LOCAL_MACHINE" ? StartupSection.LocalMachine
						: baseKey == "HKEY_CURRENT_USER" ? StartupSection.CurrentUser
						: StartupSection.Default;
				}
				if (string.IsNullOrEmpty(SectionString))
				{
					return StartupSection.Default;
				}
				if (SectionString == HelpfulClass.GetSpecialFolderPath((int)WindowsStartupPaths.CsidlStartup))
				{
					return StartupSection.StartupFolder;
				}
				if (SectionString == HelpfulClass.GetSpecialFolderPath((int)WindowsStartupPaths.CsidlCommonStartup))
				{
					return StartupSection.CommonStartupFolder;
				}
				return StartupSection.Default;
			}
		}

		[XmlIgnore]
		public bool IsRegistryElement
		{
			get { return SectionString != null && SectionString.StartsWith("HKEY_", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// The section's registry key, writable; null when it is missing or denied.
		/// </summary>
		public RegistryKey GetKey()
		{
			string baseKey, subKey;
			HelpfulClass.SplitKeyPath(SectionString, out baseKey, out subKey);
			return HelpfulClass.OpenRegKey(baseKey, subKey);
		}

		/// <summary>
		/// Deletes the registry value or the shortcut.
		/// </summary>
		public void Remove()
		{
			if (IsRegistryElement)
			{
				using (RegistryKey key = GetKey())
				{
					if (key != null)
					{
						key.DeleteValue(Value, false);
					}
				}
			}
			else
			{
				File.Delete(Path.Combine(SectionString, Value));
			}
		}

		/// <summary>
		/// Writes the entry back: the value as the quoted file and its arguments, or the shortcut.
		/// </summary>
		public void Create()
		{
			if (IsRegistryElement)
			{
				using (RegistryKey key = GetKey())
				{
					if (key != null)
					{
						string commandLine = HelpfulClass.DoubleQuotesString + FilePath + HelpfulClass.DoubleQuotesString;
						key.SetValue(Value, string.IsNullOrEmpty(Arguments) ? commandLine : commandLine + " " + Arguments);
					}
				}
			}
			else
			{
				HelpfulClass.WriteShortcut(Path.Combine(SectionString, Value), FilePath, Arguments);
			}
		}
	}

	/// <summary>
	/// The startup entries of one file.
	/// </summary>
	public class StartupGroupedElement : INotifyPropertyChanged
	{
		private readonly List<StartupElement> _elements = new List<StartupElement>();
		private bool _changingEnabled = true;

		public List<StartupElement> Elements
		{
			get { return _elements; }
		}

		public string FilePath
		{
			get { return _elements.Count > 0 ? _elements[0].FilePath : null; }
		}

		public bool IsEnabled
		{
			get { return _elements.Exists(element => element.IsEnabled); }
		}

		/// <summary>
		/// False for an entry that must stay as it is.
		/// </summary>
		public bool ChangingEnabled
		{
			get { return _changingEnabled; }
			set { _changingEnabled = value; }
		}

		public void SignalIsEnabledChanged()
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("IsEnabled"));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}

	/// <summary>
	/// The disabled startup entries, kept to be enabled again.
	/// </summary>
	public class StartupXmlFile : XmlParser<StartupXmlFile>
	{
		private List<StartupElement> _elements = new List<StartupElement>();

		public List<StartupElement> Elements
		{
			get { return _elements; }
			set { _elements = value; }
		}
	}
}
