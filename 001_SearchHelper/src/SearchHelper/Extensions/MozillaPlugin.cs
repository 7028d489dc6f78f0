/*
 * Finds add-ons of Gecko-based browsers and old plugin registry entries, adds each one to Results
 * and raises ExtensionFound for it, and later removes the selected ones in Clean. Find clears
 * Results and starts StartSearch on a new thread. StartSearch scans the profile folders, scans the
 * PreviousPlugins registry keys if SearchInRegistry is set, and then signals completion. Each
 * PathN entry in a Profiles.ini is read either as a packed .xpi archive or as an unpacked
 * directory. Both routes fill the name and icon from install.rdf through
 * LoadPluginInfoFromInstallRdf, and icons found inside archives are copied to the temp folder.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using SearchHelper;
using SearchHelper.Extensions;
using System.Threading;
using System.Text.RegularExpressions;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace SearchHelper.Extensions
{
	/// <summary>
	/// Adds nothing to Extension; it only gives results produced by MozillaPluginFinder their own
	/// type.
	/// </summary>
	public class MozillaPlugin : Extension
	{
		public MozillaPlugin() { }
	}

	/// <summary>
	/// This finder class is used to search of addons in all installed browsers, that are based on mozilla / gecko.
	/// The class looks in the profile folder and searches for installed add-ons.
	/// </summary>
	public class MozillaPluginFinder : ExtensionFinder
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MozillaPluginFinder" /> class.
		/// </summary>
		public MozillaPluginFinder()
		{
			// With these defaults only the profile scan runs; FindInRegistry is reached only if a
			// caller sets SearchInRegistry to true before calling Find.
			SearchInProfile = true;
			SearchInRegistry = false;
		}


		/// <summary>
		/// This event is fired when a item is removed
		/// </summary>
		public override event Action<Extension> ExtensionRemoved;

		/// <summary>
		/// This event is fired when a item is found
		/// </summary>
		public override event Action<Extension> ExtensionFound;


		/// <summary>
		/// Gets a value indicating whether  the profiles should be searched
		/// </summary>
		/// <value>
		/// <c> <b>true</b> </c> if [search in profile] is enabled; otherwise, <c> <b>false</b> </c>.
		/// </value>
		public bool SearchInProfile { get; set; }

		/// <summary>
		/// Gets a value indicating whether the windows registry should be searched
		/// </summary>
		/// <value>
		/// <c> <b>true</b> </c> if [search in registry] is enabled; otherwise, <c> <b>false</b> </c>.
		/// </value>
		public bool SearchInRegistry { get; set; }


		/// <summary>
		/// Regex that extracts the Icon Url from install.rdf
		/// </summary>
		static Regex _iconUrlRegex = new Regex(String.Format("([^ /\"=]+={0})([^\" /=+>]+)", Regex.Escape("Icon")), RegexOptions.IgnoreCase);

		/// <summary>
		/// Gets the browser that holds the extensions and whether it is running.
		/// </summary>
		/// <returns></returns>
		public override ExtensionHolder GetHolderProgram()
		{
			ExtensionHolder _holder = new ExtensionHolder();
			_holder.Name = "Firefox";
			_holder.ProcessName = "firefox";

			// IsRunning is set to true only when at least one process with this exact name exists.
			Process[] procs = Process.GetProcessesByName(_holder.ProcessName);
			if (procs.Length > 0) _holder.IsRunning = true;

			return _holder;
		}

		/// <summary>
		/// Starts the search process
		/// </summary>
		public override void Find()
		{
			base.Find();

			// Reset the list of all found plugins
			Results.Clear();

			// Find returns at once; results arrive later through ExtensionFound, and the end of
			// the search through InvokeSearchComplete.
			FinderThread = new Thread(new ThreadStart(StartSearch));
			FinderThread.Start();
		}

		private void StartSearch()
		{
			// Each stage has its own catch, so a failing profile scan still lets the registry scan
			// run and still reaches InvokeSearchComplete.
			if (SearchInProfile)
			{
				try
				{
					FindInProfile();
				}
				catch { }
			}

			if (SearchInRegistry)
			{
				try
				{
					FindInRegistry();
				}
				catch { }
			}

			InvokeSearchComplete();
		}

		private void FindInRegistry()
		{
			try
			{
				// Each loaded hive under HKEY_USERS is checked for both the native and the
				// WOW6432Node key; the per-hive try lets the loop go on past a hive that cannot be
				// read.
				string[] userHives = Registry.Users.GetSubKeyNames();
				foreach (string userHive in userHives)
				{
					try
					{
						using (RegistryKey pluginKey = Registry.Users.OpenSubKey(userHive + "\\SOFTWARE\\Mozilla\\PreviousPlugins"))
							if (pluginKey != null) FindInRegistry(pluginKey, false);

						using (RegistryKey pluginKey = Registry.Users.OpenSubKey(userHive + "\\SOFTWARE\\WOW6432Node\\Mozilla\\PreviousPlugins"))
							if (pluginKey != null) FindInRegistry(pluginKey, true);
					}
					catch { }
				}
			}
			catch { }
			finally
			{
				Registry.Users.Close();
			}

			try
			{
				// The machine-wide keys are read after the per-user ones, and nothing removes
				// duplicates here, so one plugin can be reported more than once.
				using (RegistryKey pluginKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Mozilla\\PreviousPlugins"))
					if (pluginKey != null) FindInRegistry(pluginKey, false);

				using (RegistryKey pluginKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Mozilla\\PreviousPlugins"))
					if (pluginKey != null) FindInRegistry(pluginKey, true);
			}
			catch { }
			finally
			{
				Registry.LocalMachine.Close();
			}
		}


		private void FindInRegistry(RegistryKey registryKey, bool x64)
		{
			string[] paths = registryKey.GetSubKeyNames();

			foreach (string path in paths)
			{
				SleepPause();
				using RegistryKey pluginKey = registryKey.OpenSubKey(path);
				if (pluginKey == null)
					continue;

				// A subkey is reported only if both Description and Path are string values; an
				// empty Description falls back to the subkey's own name.
				string pName = pluginKey.GetValue("Description") as string;
				string pPath = pluginKey.GetValue("Path") as string;

				if (pName != null && pPath != null)
				{
					// RegistryKeys gets the full path of the subkey, and Size adds up each part
					// when Path lists several locations separated by ';'.
					MozillaPlugin plugin = new MozillaPlugin() { Name = String.IsNullOrEmpty(pName) ? path : pName, Path = pPath, Size = Helper.GetSize(pPath), RegistryKeys = new[] { pluginKey.Name } };
					Results.Add(plugin);
					if (ExtensionFound != null)
						ExtensionFound(plugin);
				}
			}
		}

		private void FindInProfile()
		{
			// dotNet does not return the Mozilla Firefox path. It returns the Roaming Path, which is spread all over the app commonly
			string beforeUserName = String.Empty;
			string afterUserName = String.Empty;
			string profile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			// The user name is the last segment of the user profile folder and is used to split
			// the roaming path around it.
			string userName = Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

			string[] parts = profile.Split(Path.DirectorySeparatorChar);

			int i;
			for (i = 0; (i < parts.Length) && !parts[i].Equals(userName, StringComparison.OrdinalIgnoreCase); ++i)
			{
				beforeUserName += parts[i] + Path.DirectorySeparatorChar;
			}
			++i;

			for (; i < parts.Length; ++i)
			{
				afterUserName += parts[i] + Path.DirectorySeparatorChar;
			}

			foreach (string rPath in SpecificPaths.AllUsers)
			{
				// Each SpecificPaths.AllUsers entry takes the place of the user-name segment. Each
				// child of the resulting folder is then checked directly for Profiles.ini.
				DirectoryInfo allUsers = new DirectoryInfo(String.Format("{0}\\{1}\\{2}", beforeUserName, rPath, afterUserName));
				if (!allUsers.Exists)
					continue;

				DirectoryInfo[] userDirs = allUsers.GetDirectories();

				foreach (DirectoryInfo userDir in userDirs)
				{
					SleepPause();
					try
					{
						FindExtensionsInProfile(userDir);
					}
					catch { }
				}
			}
		}

		private void FindExtensionsInProfile(DirectoryInfo profileDir)
		{
			string profilesIni = String.Format("{0}\\Profiles.ini", profileDir.FullName);
			if (!File.Exists(profilesIni))
				return;

			int i = 0;
			string extensionPath = null;
			// Reads Path0, Path1, … from the [Profile] section until a read returns empty. That
			// final empty read still runs the loop body once, but the Exists check below rejects
			// the empty path.
			while (extensionPath != "")
			{
				SleepPause();
				// Trim removes spaces, NULs and backslashes from both ends of the value read from
				// the INI file.
				extensionPath = Helper.GetIniValue(profilesIni, "Profile", string.Format("Path{0}", i++)).Trim(' ', '\0', '\\');

				MozillaPlugin plugin;
				string[] pathParts = extensionPath.Split(new char[] { '\\', '/' });

				// baseName is the text after the last '/' or '\'. A name ending in ".xpi"
				// (case-sensitive) is opened as an archive; any other name is used as the
				// extension id when looking it up in extensions.rdf.
				var baseName = pathParts[pathParts.Length - 1];
				if (baseName.EndsWith(".xpi"))
				{
					plugin = FindExtensionXpi(extensionPath);
				}
				else
				{
					plugin = FindExtensionByDir(profileDir.FullName, baseName, extensionPath);
				}

				if (plugin != null)
				{
					// Path and Size always come from the INI value, replacing whatever the readers
					// set.
					plugin.Path = extensionPath;
					plugin.Size = Helper.GetSize(extensionPath);
					if (!string.IsNullOrEmpty(plugin.Name))
					{
						if (Directory.Exists(extensionPath) || File.Exists(extensionPath))
						{
							// A plugin is added only if it has a name, its path exists, and no
							// earlier result has exactly the same Path string.
							if (!Results.Exists(ext => ext.Path == plugin.Path))
							{
								Results.Add(plugin);
								if (ExtensionFound != null)
									ExtensionFound(plugin);
							}
						}
					}
				}
			}
		}

		private MozillaPlugin FindExtensionXpi(string extensionPath)
		{
			ZipFile zipFile = null;
			try
			{
				// The name starts unset and only install.rdf can fill it. Any exception, such as
				// from a file that is not a zip, returns null, and the finally closes the archive
				// on both paths.
				MozillaPlugin plugin = new MozillaPlugin();
				zipFile = new ZipFile(extensionPath);
				ZipEntry entry = zipFile.GetEntry("install.rdf");
				if (entry != null)
				{
					var inputStream = zipFile.GetInputStream(entry);
					// CloseInput makes disposing the reader also close the entry stream taken from
					// the archive.
					var settings = new XmlReaderSettings() { IgnoreComments = true, ProhibitDtd = false, XmlResolver = null, CloseInput = true };
					using (XmlReader reader = XmlReader.Create(inputStream, settings))
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(reader);
						LoadPluginInfoFromInstallRdf(doc, plugin, extensionPath, zipFile);
					}
				}

				// icon.png at the archive root is copied after any iconURL icon. Both copies use
				// the same temp file name, so this one replaces the other.
				ZipEntry iconEntry = zipFile.GetEntry("icon.png");
				if (iconEntry != null)
					GetIconForPlugin(extensionPath, zipFile, plugin, iconEntry);

				return plugin;
			}
			catch
			{
				return null;
			}
			finally
			{
				if (zipFile != null)
					zipFile.Close();
			}
		}

		private void GetIconForPlugin(string extensionPath, ZipFile zipFile, MozillaPlugin plugin, ZipEntry iconEntry)
		{
			var nakedPath = Path.GetFileNameWithoutExtension(extensionPath);
			// The temp file is named after the archive without its extension, for example
			// "tool.xpi" becomes "%TEMP%\tool.png". File.Create overwrites an existing file of
			// that name.
			var iconPath = System.Environment.ExpandEnvironmentVariables(@"%TEMP%") + String.Format("\\{0}.png", nakedPath);
			using (var zippedStream = zipFile.GetInputStream(iconEntry))
			using (var iconStream = File.Create(iconPath))
			{
				var buff = new byte[4096];
				ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zippedStream, iconStream, buff);
			}
			plugin.IconPath = iconPath;
		}

		private void LoadPluginInfoFromInstallRdf(XmlDocument doc, MozillaPlugin plugin, string extensionPath, ZipFile zipFile = null)
		{
			// Takes doc.FirstChild to be the XML declaration, so its next sibling is the root
			// element; a doctype in between is skipped.
			XmlNode item = doc.FirstChild.NextSibling;
			if (item != null && item.NodeType == XmlNodeType.DocumentType)
				item = item.NextSibling;

			if (item != null && item.FirstChild != null)
			{
				bool isNameSet = false;
				bool isNameLocalized = false;
				// Walks the root's children until a name is set. isNameSet is checked only between
				// siblings, so the rest of the current item's children and attributes are still
				// read.
				for (item = item.FirstChild; ((item != null) && !isNameSet); item = item.NextSibling)
				{
					foreach (XmlNode child in item.ChildNodes)
					{
						if (child.Name == "em:name")
						{
							// A plain "name" element seen earlier sets isNameLocalized, and
							// em:name then replaces that name. Otherwise em:name is put in front
							// of the current Name, which is null on the archive path, so "Foo" +
							// null gives "Foo".
							plugin.Name = (isNameLocalized ? child.InnerText : child.InnerText + plugin.Name);
							isNameSet = true;
						}

						if (child.Name == "em:localized")
						{
							if (isNameSet)
							{
								plugin.Name = plugin.Name + " - " + child.InnerText;
							}
						}

						if (!isNameSet)
						{
							if (child.Name == "name")
							{
								plugin.Name = child.InnerText;

								isNameLocalized = true;
							}
						}

						if (child.Name == "iconURL")
						{
							string iconUrl = child.InnerText;
							// The second capture group, which stops at a space, quote, slash, '=',
							// '+' or '>', is used as the icon path relative to the extension root.
							Match m = _iconUrlRegex.Match(iconUrl);
							if (m.Success)
							{
								string relIconPath = m.Groups[2].Value;
								if (zipFile != null)
								{
									var iconEntry = zipFile.GetEntry("/" + relIconPath);
									if (iconEntry != null)
									{
										GetIconForPlugin(extensionPath, zipFile, plugin, iconEntry);
									}
								}
								else
								{
									// For an unpacked directory Path.Combine is tried first; if no
									// file exists there, the path is built by plain concatenation
									// with '\' separators.
									plugin.IconPath = Path.Combine(extensionPath, relIconPath.Replace('/', '\\'));
									if (!File.Exists(plugin.IconPath))
									{
										plugin.IconPath = extensionPath + ("/" + relIconPath).Replace('/', '\\');
									}
								}
							}
						}
					}
					// Attributes are read only when no child element gave a name. In this pass
					// em:localized is appended even when no name is set yet, and iconURL is used
					// only for archives.
					if (!isNameSet)
					{
						foreach (XmlAttribute attrib in item.Attributes)
						{
							if (attrib.Name == "em:name")
							{
								plugin.Name = (isNameLocalized ? attrib.InnerText : attrib.InnerText + plugin.Name);
								isNameSet = true;
							}

							if (attrib.Name == "em:localized")
							{
								plugin.Name = plugin.Name + " - " + attrib.InnerText;
							}

							if (!isNameSet)
							{
								if (attrib.Name == "name")
								{
									plugin.Name = attrib.InnerText;

									isNameLocalized = true;
								}
							}

							if (attrib.Name == "iconURL" && zipFile != null)
							{
								string iconUrl = attrib.InnerText;
								Match m = _iconUrlRegex.Match(iconUrl);
								if (m.Success)
								{
									var iconEntry = zipFile.GetEntry("/" + m.Groups[2].Value);
									if (iconEntry != null)
									{
										GetIconForPlugin(extensionPath, zipFile, plugin, iconEntry);
									}
								}
							}
						}
					}
				}
			}
		}

		private MozillaPlugin FindExtensionByDir(string profileDirName, string clsid, string extensionDir)
		{
			// The name starts as the directory's base name. A matching "urn:mozilla:item:<id>"
			// entry in the profile's extensions.rdf can replace it, and install.rdf is then merged
			// into the same object. Each file has its own try, so a missing file keeps the values
			// set so far.
			MozillaPlugin plugin = new MozillaPlugin() { Name = clsid };

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			try
			{
				doc.Load(String.Format("{0}/extensions.rdf", profileDirName));
				XmlNode item = doc.FirstChild.NextSibling;
				if (item != null)
				{
					foreach (XmlNode child in item.ChildNodes)
					{
						SleepPause();

						if (child.Name == "RDF:Description")
						{
							if (child.Attributes != null)
							{
								XmlAttribute about = child.Attributes["RDF:about"];
								if (about != null)
								{
									if (about.Value == "urn:mozilla:item:" + clsid)
									{
										XmlAttribute nameAttribute = child.Attributes["em:name"];
										if (nameAttribute != null)
										{
											plugin.Name = nameAttribute.Value;
										}
									}
								}
							}
						}
					}
				}
			}
			catch { }

			try
			{
				var settings = new XmlReaderSettings() { IgnoreComments = true, ProhibitDtd = false, XmlResolver = null };
				using (XmlReader reader = XmlReader.Create(String.Format("{0}/install.rdf", extensionDir), settings))
				{
					doc.Load(reader);
					LoadPluginInfoFromInstallRdf(doc, plugin, extensionDir);
				}
			}
			catch { }

			// chrome\icons\default\default128.png, if present, replaces any icon path taken from
			// install.rdf.
			String image = String.Format("{0}\\chrome\\icons\\default\\default128.png", extensionDir);
			if (File.Exists(image))
				plugin.IconPath = image;

			return plugin;
		}

		/// <summary>
		/// Cleans this instance.
		/// </summary>
		public override void Clean()
		{
			base.Clean();
			// After a successful Remove, i is decremented so the item that moved into slot i is
			// not skipped. Only items with a non-null Entry that MustExtensionBeDeleted accepts
			// are removed, and an exception skips just that item.
			for (int i = 0; i < Results.Count; i++)
			{
				try
				{
					Extension ext = Results[i];
					if (ext.Entry != null)
					{
						if (MustExtensionBeDeleted(ext))
						{
							if (ext.Remove())
							{
								Results.RemoveAt(i);
								i--;

								if (ExtensionRemoved != null)
									ExtensionRemoved(ext);
							}
						}
					}
				}
				catch { }
			}

			// Unlike Find, Clean runs on the caller's thread and signals completion before it
			// returns.
			InvokeCleanComplete();
		}
	}
}
