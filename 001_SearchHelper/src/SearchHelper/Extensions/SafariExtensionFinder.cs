/*
 * Finds Safari extensions on a background thread and offers them for removal. It scans each user
 * profile's Library\Safari\Extensions folder under local app data and reads each extension
 * folder's Info.plist for a display name. Each folder is paired with a .safariextz installer of
 * the same name under roaming app data. Find starts StartSearch on FinderThread, which fills the
 * shared Results list, raises ExtensionFound for each new item and then signals completion. Clean
 * walks Results, removes the items MustExtensionBeDeleted approves, deletes their older copies and
 * installer, and raises ExtensionRemoved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using System.Diagnostics;
using System.Xml;
using System.Windows.Media.Imaging;

namespace SearchHelper.Extensions
{
	#region classes
	public class SafariExtensionFinder:ExtensionFinder
	{
		#region event handling
		public override event Action<Extension> ExtensionFound;
		public override event Action<Extension> ExtensionRemoved;
		#endregion event handling
		
		#region constructor
		public SafariExtensionFinder()
		{
		}
		#endregion constructor
		
		#region methods
		/// <summary>
		/// Reports Safari as the host program, marked running when at least one process named
		/// Safari exists.
		/// </summary>
		public override ExtensionHolder GetHolderProgram()
		{
			ExtensionHolder tmpItem=new ExtensionHolder();
			tmpItem.Name="Safari";
			tmpItem.ProcessName="Safari";
			Process[] tmpProcesses=Process.GetProcessesByName(tmpItem.ProcessName);
			if(tmpProcesses.Length>0)
				tmpItem.IsRunning=true;
			return tmpItem;
		}
		
		public override void Find()
		{
			base.Find();
			
			// Results is emptied before the thread starts, so a repeated search does not keep
			// items from the previous run.
			Results.Clear();
			FinderThread=new Thread(StartSearch);
			FinderThread.Start();
		}
		private void StartSearch()
		{
			// Exceptions from the scan are swallowed so that InvokeSearchComplete is still raised.
			try{
				SearchInAppData();
			}catch{}
			InvokeSearchComplete();
		}
		
		private void SearchInAppData()
		{
			// Splits the local app data path around the current user's folder name:
			// C:\Users\U\AppData\Local gives "C:\Users\" before and "AppData\Local\" after. Only
			// the first matching segment counts, and if none matches, everything goes into
			// beforeUserName.
			string beforeUserName="";
			string afterUserName="";
			string currentUserPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
			string currentUser = Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
			string []currentUserPathSplitted=currentUserPath.Split(Path.DirectorySeparatorChar);
			bool isUserNameFound = false;
			foreach(string field in currentUserPathSplitted)
			{
				if(!isUserNameFound && field.Equals(currentUser, StringComparison.OrdinalIgnoreCase))
				{
					isUserNameFound=true;
					continue;
				}
				if( !isUserNameFound )
					beforeUserName+=field + Path.DirectorySeparatorChar;

				else
					afterUserName += field + Path.DirectorySeparatorChar;
			}
			
			// The roaming app data path is split the same way; it is used to locate installer
			// files.
			string beforeUserNameRoaming="";
			string afterUserNameRoaming="";
			
			currentUserPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			currentUserPathSplitted=currentUserPath.Split(Path.DirectorySeparatorChar);
			isUserNameFound = false;
			foreach(var field in currentUserPathSplitted)
			{
				if(!isUserNameFound && field.Equals(currentUser, StringComparison.OrdinalIgnoreCase))
				{
					isUserNameFound=true;
					continue;
				}
				if( !isUserNameFound)
					beforeUserNameRoaming+=field + Path.DirectorySeparatorChar;

				else
				{
					afterUserNameRoaming += field + Path.DirectorySeparatorChar;
				}
			}
			// Each entry of SpecificPaths.AllUsers is put where the current user name was, so the
			// same relative location is checked in every profile.
			foreach(var fieldUserProfile in SpecificPaths.AllUsers)
			{
				var pathToBundles=beforeUserName+fieldUserProfile + Path.DirectorySeparatorChar+afterUserName+@"Library\Safari\Extensions\";
				var pathToExtensionsInstallers=beforeUserNameRoaming+fieldUserProfile + Path.DirectorySeparatorChar+afterUserNameRoaming+@"Library\Safari\Extensions\";
				try{
					if(Directory.Exists(pathToBundles))
					{
						var extensionDirs=Directory.GetDirectories(pathToBundles);
						foreach(var extensionDir in extensionDirs)
						{
							// A failing extension folder is skipped so the remaining folders are
							// still processed.
							try{
								ProcessExtensionDir(extensionDir, pathToExtensionsInstallers);
							}
							catch{}
						}
					}
				}
				catch(Exception){
				}
			}
		}

		private void ProcessExtensionDir(string extensionDir, string pathToExtensionsInstallers)
		{
			string name=@"Unknown extension name";
			string installerPath=null;
			string iconPath=null;
			XmlDocument info_plist=new XmlDocument();
			// Load throws when Info.plist is missing or malformed, and the caller then skips this
			// folder.
			info_plist.Load(extensionDir+@"\Info.plist");
			// Only the first child of the root is scanned; the name is the sibling right after a
			// key element whose text is BundleDisplayName, compared ignoring case.
			var keys=info_plist.DocumentElement.FirstChild;
			if (keys != null) {
				foreach (XmlNode key in keys) {
					if (key.Name.ToLower()=="key") {
						if (key.InnerXml.ToLower()=="bundledisplayname") {
							var value=key.NextSibling;
							if (value != null) {
								name=value.InnerXml;
							}
						}
					}
				}
			}
			// Removes the 16-character ".safariextension" suffix, so Foo.safariextension maps to
			// the installer Foo.safariextz.
			if(extensionDir.ToLower().EndsWith(@"safariextension"))
				installerPath=pathToExtensionsInstallers+Path.DirectorySeparatorChar+Path.GetFileName(extensionDir.Remove(extensionDir.Length-16))+".safariextz";
			else
				installerPath=pathToExtensionsInstallers+Path.DirectorySeparatorChar+Path.GetFileName(extensionDir)+".safariextz";
			if(!File.Exists(installerPath))
				installerPath=null;
			// Prefers a file named Icon.*, then any .icns file, and takes the first match.
			var iconPaths=Directory.GetFiles(extensionDir, "Icon.*");
			if(iconPaths.Length==0)
				iconPaths=Directory.GetFiles(extensionDir, "*.icns");
			if(iconPaths.Length>0)
				iconPath=iconPaths[0];
			long extensionSize=Helper.GetSize(extensionDir);
			if(installerPath!=null)
				extensionSize+=Helper.GetSize(installerPath);
			var item=new SafariExtension()
							{
									Path = extensionDir,
									Name = name,
									Size=extensionSize,
									IconPath=iconPath,
									InstallerPath=installerPath
			};
			SafariExtension sameExt=null;
			// A match needs the same name, the same parent directory ignoring case, and an Entry
			// already attached.
			if( (sameExt = Results.Find(ext=>{if(ext.Name==item.Name){if(Path.GetDirectoryName(ext.Path).ToLower()==Path.GetDirectoryName(item.Path).ToLower()){if(ext.Entry!=null)return true;}}return false;}) as SafariExtension) != null)
			{
				if(sameExt.IconPath==null)
				{
					sameExt.IconPath=item.IconPath;
					if(!string.IsNullOrEmpty(sameExt.IconPath))
					{
				        try{
							// OnLoad decodes the image right away; the frame is assigned through
							// Entry's Dispatcher because this method runs on the search thread.
							var tmpDecoder=BitmapDecoder.Create(new Uri(sameExt.IconPath), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
							var frames=tmpDecoder.Frames;
							sameExt.Entry.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,new ThreadStart(()=>
							                                                                                {
							                                                                                	sameExt.Entry.IconImage=frames[0];
							                                                                                }));
				        }catch{}
				    }
				}
				// If the new folder has an installer, it becomes the main path and the old path
				// moves to PreviouseInstallations; otherwise the new folder is recorded there.
				if(item.InstallerPath!=null)
				{
					sameExt.InstallerPath=item.InstallerPath;
					sameExt.PreviouseInstallations.Add(sameExt.Path);
					sameExt.Path=item.Path;
					sameExt.Entry.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,new ThreadStart(()=>
					{
						sameExt.Entry.PathToFolder=sameExt.Path;
					}));
					
				}
				else
				{
					sameExt.PreviouseInstallations.Add(item.Path);
				}
				// Sizes are added, so the entry shows the total of all merged copies.
				sameExt.Size += item.Size;
				sameExt.Entry.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,new ThreadStart(()=>
				{
					sameExt.Entry.Size=sameExt.Size;
				}));
			}
			else if(!Results.Exists(ext=> ext.Path.ToLower()==item.Path.ToLower()))
			{
				// A new item is added only when no result already has the same path, ignoring
				// case.
				Results.Add(item);
				if(ExtensionFound!=null)
					ExtensionFound(item);
			}
		}

		public override void Clean()
		{
			base.Clean();
			// After RemoveAt, i-- keeps the index on the element that moved into the freed slot.
			for (int i = 0; i < Results.Count; i++)
			{
				try{
					Extension ext = Results[i];
					if(ext.Entry!=null)
					{
						if(MustExtensionBeDeleted(ext))
						{
							// Leftover folders and the installer are deleted only after Remove
							// succeeds, and failures in those deletions are ignored.
							if(ext.Remove())
							{
								var item=ext as SafariExtension;
								if(item!=null)
								{
								foreach(var path in item.PreviouseInstallations)
								{
									if(!string.IsNullOrEmpty(path))
									{
										if(Directory.Exists(path))
										{
											try{
												Directory.Delete(path, true);
											}catch{}
										}
									}
								}
								if(!string.IsNullOrEmpty(item.InstallerPath))
								{
									try{
										File.Delete(item.InstallerPath);
									}catch{}
								}
								}
								Results.RemoveAt(i);
								i--;
								if (ExtensionRemoved!=null) {
									ExtensionRemoved(ext);
								}
							}
						}
					}
				}catch{}
			}
			InvokeCleanComplete();
		}
		#endregion methods
	}

	#endregion
}
