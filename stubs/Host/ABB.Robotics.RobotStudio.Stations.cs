// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.Stations
{
	public partial class CommandBarGalleryPopup
	{
		public static global::ABB.Robotics.RobotStudio.Stations.CommandBarGalleryPopup FromID(object p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.CommandBarGalleryPopup_GalleryControls GalleryControls { get; set; }
	}

	public partial class CommandBarHeader
	{
	}

	public partial class CommandBarPopup
	{
		public dynamic Controls { get; set; }
		public global::ValleTia.StationLogic.CommandBarPopupEnableMode Enabled { get; set; }
		public static global::ABB.Robotics.RobotStudio.Stations.CommandBarPopup FromID(object p0) { return default; }
		public event global::System.Action<object, global::System.EventArgs> UpdateContent;
	}

	public partial class CommandGroupExecuteCommandEventArgs
	{
		public string Tag { get; set; }
	}

	public delegate void CommandGroupExecuteCommandEventHandler(object sender, global::ABB.Robotics.RobotStudio.Stations.CommandGroupExecuteCommandEventArgs e);

	public partial class DigitalButton : global::System.Windows.Forms.Control
	{
		public DigitalButton(object p0) { }
		public event global::System.EventHandler Click;
		public bool CrossConnection { get; set; }
		public dynamic Inverted { get; set; }
		public bool IsInput { get; set; }
		public dynamic Name { get; set; }
		public int Value { get; set; }
	}

	public partial class DisplayCommandGroupEventArgs
	{
		public void AddItem(object p0, object p1) { }
		public void AddItem(object p0, object p1, object p2, object p3, object p4) { }
	}

	public delegate void DisplayCommandGroupEventHandler(object sender, global::ABB.Robotics.RobotStudio.Stations.DisplayCommandGroupEventArgs e);

	public partial class EditSignalLists
	{
		public EditSignalLists(object p0) { }
		public string AllLists { get; set; }
		public string SelectedList { get; set; }
		public global::System.Windows.Forms.DialogResult ShowDialog(object p0) { return default; }
		public dynamic Text { get; set; }
	}

	public partial class EventDispatcher
	{
		public static void RaiseUpdateContent(object p0) { }
	}

	public partial class EventLogForm
	{
		public EventLogForm() { }
		public global::System.Windows.Forms.FormBorderStyle FormBorderStyle { get; set; }
		public global::System.Windows.Forms.Form Owner { get; set; }
		public void SetHTML(object p0) { }
		public void Show() { }
		public global::System.Drawing.Size Size { get; set; }
		public string Text { get; set; }
	}

	public partial class ExceptionLogMessage : global::ABB.Robotics.RobotStudio.LogMessage
	{
		public ExceptionLogMessage(object p0, object p1) : base(p0) { }
	}

	public partial class ExecuteCommandEventArgs
	{
		public global::System.Threading.Tasks.Task CompletionTask { get; set; }
		public string Id { get; set; }
	}

	public delegate void ExecuteCommandEventHandler(object sender, global::ABB.Robotics.RobotStudio.Stations.ExecuteCommandEventArgs e);

	public enum FeatureLevel
	{
		Pro
	}

	public partial class HelpTool
	{
		public HelpTool() { }
		public dynamic HelpFile { get; set; }
		public string HelpID { get; set; }
		public dynamic HelpParent { get; set; }
		public void ShowHelp() { }
	}

	public interface IRobInstallMedia2
	{
		void GetRWProgramSignatureNr2(object p0, object p1, out string p2, out uint p3);
	}

	public interface IRobInstallMediapool
	{
		void GetEnumMediapoolItemsBySignature(object p0, out global::ABB.Robotics.RobotStudio.Stations.RobInstallMediapoolEnumItems p1, out uint p2);
		void GetEnumMediapoolItemsByTitle(object p0, object p1, out global::ABB.Robotics.RobotStudio.Stations.RobInstallMediapoolEnumItems p2, out uint p3);
		void GetEnumMediapoolItemsByType(object p0, out global::ABB.Robotics.RobotStudio.Stations.RobInstallMediapoolEnumItems p1, out uint p2);
		void SetMediapoolPath(object p0);
	}

	public interface IRobInstallSystem
	{
		void AddAdditionalOption(object p0, object p1);
		void AddDriveModule(object p0, object p1);
		void CreateSystem(object p0, object p1, object p2);
		void GetKeystringInfo(object p0, out uint p1, out uint p2, out string p3);
		void GetSystemInfo(out string p0);
		void GetSystemOptions(out string p0);
		void SetSystemOptions(object p0);
	}

	public partial class KeepRobCfgBSOinMemCoClass
	{
		public KeepRobCfgBSOinMemCoClass() { }
	}

	public partial class LogicExpression
	{
		public LogicExpression(object p0, object p1) { }
		public bool Evaluate() { return default; }
	}

	public partial class MastershipToken
	{
		public MastershipToken(object p0, object p1, object p2) { }
		public dynamic Resource { get; set; }
	}

	public partial class MessageBoxEx
	{
		public static global::ABB.Robotics.RobotStudio.Stations.MessageBoxExButtons Show(object p0, object p1, object p2, object p3, object p4) { return default; }
		public static global::ABB.Robotics.RobotStudio.Stations.MessageBoxExButtons Show(object p0, object p1, object p2, object p3, object p4, object p5, ref bool p6) { return default; }
	}

	public enum MessageBoxExButtons
	{
		Yes, YesNo, YesNoCancel
	}

	public partial class NumericButton : global::System.Windows.Forms.Control
	{
		public NumericButton(object p0) { }
		public event global::System.EventHandler Click;
		public event global::System.EventHandler Clicked;
		public bool IsEditing { get; set; }
		public bool IsInput { get; set; }
		public decimal MaxValue { get; set; }
		public decimal MinValue { get; set; }
		public dynamic Name { get; set; }
		public int Value { get; set; }
		public event global::System.EventHandler ValueChanged;
	}

	public partial class OnlinePackageCache
	{
		public static global::System.Threading.Tasks.Task<dynamic> GetModelPackagesAsync(object p0) { return default; }
	}

	public partial class PackageComponentInfo
	{
		public PackageComponentInfo() { }
		public dynamic Id { get; set; }
		public dynamic Version { get; set; }
	}

	public partial class PageChangedEventArgs
	{
		public int OldTabIndex { get; set; }
		public int TabIndex { get; set; }
	}

	public partial class ProductInformation
	{
		public dynamic ProductDescription { get; set; }
		public dynamic ProductIdentity { get; set; }
	}

	public partial class ProductManifestReader
	{
		public static dynamic ProductManifestFileReader(object p0) { return default; }
	}

	public enum ProjectFormat
	{
		Rsx
	}

	public partial class RapidCommandHandler
	{
		public static dynamic Instance { get; set; }
	}

	public partial class RasSentence
	{
		public void GetInstructionNameTokenData(out dynamic p0, out string p1) { p0 = default; p1 = default; }
		public dynamic Tokens { get; set; }
	}

	public partial class RasToken
	{
		public static dynamic GetCategory(object p0) { return default; }
		public class TokenType
		{
		}
	}

	public partial class RegexHelper
	{
		public static bool Match(object p0, object p1, out global::ABB.Robotics.RobotStudio.Stations.RegexHelper_Match_out2 p2) { p2 = default; return default; }
	}

	public partial class RestartHandler
	{
		public static dynamic DoStartStationController { get; set; }
	}

	public enum RobBaseFrameType
	{
		Conveyor, ConveyorPinned, eBase, eConveyor, eConveyorGroup, eTrack
	}

	public enum RobCtrlType
	{
		PhysicalFs
	}

	public enum RobExecutionState
	{
		Running
	}

	public enum RobHResult
	{
		FileAccessNotBackupAndRestore, FromWin32Error101E
	}

	public enum RobInstallKeyType
	{
		ROBWARE_KEYTYPE_DRIVE_MODULE
	}

	public partial class RobInstallMedia
	{
		public string Path { get; set; }
		public global::RobotStudio.Services.RobApi.RobMediaVersion Version { get; set; }
	}

	public partial class RobInstallMediapoolClass : global::ABB.Robotics.RobotStudio.Stations.IRobInstallMediapool
	{
		public RobInstallMediapoolClass() { }		public void GetEnumMediapoolItemsBySignature(object p0, out global::ABB.Robotics.RobotStudio.Stations.RobInstallMediapoolEnumItems p1, out uint p2) { p1 = default; p2 = default; }
		public void GetEnumMediapoolItemsByTitle(object p0, object p1, out global::ABB.Robotics.RobotStudio.Stations.RobInstallMediapoolEnumItems p2, out uint p3) { p2 = default; p3 = default; }
		public void GetEnumMediapoolItemsByType(object p0, out global::ABB.Robotics.RobotStudio.Stations.RobInstallMediapoolEnumItems p1, out uint p2) { p1 = default; p2 = default; }
		public void SetMediapoolPath(object p0) { }
	}

	public partial class RobInstallMediapoolEnumItems
	{
		public void Next(object p0, out global::ABB.Robotics.RobotStudio.Stations.RobInstallMediapoolItem p1, out uint p2) { p1 = default; p2 = default; }
		public void Reset() { }
	}

	public partial class RobInstallMediapoolItem
	{
		public void GetBuild(out ushort p0) { p0 = default; }
		public void GetMajor(out ushort p0) { p0 = default; }
		public void GetMinor(out ushort p0) { p0 = default; }
		public void GetPath(out string p0) { p0 = default; }
		public void GetRevision(out ushort p0) { p0 = default; }
	}

	public enum RobInstallOwner
	{
		PAINT, SYS
	}

	public partial class RobInstallSystemClass : global::ABB.Robotics.RobotStudio.Stations.IRobInstallSystem
	{
		public RobInstallSystemClass() { }
		public void GetProgramPath(object p0, object p1, out string p2) { p2 = default; }
		public void InitSystem(object p0) { }		public void AddAdditionalOption(object p0, object p1) { }
		public void AddDriveModule(object p0, object p1) { }
		public void CreateSystem(object p0, object p1, object p2) { }
		public void GetKeystringInfo(object p0, out uint p1, out uint p2, out string p3) { p1 = default; p2 = default; p3 = default; }
		public void GetSystemInfo(out string p0) { p0 = default; }
		public void GetSystemOptions(out string p0) { p0 = default; }
		public void SetSystemOptions(object p0) { }
	}

	public partial class RobInstallSystempoolClass
	{
		public RobInstallSystempoolClass() { }
		public void GetAllEnumSystempoolItems(out global::ABB.Robotics.RobotStudio.Stations.RobInstallSystempoolEnumItems p0, out uint p1) { p0 = default; p1 = default; }
		public void SetSystempoolPath(object p0) { }
	}

	public partial class RobInstallSystempoolEnumItems
	{
		public void Next(object p0, out global::ABB.Robotics.RobotStudio.Stations.RobInstallSystempoolItem p1, out uint p2) { p1 = default; p2 = default; }
	}

	public partial class RobInstallSystempoolItem
	{
		public void GetName(out string p0) { p0 = default; }
		public void GetPath(out string p0) { p0 = default; }
	}

	public enum RobIOSignalLogicalState
	{
		Locked
	}

	public partial class RobIOSignalProperties
	{
		public global::ABB.Robotics.RobotStudio.Stations.RobIOSignalLogicalState LogicalState { get; set; }
		public dynamic LogicalValue { get; set; }
	}

	public enum RobIOSignalSearchMethod
	{
		ByType
	}

	public partial class RobIOSignalSearchProperties
	{
		public RobIOSignalSearchProperties() { }
		public global::ABB.Robotics.RobotStudio.Stations.RobIOSignalSearchMethod Method { get; set; }
	}

	public partial class RobIOSignalWriteArguments
	{
		public RobIOSignalWriteArguments() { }
	}

	public enum RobIOSignalWriteMode
	{
		LogicalValue
	}

	public enum RobIOUnitLogicalState
	{
		Connected
	}

	public partial class RobIOUnitProperties
	{
		public global::ABB.Robotics.RobotStudio.Stations.RobIOUnitLogicalState LogicalState { get; set; }
	}

	public partial class RobLoginInfo
	{
	}

	public partial class RobMastershipStatus
	{
	}

	public enum RobMechUnitType
	{
		External, Positioner, RobArm, Robot
	}

	public partial class RobModuleAttributes
	{
		public dynamic HasFlag(object p0) { return default; }
		public static global::System.Enum SysModule { get; set; }
	}

	public partial class RobModuleInfo
	{
		public bool IsSystemModule { get; set; }
		public string Name { get; set; }
	}

	public partial class RobotOptionReplacer
	{
		public static dynamic InfoMessage { get; set; }
		public static global::System.Threading.Tasks.Task<dynamic> Replace(object p0, object p1, object p2) { return default; }
	}

	public partial class RobUtils
	{
		public static string StripMechUnitPrefix(object p0) { return default; }
	}

	public partial class RobVcFactory
	{
		public static global::System.Threading.Tasks.Task StopVCKindlyAndThenHard(object p0, object p1) { return default; }
	}

	public partial class RpkFinder
	{
		public static global::System.Threading.Tasks.Task<global::ABB.Robotics.RobotStudio.Stations.RpkFinder_CreateAsync_Result> CreateAsync(object p0, object p1) { return default; }
	}

	public partial class RpkInfo
	{
		public static bool IsAddinFeature(object p0) { return default; }
		public dynamic PackageComponent { get; set; }
		public dynamic ProductInformation { get; set; }
		public dynamic UnpackedDirectory { get; set; }
	}

	public partial class SelectorInfoVm
	{
		public SelectorInfoVm(object p0) { }
		public dynamic Items { get; set; }
		public int SelectedIndex { get; set; }
	}

	public partial class SelectRobotWareComboBox : global::System.Windows.Forms.Control
	{
		public SelectRobotWareComboBox() { }
		public dynamic Filter { get; set; }
		public string Label { get; set; }
		public string Name { get; set; }
		public void SelectCompatibleMedia(global::System.Action<object> p0, object p1) { }
		public global::RobotStudio.Services.Systems.RobotWareInfo SelectedRobotWare { get; set; }
		public event global::System.Action<object, global::System.EventArgs> SelectionChanged;
		public bool ShowLocations { get; set; }
	}

	public partial class SettingsManager
	{
		public dynamic GetSettings2 { get; set; }
	}

	public partial class ShellFileDialog
	{
		public string FileName { get; set; }
		public global::System.Windows.Forms.DialogResult ShowDialog(object p0) { return default; }
		public string Title { get; set; }
	}

	public partial class ShowInstallationEditor
	{
		public static global::System.Threading.Tasks.Task Invoke(object p0, object p1) { return default; }
	}

	public enum SyncDirection
	{
		SystemToStation, ToController, ToStation
	}

	public partial class SyncLogMessage
	{
		public int Id { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.SyncLogMessageSeverity Severity { get; set; }
		public dynamic StringArguments { get; set; }
	}

	public partial class SyncLogMessageId
	{
		public static int IdentifierTooLong { get; set; }
	}

	public enum SyncLogMessageSeverity
	{
		Error, FatalError, Info, Information, Warning
	}

	public partial class TemplateSystemRpk
	{
		public string DefaultSystemName { get; set; }
		public dynamic ModelNames { get; set; }
	}

	public partial class ToolWindow : global::ABB.Robotics.RobotStudio.Environment.Window
	{
		public ToolWindow(object p0) { }
		public ToolWindow(object p0, object p1) { }
		public bool ActiveTab { get; set; }
		public string Caption { get; set; }
		public void Close() { }
		public dynamic Control { get; set; }
		public dynamic Menu { get; set; }
		public static dynamic Options { get; set; }
		public global::System.Drawing.Size PreferredSize { get; set; }
		public static dynamic Project { get; set; }
		public void SetTabVisibility(object p0, object p1) { }
		public dynamic StationVCManager { get; set; }
		public bool Visible { get; set; }
	}

	public enum TPEventType
	{
		TP_CLOSE, TP_INSTRUCTION, TP_READ
	}

	public delegate void TrackCommandBarControlEventHandler(object sender, global::RobotStudio.Services.Controller.TrackCommandBarControlEventArgs e);

	public partial class TreeImageHelper
	{
		public static global::System.Windows.Media.ImageSource GetImage(object p0) { return default; }
	}

	public partial class UpdateCommandUIEventArgs
	{
		public bool Checked { get; set; }
		public bool Enabled { get; set; }
		public string Id { get; set; }
		public bool Visible { get; set; }
	}

	public delegate void UpdateCommandUIEventHandler(object sender, global::ABB.Robotics.RobotStudio.Stations.UpdateCommandUIEventArgs e);

	public partial class UsageLogger
	{
		public static void Log(object p0, object p1) { }
	}

	public enum VCCfgLoadMode
	{
		cnfIOlist
	}

	public enum VCElogType
	{
		elogError, elogWarning
	}

	public partial class VcProjectHelper
	{
		public static global::System.Threading.Tasks.Task RecreateOrRestoreProjectControllerIfNeeded(object p0, object p1, object p2) { return default; }
	}

	public partial class VfpLauncher
	{
		public static global::System.Threading.Tasks.Task CloseVFP(object p0) { return default; }
		public static global::System.Threading.Tasks.Task CloseVFP(object p0, object p1) { return default; }
	}

	public partial class ViewModelBase
	{
		public void Notify(object p0) { }
	}

	public enum VirtualControllerRestartMode
	{
		Automatic, ColdConfigured, ColdStart, Default, Initialize, NoRestart, NotStarted, PowerOn, Recovery, Reset, Restart, Warm
	}

	public partial class VmIOSignal
	{
		public VmIOSignal(object p0, object p1, object p2, object p3) { }
		public dynamic Connection { get; set; }
		public string Name { get; set; }
		public dynamic SignalObject { get; set; }
		public global::System.Threading.Tasks.Task Subscribe(object p0) { return default; }
		public string Type { get; set; }
		public string Unit { get; set; }
	}

	public partial class WinFormsUtils
	{
		public static void AdjustDropDown(object p0) { }
		public static void ScaleColumns(object p0) { }
	}

	public partial class WizardEventArgs
	{
	}

	public partial class WizardPage
	{
		public WizardPage() { }
		public dynamic Controls { get; set; }
		public bool Header { get; set; }
		public global::System.Drawing.Color HeaderBackgroundColor { get; set; }
		public global::System.Drawing.Font HeaderFont { get; set; }
		public bool HeaderImageVisible { get; set; }
		public string Name { get; set; }
		public void PerformLayout() { }
		public int PreviousPage { get; set; }
		public void ResumeLayout(object p0) { }
		public global::System.Drawing.Font SubTitleFont { get; set; }
		public void SuspendLayout() { }
	}

	public partial class WpfDialog
	{
		public static bool Show(object p0, object p1) { return default; }
	}

	public partial class CommandBarGalleryPopup_GalleryControls : global::System.Collections.Generic.List<global::ValleTia.EnvironmentAPI.CommandBarControl>
	{
	}

	public partial class CommandBarPopup_Controls
	{
		public bool Contains() => default;
		public int IndexOf() => default;
		public void Insert() { }
		public void Remove() { }
	}

	public partial class ProductInformation_ProductIdentity
	{
		public dynamic Version { get; set; }
	}

	public partial class ProductManifestReader_ProductManifestFileReader
	{
		public dynamic GetFeatureInformation() => default;
	}

	public partial class RapidCommandHandler_Instance
	{
		public void OnControllerDisconnected() { }
		public void OnControllerRemoved() { }
		public void OnOfflineControllerStarted() { }
	}

	public partial class RasSentence_Tokens_Item
	{
		public dynamic Strings { get; set; }
		public dynamic Type { get; set; }
	}

	public partial class RasSentence_Tokens_Item_Strings
	{
		public string this[object key] { get => default; set { } }
	}

	public partial class RegexHelper_Match_out2 : global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, string>>
	{
	}

	public partial class RobIOSignalProperties_LogicalValue
	{
		public int AnalogValue { get; set; }
		public decimal DigitalValue { get; set; }
	}

	public partial class RobotOptionReplacer_InfoMessage
	{
		public dynamic AddedVirtualLicense { get; set; }
	}

	public partial class RpkFinder_CreateAsync_Result
	{
		public global::System.Collections.Generic.IEnumerable<global::ABB.Robotics.RobotStudio.Stations.RpkInfo> GetProducts() => default;
	}

	public partial class RpkInfo_PackageComponent
	{
		public dynamic Package { get; set; }
	}

	public partial class RpkInfo_ProductInformation
	{
		public dynamic ProductIdentity { get; set; }
	}

	public partial class RpkInfo_ProductInformation_ProductIdentity
	{
		public dynamic Version { get; set; }
	}

	public partial class RpkInfo_UnpackedDirectory
	{
		public dynamic Parent { get; set; }
	}

	public partial class RpkInfo_UnpackedDirectory_Parent
	{
		public string FullName { get; set; }
	}

	public partial class SelectorInfoVm_Items
	{
		public int IndexOf() => default;
	}

	public partial class SelectorInfoVm_Items_Item
	{
		public dynamic Features { get; set; }
	}

	public partial class SelectorInfoVm_Items_Item_Features
	{
		public int Count { get; set; }
	}

	public partial class SelectorInfoVm_Items_Item_Features_Item
	{
		public string OptionID { get; set; }
	}

	public partial class SettingsManager_GetSettings2
	{
		public dynamic Products { get; set; }
	}

	public partial class SettingsManager_GetSettings2_Products_Item
	{
		public dynamic ProductManifestStream { get; set; }
	}

	public partial class SyncLogMessage_StringArguments
	{
		public void CopyTo() { }
		public int Count { get; set; }
	}

	public partial class TemplateSystemRpk_ModelNames
	{
		public dynamic Contains() => default;
	}

	public partial class ToolWindow_Menu
	{
		public dynamic Controls { get; set; }
	}

	public partial class ToolWindow_Menu_Controls
	{
		public void Add() { }
	}

	public partial class ToolWindow_Options
	{
		public bool GetValue() => default;
	}

	public partial class ToolWindow_Project
	{
		public global::ABB.Robotics.RobotStudio.Stations.Station ActiveProject { get; set; }
		// ?? ActiveProjectChanged event System.EventHandler
	}

	public partial class ToolWindow_StationVCManager
	{
		// ?? ControllerAddedEvent event ValleTia.Controller.ControllerAddedToManagerEventHandler
		// ?? ControllerRemovedEvent event ValleTia.Controller.ControllerRemovedFromManagerEventHandler
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller GetControllerFromSystemPath() => default;
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller GetSelectedController() => default;
	}

	public partial class VmIOSignal_Connection
	{
		public bool CheckVersion() => default;
		public dynamic IO { get; set; }
		public bool IsConnected { get; set; }
	}

	public partial class VmIOSignal_Connection_IO
	{
		public global::System.Threading.Tasks.Task WriteIOSignal() => default;
	}

	public partial class VmIOSignal_SignalObject
	{
		public global::RobotStudio.Services.RobApi.Retained.RobIOSignalValue LogicalValue { get; set; }
	}

	public partial class WizardPage_Controls
	{
		public void Add() { }
	}

}
