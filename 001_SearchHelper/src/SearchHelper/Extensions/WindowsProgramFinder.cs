/*
 * Finds enabled optional Windows features by running Dism.exe on a background thread and offers
 * them for removal. Find starts Search, which lists features with /Get-Features and keeps the
 * names present in WindowsPrograms. For each kept name it queries the display name and state with
 * /Get-FeatureInfo, and enabled features with a nonzero size go into Results with ExtensionFound
 * raised. Clean disables each approved feature with /Disable-Feature, drops it from Results on
 * success and raises ExtensionRemoved. GetHolderProgram returns null because there is no host
 * program.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using Common;
using System.Text.RegularExpressions;
using System.Linq;
using System.ServiceProcess;

namespace SearchHelper.Extensions
{
	public class WindowsProgramFinder:ExtensionFinder
	{
		#region event handling
		public override event Action<Extension> ExtensionFound;
		public override event Action<Extension> ExtensionRemoved;
		#endregion event handling
		
		#region constructor
		public WindowsProgramFinder()
		{
		}
		#endregion constructor
		
		#region methods
		/// <summary>
		/// Holds values parsed from /Get-FeatureInfo output; State stays null when the query fails
		/// or the output has no State line.
		/// </summary>
		struct FeatureInfo
		{
			public string DisplayName;
			public string State;
		}

		static readonly string DismFileName=Environment.ExpandEnvironmentVariables(@"%windir%\System32\Dism.exe");
		/// <summary>
		/// On 64-bit Windows, Sysnative is how a 32-bit process reaches the native System32, so
		/// this Dism is preferred when it exists.
		/// </summary>
		static readonly string SysnativeDismFileName=Environment.ExpandEnvironmentVariables(@"%windir%\Sysnative\Dism.exe");
		static readonly string CheckEncodingFileName=Environment.ExpandEnvironmentVariables(@"%windir%\System32\chcp.com");
		/// <summary>
		/// Keys are feature names as they appear in the Dism table; each value is expanded and
		/// passed to Helper.GetSize to size the feature.
		/// </summary>
		static readonly StringDictionary WindowsPrograms=new StringDictionary()
		{
			{"WindowsMediaPlayer", @"%ProgramFiles%\Windows Media Player\wmplayer.exe"},
			{"MediaPlayback", @"%ProgramFiles%\Windows Media Player\wmpnscfg.exe"},
			{"TelnetServer", @"SOFTWARE\Microsoft\Active Setup\Installed Components\{E34216CD-5312-4dfa-9730-0B426CBAB7D2}\StubPath"},
			{"MicrosoftWindowsPowerShellV2Root", @"SYSTEM\CurrentControlSet\Control\Session Manager\PendingFileRenameOperations"},			
		};
		public override ExtensionHolder GetHolderProgram()
		{
			return null;
		}
		public override void Find()
		{
			base.Find();
			
			Results.Clear();
			FinderThread=new Thread(Search);
			FinderThread.Start();
		}
		private void Search()
		{			
			try{
				SearchWithDism();
			}catch{}
			InvokeSearchComplete();
		}
		private void SearchWithDism()
		{
			// Only Windows 8.1/Server 2012 R2 or later is searched; older systems give no results.
			if(SystemProfiler.OsVersion>=SystemProfiler.OsPlatform.Windows81_Server2012R2)
			{
				if(File.Exists(DismFileName))
				{
					// Each running taskmgr gets 10 seconds to exit and is killed otherwise, before
					// Dism starts.
					Process[] taskmgrs=Process.GetProcessesByName("taskmgr");
					foreach(var process in taskmgrs)
					{
						if(!process.WaitForExit(10000))
						{
							process.Kill();
						}
					}
					var psi=new ProcessStartInfo(DismFileName);
					psi.UseShellExecute=false;
					psi.RedirectStandardOutput=true;
					psi.Arguments=@"/Online /Get-Features /format:table";
					psi.CreateNoWindow=true;
					
					var p=new Process();
					p.StartInfo=psi;
					HelpfulClass.SafeStartProcess(p);
					// Output is read to the end before waiting, so Dism cannot stall on a full
					// redirected pipe; if it has not exited within 30 seconds, the output is not
					// parsed.
					string output=p.StandardOutput.ReadToEnd();
					if(p.WaitForExit(30000))
					{
						ParseDismOutput(output);
					}
				}
			}
		}
		private void ParseDismOutput(string dismOutput)
		{
			// Matches table rows such as "Name | State", where group 1 is the text before the
			// first whitespace; header lines then simply fail the WindowsPrograms lookup.
			var regex=new Regex(@"(^\S*?)\s*\| (.*?)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
			MatchCollection matches=regex.Matches(dismOutput);
			foreach (Match match in matches) {
				string featureName=match.Groups[1].Value;
				if(WindowsPrograms.ContainsKey(featureName))
				{
					ProcessFeature(featureName);
				}
			}
		}
		private void ProcessFeature(string featureName)
		{
			string path=Environment.ExpandEnvironmentVariables(WindowsPrograms[featureName]);
			var info=GetFeatureInfo(featureName);
			// A feature is kept only when its State contains "Enabled"; a failed query leaves
			// State null, so the feature is skipped.
			if(info.State!=null && info.State.Contains("Enabled"))
			{
				var item=new WindowsProgram()
				{
					Path=Environment.ExpandEnvironmentVariables(path),
					Size=Helper.GetSize(path),
					Name=info.DisplayName,
					FeatureName=featureName
				};
				if(item.Size!=0)
				{
					Results.Add(item);
					if(ExtensionFound!=null)
						ExtensionFound(item);
				}
				else
				{
					// When GetSize returns zero, the item is kept only if the mapped string itself
					// parses as a positive number; that number becomes the size and wmpnscfg.exe
					// becomes the path.
					long size;
					if(Int64.TryParse(path, out size))
					{
						if(size>0)
						{
						item.Size=size;
						item.Path=Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Windows Media Player\wmpnscfg.exe");
						Results.Add(item);
						if(ExtensionFound!=null)
							ExtensionFound(item);
						}
					}
				}
			}
		}
		private FeatureInfo GetFeatureInfo(string featureName)
		{
			try{
				// chcp prints the active code page after a colon, so "Active code page: 437" gives
				// 437. On any failure codePage stays -1 and Encoding.Default is used instead.
				int codePage=-1;
				try{
					var psi=new ProcessStartInfo(CheckEncodingFileName);
					psi.UseShellExecute=false;
					psi.CreateNoWindow=true;
					psi.RedirectStandardOutput=true;
					var p=new Process();
					p.StartInfo=psi;
					p.Start();
					string output=p.StandardOutput.ReadToEnd();
					p.WaitForExit();
					int i=output.IndexOf(":");
					codePage=Convert.ToInt32(output.Substring(i+1).Trim());
				}catch{}
				var dismInfo=new ProcessStartInfo(File.Exists(SysnativeDismFileName) ? SysnativeDismFileName : DismFileName);
				dismInfo.UseShellExecute=false;
				// /English keeps the "Display Name :" and "State :" labels in English, so the
				// regexes below match whatever the system language.
				dismInfo.Arguments=string.Format(@"/Online /English /Get-FeatureInfo /FeatureName:{0}", featureName);
				dismInfo.RedirectStandardOutput=true;
				dismInfo.CreateNoWindow=true;
				dismInfo.StandardOutputEncoding= codePage!=-1 ? Encoding.GetEncoding(codePage) : Encoding.Default;
				
				var dism=new Process();
				dism.StartInfo=dismInfo;
				HelpfulClass.SafeStartProcess(dism);
				string dismOutput=dism.StandardOutput.ReadToEnd();
				if(dism.WaitForExit(10000))
				{
					var featureInfo=new FeatureInfo()
					{
						DisplayName=featureName
					};
					Match m=Regex.Match(dismOutput, @"Display Name : (.*?)$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
					if(m.Success)
					{
						string val=m.Groups[1].Value;
						if(val.ToLower()=="internet-explorer")
							val="Internet Explorer 11";
						featureInfo.DisplayName=val;
					}
					// The optional \r before $ is left outside the group, so State has no trailing
					// carriage return.
					m=Regex.Match(dismOutput, @"^State : (.*?)\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
					if(m.Success)
					{
						featureInfo.State=m.Groups[1].Value;
					}
					return featureInfo;
				}
			}catch{}
			// Fallback when Dism fails or runs past 10 seconds: DisplayName is the feature name
			// and State is null.
			return new FeatureInfo(){DisplayName=featureName};
		}

		public override void Clean()
		{
			base.Clean();
			try{
				// After RemoveAt, i-- keeps the loop on the item that moved into the freed slot.
				for (int i = 0; i < Results.Count; i++)
				{
					var item=Results[i] as WindowsProgram;
					if(item!=null)
					{
						if(item.Entry!=null)
						{
							if(MustExtensionBeDeleted(item))
							{
								try{
									if(RemoveProgramWithDism(item))
									{
										Results.RemoveAt(i);
										i--;
										if(ExtensionRemoved!=null)
											ExtensionRemoved(item);
									}
								}catch{}
							}
						}
					}
				}
			}catch{}
			InvokeCleanComplete();
		}

		private bool RemoveProgramWithDism(WindowsProgram extension)
		{
			var psi=new ProcessStartInfo(DismFileName);
			psi.UseShellExecute=false;
			psi.Arguments=string.Format(@"/Online /English /Disable-Feature /Featurename:{0}", extension.FeatureName);
			psi.RedirectStandardOutput=true;
			psi.CreateNoWindow=true;
			
			var p=new Process();
			p.StartInfo=psi;
			HelpfulClass.SafeStartProcess(p);
			string output=p.StandardOutput.ReadToEnd();
			// Success is judged only by the word "successfully" in the English output. The state
			// is then queried again, and a state containing "Pending" sets NeedsReboot.
			if(!output.Contains("successfully"))
				return false;
			p.WaitForExit(30000);
			var featureInfo=GetFeatureInfo(extension.FeatureName);
			if(featureInfo.State!=null && featureInfo.State.Contains("Pending"))
				extension.NeedsReboot=true;
			return true;
		}
		#endregion methods
	}
}
