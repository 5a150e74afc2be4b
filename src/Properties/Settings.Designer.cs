using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using PeldaRixDll;

namespace PeldaRix.Properties
{

	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	[CompilerGenerated]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		public Settings()
		{
		}

		private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
		{
		}

		private void SettingsSavingEventHandler(object sender, CancelEventArgs e)
		{
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1024, 640")]
		public Size frmMainSize
		{
			get
			{
				return (Size)this["frmMainSize"];
			}
			set
			{
				this["frmMainSize"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("400")]
		public int lswDrawingsColumn1
		{
			get
			{
				return (int)this["lswDrawingsColumn1"];
			}
			set
			{
				this["lswDrawingsColumn1"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("80")]
		public int lswDrawingsColumn2
		{
			get
			{
				return (int)this["lswDrawingsColumn2"];
			}
			set
			{
				this["lswDrawingsColumn2"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("80")]
		public int lswDrawingsColumn3
		{
			get
			{
				return (int)this["lswDrawingsColumn3"];
			}
			set
			{
				this["lswDrawingsColumn3"] = value;
			}
		}

		[DefaultSettingValue("80")]
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public int lswDrawingsColumn4
		{
			get
			{
				return (int)this["lswDrawingsColumn4"];
			}
			set
			{
				this["lswDrawingsColumn4"] = value;
			}
		}

		[DefaultSettingValue("False")]
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public bool chkPreviewOnTheFly
		{
			get
			{
				return (bool)this["chkPreviewOnTheFly"];
			}
			set
			{
				this["chkPreviewOnTheFly"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		[UserScopedSetting]
		public string frmAssemblyProjectFolderPath
		{
			get
			{
				return (string)this["frmAssemblyProjectFolderPath"];
			}
			set
			{
				this["frmAssemblyProjectFolderPath"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("254")]
		public int frmAssemblyProjectSplitterWidth
		{
			get
			{
				return (int)this["frmAssemblyProjectSplitterWidth"];
			}
			set
			{
				this["frmAssemblyProjectSplitterWidth"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string frmAssemblyProjectPath
		{
			get
			{
				return (string)this["frmAssemblyProjectPath"];
			}
			set
			{
				this["frmAssemblyProjectPath"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		public FX64FinishedJobs FinishedJobs
		{
			get
			{
				return (FX64FinishedJobs)this["FinishedJobs"];
			}
			set
			{
				this["FinishedJobs"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DWGActivated
		{
			get
			{
				return (bool)this["DWGActivated"];
			}
			set
			{
				this["DWGActivated"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DXFActivated
		{
			get
			{
				return (bool)this["DXFActivated"];
			}
			set
			{
				this["DXFActivated"] = value;
			}
		}

		[DefaultSettingValue("True")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public bool bProjectOriented
		{
			get
			{
				return (bool)this["bProjectOriented"];
			}
			set
			{
				this["bProjectOriented"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool PaperActivated
		{
			get
			{
				return (bool)this["PaperActivated"];
			}
			set
			{
				this["PaperActivated"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool VaultProject
		{
			get
			{
				return (bool)this["VaultProject"];
			}
			set
			{
				this["VaultProject"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		[UserScopedSetting]
		public string LastSelectedVaultAssembly
		{
			get
			{
				return (string)this["LastSelectedVaultAssembly"];
			}
			set
			{
				this["LastSelectedVaultAssembly"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool chkSearchDWG
		{
			get
			{
				return (bool)this["chkSearchDWG"];
			}
			set
			{
				this["chkSearchDWG"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool CADActivated
		{
			get
			{
				return (bool)this["CADActivated"];
			}
			set
			{
				this["CADActivated"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool JPEGActivated
		{
			get
			{
				return (bool)this["JPEGActivated"];
			}
			set
			{
				this["JPEGActivated"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string LastSelectedAssembly
		{
			get
			{
				return (string)this["LastSelectedAssembly"];
			}
			set
			{
				this["LastSelectedAssembly"] = value;
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue("True")]
		[DebuggerNonUserCode]
		public bool bShowNoDrawingFoundMsg
		{
			get
			{
				return (bool)this["bShowNoDrawingFoundMsg"];
			}
			set
			{
				this["bShowNoDrawingFoundMsg"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		[UserScopedSetting]
		public bool PrintToFileActivated
		{
			get
			{
				return (bool)this["PrintToFileActivated"];
			}
			set
			{
				this["PrintToFileActivated"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool bFolderOriented
		{
			get
			{
				return (bool)this["bFolderOriented"];
			}
			set
			{
				this["bFolderOriented"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool bFileList
		{
			get
			{
				return (bool)this["bFileList"];
			}
			set
			{
				this["bFileList"] = value;
			}
		}

		[DefaultSettingValue("True")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public bool PDFActivated
		{
			get
			{
				return (bool)this["PDFActivated"];
			}
			set
			{
				this["PDFActivated"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool TIFFActivated
		{
			get
			{
				return (bool)this["TIFFActivated"];
			}
			set
			{
				this["TIFFActivated"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		[UserScopedSetting]
		public bool chkRecurse_Folder
		{
			get
			{
				return (bool)this["chkRecurse_Folder"];
			}
			set
			{
				this["chkRecurse_Folder"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool chkSearchDWG_Folder
		{
			get
			{
				return (bool)this["chkSearchDWG_Folder"];
			}
			set
			{
				this["chkSearchDWG_Folder"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string FolderOriented_Path
		{
			get
			{
				return (string)this["FolderOriented_Path"];
			}
			set
			{
				this["FolderOriented_Path"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		[UserScopedSetting]
		public string FileList_Path
		{
			get
			{
				return (string)this["FileList_Path"];
			}
			set
			{
				this["FileList_Path"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ProjectOriented_ShowProjectLocations
		{
			get
			{
				return (bool)this["ProjectOriented_ShowProjectLocations"];
			}
			set
			{
				this["ProjectOriented_ShowProjectLocations"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		public AllProjectLocationStates ProjectOriented_LocationStates
		{
			get
			{
				return (AllProjectLocationStates)this["ProjectOriented_LocationStates"];
			}
			set
			{
				this["ProjectOriented_LocationStates"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("319")]
		public int splitContainer4SplitterDistance
		{
			get
			{
				return (int)this["splitContainer4SplitterDistance"];
			}
			set
			{
				this["splitContainer4SplitterDistance"] = value;
			}
		}

		[DefaultSettingValue("328")]
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public int splitContainer2SplitterDistance
		{
			get
			{
				return (int)this["splitContainer2SplitterDistance"];
			}
			set
			{
				this["splitContainer2SplitterDistance"] = value;
			}
		}

		[DefaultSettingValue("271")]
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public int splitCurrent_Finished_JobsSplitterDistance
		{
			get
			{
				return (int)this["splitCurrent_Finished_JobsSplitterDistance"];
			}
			set
			{
				this["splitCurrent_Finished_JobsSplitterDistance"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("224")]
		public int splitFilesTabSplitterDistance
		{
			get
			{
				return (int)this["splitFilesTabSplitterDistance"];
			}
			set
			{
				this["splitFilesTabSplitterDistance"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("317")]
		public int SplitTab1SplitterDistance
		{
			get
			{
				return (int)this["SplitTab1SplitterDistance"];
			}
			set
			{
				this["SplitTab1SplitterDistance"] = value;
			}
		}

		[DefaultSettingValue("240")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public int splitContainer3SplitterDistance
		{
			get
			{
				return (int)this["splitContainer3SplitterDistance"];
			}
			set
			{
				this["splitContainer3SplitterDistance"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("400")]
		[UserScopedSetting]
		public int lvwFilesColumn0
		{
			get
			{
				return (int)this["lvwFilesColumn0"];
			}
			set
			{
				this["lvwFilesColumn0"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("80")]
		public int lvwFilesColumn1
		{
			get
			{
				return (int)this["lvwFilesColumn1"];
			}
			set
			{
				this["lvwFilesColumn1"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("160")]
		public int lvwFilesColumn2
		{
			get
			{
				return (int)this["lvwFilesColumn2"];
			}
			set
			{
				this["lvwFilesColumn2"] = value;
			}
		}

		[DefaultSettingValue("120")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public int lvwFilesColumn3
		{
			get
			{
				return (int)this["lvwFilesColumn3"];
			}
			set
			{
				this["lvwFilesColumn3"] = value;
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue("120")]
		[DebuggerNonUserCode]
		public int lvwFilesColumn4
		{
			get
			{
				return (int)this["lvwFilesColumn4"];
			}
			set
			{
				this["lvwFilesColumn4"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("254")]
		public int lvwFinishedJobsColumns0
		{
			get
			{
				return (int)this["lvwFinishedJobsColumns0"];
			}
			set
			{
				this["lvwFinishedJobsColumns0"] = value;
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue("174")]
		[DebuggerNonUserCode]
		public int lvwFinishedJobsColumns1
		{
			get
			{
				return (int)this["lvwFinishedJobsColumns1"];
			}
			set
			{
				this["lvwFinishedJobsColumns1"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("0")]
		[UserScopedSetting]
		public int lvwFinishedJobsColumns2
		{
			get
			{
				return (int)this["lvwFinishedJobsColumns2"];
			}
			set
			{
				this["lvwFinishedJobsColumns2"] = value;
			}
		}

		[DefaultSettingValue("172")]
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public int lvwFinishedJobsColumns3
		{
			get
			{
				return (int)this["lvwFinishedJobsColumns3"];
			}
			set
			{
				this["lvwFinishedJobsColumns3"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("125")]
		public int lvwFinishedJobsColumns4
		{
			get
			{
				return (int)this["lvwFinishedJobsColumns4"];
			}
			set
			{
				this["lvwFinishedJobsColumns4"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("254")]
		public int lvwJobListColumns0
		{
			get
			{
				return (int)this["lvwJobListColumns0"];
			}
			set
			{
				this["lvwJobListColumns0"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("174")]
		public int lvwJobListColumns1
		{
			get
			{
				return (int)this["lvwJobListColumns1"];
			}
			set
			{
				this["lvwJobListColumns1"] = value;
			}
		}

		[DefaultSettingValue("0")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public int lvwJobListColumns2
		{
			get
			{
				return (int)this["lvwJobListColumns2"];
			}
			set
			{
				this["lvwJobListColumns2"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("172")]
		public int lvwJobListColumns3
		{
			get
			{
				return (int)this["lvwJobListColumns3"];
			}
			set
			{
				this["lvwJobListColumns3"] = value;
			}
		}

		[DefaultSettingValue("125")]
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public int lvwJobListColumns4
		{
			get
			{
				return (int)this["lvwJobListColumns4"];
			}
			set
			{
				this["lvwJobListColumns4"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool bShowDeactivateFastSearchMessage
		{
			get
			{
				return (bool)this["bShowDeactivateFastSearchMessage"];
			}
			set
			{
				this["bShowDeactivateFastSearchMessage"] = value;
			}
		}

		[DefaultSettingValue("True")]
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public bool bShowCheckSearchOptionsMessage
		{
			get
			{
				return (bool)this["bShowCheckSearchOptionsMessage"];
			}
			set
			{
				this["bShowCheckSearchOptionsMessage"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("400")]
		public int fivSourceColumn0
		{
			get
			{
				return (int)this["fivSourceColumn0"];
			}
			set
			{
				this["fivSourceColumn0"] = value;
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue("80")]
		[DebuggerNonUserCode]
		public int fivSourceColumn1
		{
			get
			{
				return (int)this["fivSourceColumn1"];
			}
			set
			{
				this["fivSourceColumn1"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("200")]
		public int fivSourceColumn2
		{
			get
			{
				return (int)this["fivSourceColumn2"];
			}
			set
			{
				this["fivSourceColumn2"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("120")]
		public int fivSourceColumn3
		{
			get
			{
				return (int)this["fivSourceColumn3"];
			}
			set
			{
				this["fivSourceColumn3"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("400")]
		public int fivFilesColumn0
		{
			get
			{
				return (int)this["fivFilesColumn0"];
			}
			set
			{
				this["fivFilesColumn0"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("80")]
		public int fivFilesColumn1
		{
			get
			{
				return (int)this["fivFilesColumn1"];
			}
			set
			{
				this["fivFilesColumn1"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("200")]
		public int fivFilesColumn2
		{
			get
			{
				return (int)this["fivFilesColumn2"];
			}
			set
			{
				this["fivFilesColumn2"] = value;
			}
		}

		[DefaultSettingValue("120")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public int fivFilesColumn3
		{
			get
			{
				return (int)this["fivFilesColumn3"];
			}
			set
			{
				this["fivFilesColumn3"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("100, 100")]
		public Point frmMainLocation
		{
			get
			{
				return (Point)this["frmMainLocation"];
			}
			set
			{
				this["frmMainLocation"] = value;
			}
		}

		[DefaultSettingValue("False")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public bool bVaultWindowsauthChecked
		{
			get
			{
				return (bool)this["bVaultWindowsauthChecked"];
			}
			set
			{
				this["bVaultWindowsauthChecked"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool bFileListUnsorted
		{
			get
			{
				return (bool)this["bFileListUnsorted"];
			}
			set
			{
				this["bFileListUnsorted"] = value;
			}
		}
	}
}
