// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.Controller
{
	public partial class ControllerReferenceChangedEventArgs
	{
		public dynamic Controller { get; set; }
	}

	public delegate void ControllerReferenceChangedEventHandler(object sender, global::RobotStudio.Services.Controller.ControllerReferenceChangedEventArgs e);

	public partial class ControllerService
	{
		public static event global::System.Action<global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller> Irc5ControllerAdded;
		public static event global::System.Action<global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller> Irc5ControllerRemoved;
		public static dynamic MapControllerAsync { get; set; }
		public static dynamic SynchronizeConnections(object p0) { return default; }
	}

	public partial class ControllerWindowServices
	{
		public static void CloseControllerWindows(object p0) { }
	}

	public interface IIsInputOk
	{
	}

	public interface ILgRobController
	{
		void InitializeControllerConnection();
		int IsControllerInitialized();
	}

	public partial class InstructionTemplates
	{
		public static dynamic InstructionDefinitionDocument { get; set; }
	}

	public partial class MapControllerArgs
	{
		public bool CheckBaseFrame { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller Ctrl { get; set; }
		public bool IgnoreLibraryCheck { get; set; }
		public dynamic Mechs { get; set; }
		public bool RestartNeeded { get; set; }
	}

	public enum RobCfgLoadMode
	{
		Add, Replace, ReplaceAll
	}

	public enum RobControllerExecutionState
	{
		Running, Unknown
	}

	public enum RobControllerOperatingMode
	{
		Auto, AutoChange, ManFullSpeed, ManReduced, ManReducedChange, Unknown
	}

	public partial class RobInstallProgramInfo
	{
		public dynamic bstrTitle { get; set; }
		public dynamic wBuild { get; set; }
		public int wMajor { get; set; }
		public int wMinor { get; set; }
		public dynamic wRevision { get; set; }
	}

	public enum RobTaskState
	{
		Ready, Started
	}

	public partial class Simulator
	{
		public static dynamic ActiveConfiguration { get; set; }
		public static event global::System.Action<object, global::System.EventArgs> ProcessTimerEnableChanged;
		public static bool ProcessTimerEnabled { get; set; }
		public static event global::System.Action<object, global::System.EventArgs> ProcessTimerReset;
		public static void ResetProcessTimer() { }
		public static global::ABB.Robotics.RobotStudio.Stations.SimulationState State { get; set; }
	}

	public partial class StationsHelper
	{
		public static void MoveControllerDataToStation(object p0, object p1) { }
		public static void ResetDirtyFlag(object p0) { }
	}

	public enum SystemState
	{
		Active, Auto, Connecting, Inactive, Initialized, NotRunning, NotStarted, Restarting, Started, Starting, Stopped, Stopping
	}

	public partial class TrackCommandBarControlEventArgs
	{
		public string DisabledReason { get; set; }
	}

	public partial class VcConfigurationData
	{
		public dynamic Arms { get; set; }
		public global::System.Collections.Generic.Dictionary<string, global::RobotStudio.Services.Controller.VcConfigurationData.CfgConnectedMechUnits> ConnectedMechUnits { get; set; }
		public dynamic Conveyors { get; set; }
		public global::ABB.Robotics.Math.Matrix4 GetArmPosition(object p0, object p1) { return default; }
		public void GetJointLimits(object p0, object p1, out double p2, out double p3, out double p4) { p2 = default; p3 = default; p4 = default; }
		public string[] GetMechUnitArms(object p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RobBaseFrameType GetMechUnitBaseFrameType(object p0) { return default; }
		public string[] GetMechUnitJointNames(object p0) { return default; }
		public global::RobotStudio.Services.Controller.VcConfigurationData_GetMechUnitNames GetMechUnitNames(object p0) { return default; }
		public int GetMechUnitNumJoints(object p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.Quaternion GetMechUnitOrientation(object p0) { return default; }
		public global::ABB.Robotics.Math.Vector3 GetMechUnitPosition(object p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RobMechUnitType GetMechUnitType(object p0) { return default; }
		public string GetRobotOrSingleName(object p0) { return default; }
		public dynamic GetSingleNames(object p0) { return default; }
		public bool IsMultiSingle(object p0) { return default; }
		public dynamic MechanismData { get; set; }
		public dynamic MechUnits { get; set; }
		public static dynamic MultiMoveOptionType { get; set; }
		public dynamic MultiMoveType { get; set; }
		public global::RobotStudio.Services.Controller.VcConfigurationData_Options Options { get; set; }
		public dynamic Tasks { get; set; }
		public bool UseArmPose(object p0) { return default; }
		public class CfgConnectedMechUnits
		{
			public dynamic MechUnits { get; set; }
		}
		public class CfgConveyor
		{
		}
		public class CfgTask
		{
			public bool IsMotionTask { get; set; }
			public dynamic MechUnitGroup { get; set; }
			public string Name { get; set; }
		}
	}

	public partial class VcManager
	{
		public static void AddController(object p0) { }
		public static void AddMechInstance_MechUnitMapping(object p0, object p1, object p2, object p3) { }
		public static void AddMechInstanceMechUnitMapping(object p0, object p1, object p2, object p3) { }
		public static void AddNullMechMechUnitMapping(object p0, object p1) { }
		public static bool AreEqual(object p0, object p1, object p2, object p3, object p4) { return default; }
		public static global::ABB.Robotics.Math.Matrix4 CalculateMechanismPosition(object p0, object p1) { return default; }
		public static global::ABB.Robotics.Math.Matrix4 CalculateMechPosition(object p0, object p1) { return default; }
		public static void ChangeJointIndexInMechUnit(object p0, object p1, object p2) { }
		public static void ChangeMechanismInMechUnits(object p0, object p1, object p2) { }
		public static event global::System.Action<global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller, global::Interop.LgVCHelper.LgVCExecutionState> ExecutionStateChanged;
		public static global::RobotStudio.Services.Controller.VcConfigurationData GetConfigData(object p0) { return default; }
		public static void GetCurrentMechUnitCalibPosition(object p0, out global::ABB.Robotics.Math.Matrix4 p1) { p1 = default; }
		public static global::Interop.LgVCHelper.ILgVCHelper GetVCHelper(object p0) { return default; }
		public static void Init() { }
		public static bool IsBaseFrameUpdated(object p0, object p1) { return default; }
		public static global::System.Threading.Tasks.Task<bool> RemoveAbsAcc(object p0) { return default; }
		public static void RemoveController(object p0) { }
		public static void RemoveMechUnit(object p0) { }
		public static void Restart(object p0, object p1) { }
		public static global::System.Threading.Tasks.Task ShutdownController(object p0) { return default; }
		public static bool UpdateConveyorParameters(object p0) { return default; }
	}

	public partial class VirtualControllerReference
	{
		public VirtualControllerReference(object p0, object p1) { }
		public bool IsStationController { get; set; }
		public string SystemPath { get; set; }
	}

	public partial class CfgConnectedMechUnits_MechUnits
	{
		public string this[object key] { get => default; set { } }
	}

	public partial class ControllerReferenceChangedEventArgs_Controller
	{
		public global::RobotStudio.Services.RobApi.RobControllerConnection RobControllerConnection { get; set; }
	}

	public partial class InstructionTemplates_InstructionDefinitionDocument
	{
		public dynamic FromXml() => default;
	}

	public partial class InstructionTemplates_InstructionDefinitionDocument_FromXml
	{
		public dynamic Apply() => default;
	}

	public partial class InstructionTemplates_InstructionDefinitionDocument_FromXml_Apply
	{
		public global::System.Collections.Generic.IEnumerable<dynamic> MissingSymbols { get; set; }
	}

	public partial class Simulator_ActiveConfiguration
	{
		public dynamic SimulatedObjects { get; set; }
	}

	public partial class Simulator_ActiveConfiguration_SimulatedObjects
	{
		public void Add() { }
		public bool Contains() => default;
		public void Remove() { }
	}

	public partial class VcConfigurationData_Arms
	{
		public dynamic this[object key] { get => default; set { } }
	}

	public partial class VcConfigurationData_Arms_Item
	{
		public string CustomLoad { get; set; }
	}

	public partial class VcConfigurationData_Conveyors
	{
		public bool TryGetValue() => default;
	}

	public partial class VcConfigurationData_GetMechUnitNames : global::System.Collections.Generic.List<string>
	{
	}

	public partial class VcConfigurationData_MechanismData
	{
		public void GetTrackType() { }
		public dynamic Manipulators { get; set; }
	}

	public partial class VcConfigurationData_MechanismData_Manipulators : global::System.Collections.Generic.List<dynamic>
	{
	}

	public partial class VcConfigurationData_MechanismData_Manipulators_Item
	{
		public string LibraryType { get; set; }
		public dynamic MechUnitNames { get; set; }
		public string MovedByMechUnitName { get; set; }
		public int NumAxis { get; set; }
	}

	public partial class VcConfigurationData_MechanismData_Manipulators_Item_MechUnitNames
	{
		public string this[object key] { get => default; set { } }
	}

	public partial class VcConfigurationData_MechUnits
	{
		public global::System.Collections.ICollection Keys { get; set; }
	}

	public partial class VcConfigurationData_MultiMoveOptionType
	{
		public dynamic MultiMove { get; set; }
		public dynamic MultiTask { get; set; }
	}

	public partial class VcConfigurationData_Options : global::System.Collections.Generic.List<string>
	{
	}

	public partial class VcConfigurationData_Tasks : global::System.Collections.Generic.List<global::RobotStudio.Services.Controller.VcConfigurationData.CfgTask>
	{
		public int Count { get; set; }
		public dynamic this[object key] { get => default; set { } }
	}

	public partial class VcConfigurationData_Tasks_Item
	{
		public bool IsMotionTask { get; set; }
		public string Name { get; set; }
	}

}
