// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.RobApi
{
	public partial class ControllerObjectReference : global::ABB.Robotics.RobotStudio.Stations.Mechanism
	{
		public dynamic Name { get; set; }
		public global::RobotStudio.Services.Rapid.ControllerObjectType ObjectType { get; set; }
		public string SystemIdString { get; set; }
	}

	public partial class IOSignalChangedEventArgs
	{
		public global::ABB.Robotics.RobotStudio.Stations.IOSignal Signal { get; set; }
	}

	public interface ITemplateItem
	{
	}

	public enum PackageComponentType
	{
		Library, Robot
	}

	public partial class RobApiException : global::System.Exception
	{
		public global::ABB.Robotics.RobotStudio.Stations.RobHResult RobHResult { get; set; }
	}

	public partial class RobApiLogger
	{
		public static void LogRobApiException(object p0, object p1, object p2) { }
	}

	public partial class RobControllerConnection
	{
		public bool CheckVersion(object p0, object p1, object p2) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.IRobConfiguration Configuration { get; set; }
		public event global::System.EventHandler ConnectionStateChanged;
		public dynamic Controller { get; set; }
		public dynamic GetRetained() { return default; }
		public dynamic GetRobServices() { return default; }
		public dynamic IO { get; set; }
		public bool IsConnected { get; set; }
		public dynamic MastershipHelper { get; set; }
		public dynamic Motion { get; set; }
		public dynamic Rapid { get; set; }
		public global::System.Threading.Tasks.Task TryUnsubscribe(object p0) { return default; }
	}

	public enum RobControllerState
	{
		GuardStop, Motoroff, SysFail
	}

	public partial class RobInstall
	{
		public static global::RobotStudio.Services.RobApi.VCPathError CheckVCPath(object p0, object p1, object p2) { return default; }
		public static dynamic GetAllMedias() { return default; }
		public static dynamic GetAllMedias(object p0) { return default; }
		public static string GetMediaPoolPath() { return default; }
		public static bool IsValidSystemName(object p0) { return default; }
		public static global::System.Threading.Tasks.Task RunSystemBuilder(object p0) { return default; }
		public static dynamic ShowEditOptionsDialog(object p0, object p1) { return default; }
	}

	public partial class RobMediaVersion
	{
		public RobMediaVersion(object p0, object p1) { }
		public int Major { get; set; }
		public dynamic Minor { get; set; }
		// TODO operator !=
		// TODO operator <
		// TODO operator >=
		public dynamic Revision { get; set; }
		public static bool TryParse(object p0, out dynamic p1) { p1 = default; return default; }
	}

	public partial class RsPathProcedure : global::ABB.Robotics.RobotStudio.Stations.Mechanism
	{
		public RsPathProcedure(object p0) { }
		public dynamic GetInternalParentOfType() { return default; }
		public bool Local { get; set; }
		public string ModuleName { get; set; }
		public global::System.Threading.Tasks.Task MoveAlongAsync(object p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask Parent { get; set; }
		public void SetSynchronizeFlag(object p0) { }
	}

	public partial class RsTarget
	{
		public RsTarget(object p0, object p1) { }
		public dynamic RobTarget { get; set; }
		public dynamic Transform { get; set; }
	}

	public partial class SelectorInfo
	{
		public dynamic Caption { get; set; }
		public int GetSelection() { return default; }
		public dynamic Id { get; set; }
		public dynamic Items { get; set; }
		public void SetSelection(object p0) { }
	}

	public partial class VCPathError
	{
		public static dynamic ERR_ILLEGALPATH { get; set; }
		public static dynamic ERR_ILLEGALPATHCONCAT { get; set; }
		public static dynamic ERR_NETRESOURCE { get; set; }
		public bool HasFlag(object p0) { return default; }
	}

	public partial class RobControllerConnection_Controller
	{
		public global::System.Threading.Tasks.Task<dynamic> GetControllerInfoXml() => default;
		public dynamic IsOptionPresent() => default;
	}

	public partial class RobControllerConnection_Controller_IsOptionPresent
	{
		public bool Result { get; set; }
	}

	public partial class RobControllerConnection_GetRetained
	{
		public global::System.Threading.Tasks.Task<global::RobotStudio.Services.RobApi.RobControllerConnection_GetRetained_GetCfgType_Result> GetCfgType() => default;
		public global::System.Threading.Tasks.Task<global::RobotStudio.Services.RobApi.Retained.RobRetainedIOConfiguration> IOConfiguration { get; set; }
		public dynamic IOState { get; set; }
		public dynamic Rapid { get; set; }
		public dynamic State { get; set; }
	}

	public partial class RobControllerConnection_GetRetained_GetCfgType_Result
	{
		public dynamic Instances { get; set; }
	}

	public partial class RobControllerConnection_GetRetained_GetCfgType_Result_Instances_Item
	{
		public dynamic this[object key] { get => default; set { } }
	}

	public partial class RobControllerConnection_GetRetained_IOState
	{
		public dynamic PumpingResult() => default;
	}

	public partial class RobControllerConnection_GetRetained_IOState_PumpingResult
	{
		public global::ABB.Robotics.RobotStudio.Stations.RobIOUnitProperties GetIOUnitProperties() => default;
	}

	public partial class RobControllerConnection_GetRetained_Rapid
	{
		public global::RobotStudio.Services.Controller.RobControllerExecutionState ControllerExecutionState { get; set; }
		public dynamic Tasks { get; set; }
	}

	public partial class RobControllerConnection_GetRetained_Rapid_Tasks_Item
	{
		public dynamic Name { get; set; }
	}

	public partial class RobControllerConnection_GetRetained_State
	{
		public global::RobotStudio.Services.RobApi.RobControllerState ControllerState { get; set; }
		public global::RobotStudio.Services.Controller.RobControllerOperatingMode OperatingMode { get; set; }
	}

	public partial class RobControllerConnection_GetRobServices
	{
		public global::System.Threading.Tasks.Task BackupAsync() => default;
		public dynamic RestoreAsync() => default;
	}

	public partial class RobControllerConnection_IO
	{
		public global::System.Threading.Tasks.Task<global::ABB.Robotics.RobotStudio.Stations.RobIOSignalProperties> GetIOSignalProperties() => default;
		public dynamic SearchIOSignals() => default;
		public global::System.Threading.Tasks.Task<uint> SubscribeOnIOSignal() => default;
	}

	public partial class RobControllerConnection_MastershipHelper
	{
		public global::System.Threading.Tasks.Task ExecuteWithResourceAsync() => default;
	}

	public partial class RobControllerConnection_Motion
	{
		public global::System.Threading.Tasks.Task SetAxisPose() => default;
		public global::System.Threading.Tasks.Task SetBaseFrame() => default;
	}

	public partial class RobControllerConnection_Rapid
	{
		public global::System.Threading.Tasks.Task<dynamic> Build() => default;
		public global::System.Threading.Tasks.Task<global::RobotStudio.Services.RobApi.RobControllerConnection_Rapid_GetModuleAttributes_Result> GetModuleAttributes() => default;
		public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IEnumerable<global::ABB.Robotics.RobotStudio.Stations.RobModuleInfo>> GetModules() => default;
		public global::System.Threading.Tasks.Task<global::ABB.Robotics.RobotStudio.Stations.RobExecutionState> GetTaskExecutionState() => default;
		public global::System.Threading.Tasks.Task<global::RobotStudio.Services.RobApi.RobControllerConnection_Rapid_GetTasks_Result> GetTasks() => default;
		public global::System.Threading.Tasks.Task<global::RobotStudio.Services.Controller.RobTaskState> GetTaskState() => default;
		public global::System.Threading.Tasks.Task TrySyncPers() => default;
	}

	public partial class RobControllerConnection_Rapid_GetModuleAttributes_Result
	{
		public bool HasFlag() => default;
	}

	public partial class RobControllerConnection_Rapid_GetTasks_Result
	{
		public int Length { get; set; }
		public dynamic this[object key] { get => default; set { } }
	}

	public partial class RobControllerConnection_Rapid_GetTasks_Result_Item
	{
		public dynamic Name { get; set; }
	}

	public partial class RobInstall_GetAllMedias_Item
	{
		public string Path { get; set; }
		public string Title { get; set; }
		public global::RobotStudio.Services.RobApi.RobMediaVersion Version { get; set; }
	}

	public partial class RobInstall_ShowEditOptionsDialog
	{
		public void Wait() { }
	}

	public partial class RsTarget_RobTarget
	{
		public global::ABB.Robotics.RobotStudio.Stations.ConfigurationStatus ConfigurationStatus { get; set; }
	}

	public partial class RsTarget_Transform
	{
		public global::ABB.Robotics.Math.Matrix4 GlobalMatrix { get; set; }
	}

	public partial class SelectorInfo_Caption
	{
		public string TrimEnd() => default;
	}

	public partial class SelectorInfo_Id
	{
		public dynamic Split() => default;
	}

	public partial class SelectorInfo_Id_Split
	{
		public dynamic this[object key] { get => default; set { } }
	}

	public partial class SelectorInfo_Items_Item
	{
		public dynamic Caption { get; set; }
	}

}
