// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.Stations
{
	public partial class Attachment
	{
		public global::RobotStudio.API.Internal.ProjectObject AttachmentChild { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism AttachmentParent { get; set; }
		public dynamic Offset { get; set; }
	}

	public partial class AttachmentModeler
	{
		public static void CreateBidirectionalAttachment(object p0, object p1, object p2, object p3) { }
	}

	public partial class ConfigurationData
	{
		public static global::System.Collections.Generic.IEqualityComparer<global::ABB.Robotics.RobotStudio.Stations.ConfigurationData> CompareCfg { get; set; }
		public dynamic GetJointValues() { return default; }
	}

	public partial class ConfigurationDistance
	{
		public ConfigurationDistance(object p0) { }
	}

	public enum ConfigurationStatus
	{
		NotDefined
	}

	public partial class ConveyorConfiguration
	{
		public static bool IsBaseFrameUpdated(object p0) { return default; }
		public static bool IsSetupUpdated(object p0) { return default; }
		public static bool IsTaskFrameAlignedConnection(object p0) { return default; }
		public static bool TryUpdateBaseFrameFromController(object p0) { return default; }
		public static global::System.Threading.Tasks.Task UpdateBaseFrameFromConnection(object p0) { return default; }
		public static void UpdateConnectionFromController(object p0) { }
	}

	public partial class ConveyorHelper
	{
		public static global::ABB.Robotics.RobotStudio.Stations.Forms.ConveyorConnection GetConnection(object p0, object p1) { return default; }
	}

	public partial class ElementServices
	{
		public static void MoveTaskContent(object p0, object p1) { }
	}

	public partial class Flange
	{
		public global::RobotStudio.API.Internal.ProjectObject Link { get; set; }
	}

	public enum FreehandMode
	{
		MoveFrame
	}

	public enum GfxChange
	{
		Changed, Updated
	}

	public partial class GfxEvents
	{
		public static void NotifyChange(object p0, object p1) { }
		public static void NotifyChange(object p0, object p1, object p2) { }
	}

	public partial class GraphicComponent : global::RobotStudio.API.Internal.ProjectObject
	{
		public dynamic ChildInstances { get; set; }
		public static global::ABB.Robotics.RobotStudio.Stations.GraphicComponent ImportXml(object p0, object p1) { return default; }
		public static global::System.Threading.Tasks.Task<global::ABB.Robotics.RobotStudio.Stations.GraphicComponent> ImportXmlAsync(object p0, object p1, object p2) { return default; }
		public dynamic Library { get; set; }
		public string Name { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Station Parent { get; set; }
		public string UniqueId { get; set; }
	}

	public partial class GraphicPicker
	{
		public static event global::System.Action<object, global::RobotStudio.Services.Systems.AfterFreehandEventArgs> AfterFreehand;
		public global::ABB.Robotics.RobotStudio.Stations.FreehandMode FreehandMode { get; set; }
	}

	public interface IExternalAxis
	{
	}

	public partial class IOSignal
	{
		public IOSignal(object p0, object p1) { }
		public bool AutoReset { get; set; }
		public string Description { get; set; }
		public global::System.TypeCode GetValueType() { return default; }
		public dynamic MaxValue { get; set; }
		public dynamic MinValue { get; set; }
		public string Name { get; set; }
		public global::ABB.Robotics.RobotStudio.IHasIOSignals Parent { get; set; }
		public bool ReadOnly { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.IOSignalType SignalType { get; set; }
		public void TrySetValue(object p0) { }
		public bool UIVisible { get; set; }
		public int Value { get; set; }
	}

	public delegate void IOSignalChangedEventHandler(object sender, global::RobotStudio.Services.RobApi.IOSignalChangedEventArgs e);

	public enum IOSignalType
	{
		AnalogInput, AnalogOutput, DigitalGroupInput, DigitalGroupOutput, DigitalInput, DigitalOutput, GroupInput, GroupOutput
	}

	public interface IRobConfiguration
	{
		global::System.Threading.Tasks.Task<string> GetAttributeValue(object p0, object p1, object p2, object p3, object p4);
		global::System.Threading.Tasks.Task<dynamic> GetInstanceNames(object p0, object p1);
		global::System.Threading.Tasks.Task Load(object p0, object p1);
		global::System.Threading.Tasks.Task SetAttributeValue(object p0, object p1, object p2, object p3, object p4);
		global::System.Threading.Tasks.Task<dynamic> TryGetAttributeValue(object p0, object p1, object p2, object p3, object p4);
		global::System.Threading.Tasks.Task<string[]> TryGetInstanceNames(object p0, object p1);
	}

	public partial class KinematicsFlags
	{
		public static dynamic Boolean1 { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.KinematicsFlags None { get; set; }
		public static dynamic Robot { get; set; }
	}

	public partial class LibraryInfo
	{
		public LibraryInfo(object p0) { }
		public string LibraryId { get; set; }
	}

	public enum MechanicalUnitType
	{
		External, ExternalAxis, GantryRobot, Mech, Mechanical, Positioner, Robot, RobotArm, RobotArmSingle, RobotSingle, SingleMover, TcpRobot, Workobject
	}

	public partial class Mechanism : global::ABB.Robotics.RobotStudio.Stations.GraphicComponent
	{
		public dynamic AdditionalComponents { get; set; }
		public void AttachToFlange(object p0, object p1, object p2) { }
		public dynamic Attributes { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Station ContainingProject { get; set; }
		public dynamic DisplayName { get; set; }
		public global::System.Collections.Generic.IEnumerable<int> GetActiveJoints() { return default; }
		public dynamic GetAllConfigurationsAsync(object p0) { return default; }
		public dynamic GetAttachedChildren(object p0) { return default; }
		public dynamic GetAttachmentParent() { return default; }
		public global::ABB.Robotics.Math.Matrix4 GetCalibrationPosition(object p0) { return default; }
		public global::ABB.Robotics.Math.Matrix4 GetCalibrationPositionInMechanismCoords(object p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.ConfigurationData GetConfiguration() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.MechanismDef GetDefinition() { return default; }
		public dynamic GetFlange(object p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.Flange[] GetFlanges() { return default; }
		public dynamic GetGroupPeers() { return default; }
		public dynamic GetGroupPeers(object p0) { return default; }
		public double[] GetHomePosition() { return default; }
		public dynamic GetJointTypes() { return default; }
		public double[] GetJointValues() { return default; }
		public bool GetParentJoint(object p0, out int p1) { p1 = default; return default; }
		public void GetStaticJointLimits(out double[] p0, out double[] p1) { p0 = default; p1 = default; }
		public double[] GetSyncPosition() { return default; }
		public dynamic GetTransitionTimes() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism_GetUserDefinedJointPositions GetUserDefinedJointPositions() { return default; }
		public dynamic GraphicComponents { get; set; }
		public bool IsPalletizerType() { return default; }
		public bool IsPickerType() { return default; }
		public bool IsScaraType() { return default; }
		public dynamic KinematicsFlags { get; set; }
		public global::ABB.Robotics.RobotStudio.Project Library { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.MechanismType MechanismType { get; set; }
		public global::ABB.Robotics.Math.Matrix4 ModelBaseFrame { get; set; }
		public string ModelName { get; set; }
		public void MoveToPose(object p0) { }
		public bool MultiAxisRobot { get; set; }
		public string Name { get; set; }
		public int NumActiveJoints { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Station Parent { get; set; }
		public void SetCalibrationPosition(object p0, object p1) { }
		public bool SetJointLimits(object p0, object p1, object p2) { return default; }
		public void SetJointModelOffset(object p0, object p1) { }
		public void SetJointValues(object p0, object p1) { }
		public global::System.Threading.Tasks.Task SetJointValuesAsync(object p0, object p1) { return default; }
		public void SetTransitionTimes(object p0) { }
		public void SetUserDefinedJointPositions(object p0) { }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask Task { get; set; }
		public dynamic Transform { get; set; }
		public string UniqueId { get; set; }
	}

	public partial class MechanismBuilder
	{
		public MechanismBuilder(object p0) { }
		public void AddFlange(object p0, object p1, object p2, object p3) { }
		public void AddJoint(object p0, object p1, object p2, object p3, object p4, object p5) { }
		public void AddLink(object p0, object p1) { }
		public global::ABB.Robotics.Math.Matrix4 BaseFrame { get; set; }
		public string BaseLink { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism CompileMechanism() { return default; }
		public dynamic KinematicsFlags { get; set; }
		public string ModelName { get; set; }
		public void SetCalibrationPosition(object p0) { }
		public void SetJointLimit(object p0, object p1, object p2) { }
		public void SetJointMask(object p0) { }
		public void SetSyncJointPosition(object p0) { }
	}

	public partial class MechanismDef
	{
		public dynamic Attributes { get; set; }
		public dynamic ForwardKinematics { get; set; }
	}

	public partial class MechanismHelper
	{
		public static void SetCalibrationPosition(object p0, object p1, object p2) { }
	}

	public enum MechanismType
	{
		ConstantTransformation, ExternalAxes, ExternalAxis, ExternalMechanicalUnit, IndependentJointRobot, IndependentMovable, Meca, MechanicalDevice, Positioner, RigidBody, Robot, RobotArm, TaskFrame, Tool, TrackMotion
	}

	public partial class Part
	{
		public global::ABB.Robotics.RobotStudio.Stations.Part Copy() { return default; }
		public void Delete() { }
		public static global::ABB.Robotics.RobotStudio.Stations.Part Load(object p0) { return default; }
		public dynamic Mesh { get; set; }
		public string Name { get; set; }
		public dynamic Transform { get; set; }
	}

	public partial class PhysicsMotionControl
	{
	}

	public partial class ProjectObjectChangedEventArgs
	{
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism ChangedObject { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.ProjectObjectChangeType ChangeType { get; set; }
	}

	public enum ProjectObjectChangeType
	{
		BaseFrameChanged
	}

	public partial class ProjectObjectRemovedEventArgs
	{
		public dynamic RemovedObject { get; set; }
	}

	public partial class Quaternion
	{
	}

	public partial class RobTypePose
	{
		public RobTypePose() { }
		public dynamic rot { get; set; }
		public dynamic trans { get; set; }
	}

	public partial class RsInstructionArgument
	{
		public string Value { get; set; }
	}

	public partial class RsIrc5Controller : global::RobotStudio.API.Internal.ProjectObject
	{
		public RsIrc5Controller(object p0) { }
		public global::ABB.Robotics.RobotStudio.Stations.Station ContainingProject { get; set; }
		public dynamic ControllerConnection { get; set; }
		public dynamic ConveyorEncoderUnits { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RsMechanicalUnit[] FindMechanicalUnitsByMechanism(object p0) { return default; }
		public global::RobotStudio.Services.Controller.VcConfigurationData GetConfigData() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.Forms.ConveyorConnection GetConnection(object p0) { return default; }
		public global::RobotStudio.Services.RobApi.RobControllerConnection GetControllerConnection() { return default; }
		public int GetExecutionState() { return default; }
		public bool IsControllerInSysFail() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller_MechanicalUnits MechanicalUnits { get; set; }
		public dynamic Name { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller_NonMotionTasks NonMotionTasks { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Station Parent { get; set; }
		public double ProcessTime { get; set; }
		public global::System.Collections.Generic.IEnumerable<global::ABB.Robotics.RobotStudio.Stations.RsTask> SetFrameToTask(object p0, object p1) { return default; }
		public void SetMappingState(object p0) { }
		public void SetSystemState(object p0) { }
		public global::System.Collections.Generic.IEnumerable<global::ABB.Robotics.RobotStudio.Stations.RsTask> SetTaskFrameTransform(object p0, object p1) { return default; }
		public global::System.Collections.Generic.IEnumerable<global::ABB.Robotics.RobotStudio.Stations.RsTask> SetTaskFrameTransform(object p0, object p1, object p2) { return default; }
		public global::System.Threading.Tasks.Task StartAsync(object p0) { return default; }
		public global::System.Threading.Tasks.Task StartAsync(object p0, object p1, object p2) { return default; }
		public bool StopAtBreakpoints { get; set; }
		public string SystemId { get; set; }
		public string SystemPath { get; set; }
		public global::RobotStudio.Services.Controller.SystemState SystemState { get; set; }
		public event global::System.Action<object, global::System.EventArgs> SystemStateChanged;
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller_Tasks Tasks { get; set; }
	}

	public partial class RsMechanicalUnit
	{
		public dynamic Attributes { get; set; }
		public int[] GetActiveJoints() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsMechanicalUnit GetBaseFrameMovedBy() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.Forms.ConveyorConnection GetConveyorConnection() { return default; }
		public dynamic GetDefaultFlange() { return default; }
		public int[] GetLogicalAxis() { return default; }
		public int[] GetMechanismJointIndex() { return default; }
		public global::ABB.Robotics.Math.Matrix4 GetMechUnitOldBaseFrame() { return default; }
		public string GetRobotSingleName() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask GetTask() { return default; }
		public bool IsConveyor() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.MechanicalUnitType MechanicalUnitType { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism Mechanism { get; set; }
		public string Name { get; set; }
		public void SetBaseFrame(object p0, object p1) { }
		public global::System.Threading.Tasks.Task SetBaseFrameAsync(object p0, object p1) { return default; }
	}

	public partial class RsMoveInstruction : global::ABB.Robotics.RobotStudio.Stations.Mechanism
	{
		public global::System.Threading.Tasks.Task MoveToAsync(object p0) { return default; }
		public dynamic Parent { get; set; }
	}

	public enum RsPointType
	{
		JointTarget, NormalOrigin, NotAPoint, RobTarget, RoutineRoundDataRoutine
	}

	public partial class RsTask : global::ABB.Robotics.RobotStudio.Stations.Mechanism
	{
		public global::ABB.Robotics.RobotStudio.RsToolData ActiveTool { get; set; }
		public global::RobotStudio.API.Internal.RsWorkObject ActiveWorkObject { get; set; }
		public dynamic DataDeclarations { get; set; }
		public global::RobotStudio.API.Internal.RsWorkObject FindDataDeclarationFromModuleScope(object p0, object p1) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask_FindDataDeclarationsByType FindDataDeclarationsByType(object p0) { return default; }
		public dynamic FindFirstTargetByWorkObject(object p0) { return default; }
		public global::RobotStudio.Services.RobApi.RsPathProcedure FindPathProcedureFromModuleScope(object p0, object p1) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask_FindTargetsByWorkObject FindTargetsByWorkObject(object p0) { return default; }
		public global::ABB.Robotics.Math.Matrix4 Frame { get; set; }
		public dynamic GetMechanicalUnits() { return default; }
		public dynamic InstructionDescriptions { get; set; }
		public bool IsMotionTask { get; set; }
		public bool IsValidRapidNameInModuleScope(object p0, object p1) { return default; }
		public bool IsValidRapidNameInTaskScope(object p0) { return default; }
		public void JumpHome() { }
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism Mechanism { get; set; }
		public string Name { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller Parent { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask_PathProcedures PathProcedures { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask_Targets Targets { get; set; }
	}

	public partial class SelectedObjects
	{
		public static global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller SingleSelectedObject { get; set; }
	}

	public enum SimulationState
	{
		Paused, Running
	}

	public partial class Station : global::RobotStudio.API.Internal.ProjectObject
	{
		public static global::ABB.Robotics.RobotStudio.Stations.Station ActiveStation { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask ActiveTask { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Station_Attachments Attachments { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask DefaultTask { get; set; }
		public dynamic FileInfo { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.ProjectFormat Format { get; set; }
		public global::RobotStudio.API.Internal.ProjectObject GetObjectFromUniqueId(object p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.Station_GraphicComponents GraphicComponents { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Station_IOSignals IOSignals { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Station_Irc5Controllers Irc5Controllers { get; set; }
		public bool IsDirty { get; set; }
		public event global::System.Action<object, global::ABB.Robotics.RobotStudio.Stations.ProjectObjectRemovedEventArgs> ProjectObjectRemoved;
		public void SaveCopyAs(object p0) { }
		public dynamic Selection { get; set; }
		public static void UpdateGraphics() { }
		public static void UpdateGraphics(object p0) { }
	}

	public partial class SystemId
	{
		public SystemId(object p0) { }
	}

	public partial class UndoContext
	{
		public static void BeginUndoStep(object p0) { }
		public static void EndUndoStep() { }
	}

	public partial class GraphicComponent_Library
	{
		public dynamic FileInfo { get; set; }
	}

	public partial class GraphicComponent_Library_FileInfo
	{
		public string FullName { get; set; }
	}

	public partial class Mechanism_AdditionalComponents
	{
		public void Add() { }
	}

	public partial class Mechanism_Attributes
	{
		public void Add() { }
		public bool ContainsAttributeKey() => default;
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller Get() => default;
		public dynamic Remove() => default;
		public bool TryGetValue() => default;
	}

	public partial class Mechanism_GetAllConfigurationsAsync
	{
		public dynamic PumpingResult() => default;
	}

	public partial class Mechanism_GetAttachedChildren
	{
		public int Length { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism this[object key] { get => default; set { } }
	}

	public partial class Mechanism_GetAttachmentParent
	{
		public dynamic Parent { get; set; }
	}

	public partial class Mechanism_GetFlange
	{
		public global::RobotStudio.API.Internal.ProjectObject Link { get; set; }
		public dynamic Offset { get; set; }
	}

	public partial class Mechanism_GetFlange_Offset
	{
		public dynamic Inverse() => default;
	}

	public partial class Mechanism_GetJointTypes
	{
		public int Length { get; set; }
		public global::ValleTia.GUISupport.JointType this[object key] { get => default; set { } }
	}

	public partial class Mechanism_GetTransitionTimes : global::System.Collections.Generic.List<dynamic>
	{
	}

	public partial class Mechanism_GetTransitionTimes_Item
	{
		public dynamic Key { get; set; }
		public double Value { get; set; }
	}

	public partial class Mechanism_GetTransitionTimes_Item_Key
	{
		public string this[object key] { get => default; set { } }
	}

	public partial class Mechanism_GetUserDefinedJointPositions : global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, double[]>>
	{
	}

	public partial class Mechanism_GraphicComponents
	{
		public int Count { get; set; }
		public dynamic this[object key] { get => default; set { } }
	}

	public partial class Mechanism_GraphicComponents_Item
	{
		public dynamic Transform { get; set; }
	}

	public partial class Mechanism_GraphicComponents_Item_Transform
	{
		public global::ABB.Robotics.Math.Matrix4 Matrix { get; set; }
	}

	public partial class Mechanism_Transform
	{
		public global::ABB.Robotics.Math.Matrix4 GlobalMatrix { get; set; }
		public global::ABB.Robotics.Math.Matrix4 Matrix { get; set; }
	}

	public partial class MechanismDef_Attributes
	{
		public bool TryGetValue() => default;
	}

	public partial class MechanismDef_Attributes_TryGetValue_out1
	{
		public global::ABB.Robotics.RobotStudio.Stations.MechanismDef_Attributes_TryGetValue_out1_Split Split() => default;
	}

	public partial class MechanismDef_Attributes_TryGetValue_out1_Split : global::System.Collections.Generic.List<string>
	{
	}

	public partial class MechanismDef_ForwardKinematics
	{
		public bool GetParentJoint() => default;
	}

	public partial class Part_Mesh
	{
		public dynamic Closest() => default;
		public void Rebuild() { }
	}

	public partial class Part_Mesh_Closest
	{
		public dynamic Bodies { get; set; }
		public void Transform() { }
	}

	public partial class Part_Mesh_Closest_Bodies : global::System.Collections.Generic.List<dynamic>
	{
		public void Add() { }
	}

	public partial class Part_Mesh_Closest_Bodies_Item
	{
		public dynamic Clone() => default;
	}

	public partial class Part_Mesh_Closest_Bodies_Item_Clone
	{
		public void Transform() { }
	}

	public partial class Part_Transform
	{
		public global::ABB.Robotics.Math.Matrix4 GlobalMatrix { get; set; }
	}

	public partial class RobTypePose_rot
	{
		public float q1 { get; set; }
		public float q2 { get; set; }
		public float q3 { get; set; }
		public float q4 { get; set; }
	}

	public partial class RobTypePose_trans
	{
		public float x { get; set; }
		public float y { get; set; }
		public float z { get; set; }
	}

	public partial class RsIrc5Controller_ControllerConnection
	{
		public global::RobotStudio.Services.RobApi.RobControllerConnection RobConnection { get; set; }
	}

	public partial class RsIrc5Controller_ConveyorEncoderUnits
	{
		public int Count { get; set; }
	}

	public partial class RsIrc5Controller_MechanicalUnits : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.RsMechanicalUnit>
	{
		public global::ABB.Robotics.RobotStudio.Stations.RsMechanicalUnit this[object key] { get => default; set { } }
		public bool TryGetMechanicalUnit() => default;
	}

	public partial class RsIrc5Controller_NonMotionTasks : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.RsTask>
	{
	}

	public partial class RsIrc5Controller_Tasks : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.RsTask>
	{
		public bool TryGetTask() => default;
	}

	public partial class RsMechanicalUnit_Attributes
	{
		public void Add() { }
		public bool ContainsAttributeKey() => default;
		public void Remove() { }
	}

	public partial class RsMechanicalUnit_GetDefaultFlange
	{
		public dynamic Value { get; set; }
	}

	public partial class RsMechanicalUnit_GetDefaultFlange_Value
	{
		public dynamic Link { get; set; }
		public dynamic Offset { get; set; }
	}

	public partial class RsMechanicalUnit_GetDefaultFlange_Value_Link
	{
		public dynamic Transform { get; set; }
	}

	public partial class RsMechanicalUnit_GetDefaultFlange_Value_Link_Transform
	{
		public global::ABB.Robotics.Math.Matrix4 Matrix { get; set; }
	}

	public partial class RsMoveInstruction_Parent
	{
		public global::ABB.Robotics.RobotStudio.Stations.RsTask Parent { get; set; }
	}

	public partial class RsTask_DataDeclarations
	{
		public void Add() { }
	}

	public partial class RsTask_FindDataDeclarationsByType : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.RsDataDeclaration>
	{
	}

	public partial class RsTask_FindTargetsByWorkObject : global::System.Collections.Generic.List<global::RobotStudio.Services.RobApi.RsTarget>
	{
	}

	public partial class RsTask_GetMechanicalUnits_Item
	{
		public dynamic Name { get; set; }
	}

	public partial class RsTask_InstructionDescriptions
	{
		public bool TryGetInstructionDescription() => default;
	}

	public partial class RsTask_InstructionDescriptions_TryGetInstructionDescription_out1
	{
		public dynamic FindInstructionParameter() => default;
	}

	public partial class RsTask_InstructionDescriptions_TryGetInstructionDescription_out1_FindInstructionParameter
	{
		public global::ABB.Robotics.RobotStudio.Stations.RsPointType PointType { get; set; }
	}

	public partial class RsTask_PathProcedures : global::System.Collections.Generic.List<global::RobotStudio.API.Internal.ProjectObject>
	{
		public void Add() { }
	}

	public partial class RsTask_Targets : global::System.Collections.Generic.List<global::RobotStudio.Services.RobApi.RsTarget>
	{
	}

	public partial class Station_Attachments : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.Attachment>
	{
	}

	public partial class Station_FileInfo
	{
		public string FullName { get; set; }
	}

	public partial class Station_GraphicComponents : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.GraphicComponent>
	{
		public dynamic Descendants() => default;
	}

	public partial class Station_IOSignals : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.IOSignal>
	{
	}

	public partial class Station_Irc5Controllers : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller>
	{
		public global::System.Threading.Tasks.Task RemoveAsync() => default;
	}

	public partial class Station_Selection
	{
		public void Clear() { }
	}

	public partial class ControllerHelper
	{
		public static void AddTaskToController(object p0, object p1) { }
		public static void AddTaskToStation(object p0, object p1) { }
		public static global::System.Threading.Tasks.Task CommitJointValues(object p0) { return default; }
		public static global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller CreateController(object p0, object p1) { return default; }
		public static global::ABB.Robotics.RobotStudio.Stations.RsTask CreateTask() { return default; }
		public static global::ABB.Robotics.RobotStudio.Stations.RsTask CreateTask(object p0) { return default; }
		public static global::ABB.Robotics.RobotStudio.Stations.RsTask CreateTask(object p0, object p1) { return default; }
		public static void RemoveIrc5ControllerFromStation(object p0) { }
		public static void RemoveTaskFromController(object p0) { }
		public static void SetMechUnitMechanism(object p0, object p1) { }
		public static void SetSystemPath(object p0, object p1) { }
		public static bool SuspendAutoReachProcessing { get; set; }
	}

}
