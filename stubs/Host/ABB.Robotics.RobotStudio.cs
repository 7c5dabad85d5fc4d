// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio
{
	public enum BuiltinQuantity
	{
		Angle, Length, None, Rotation, Time, TimeSec
	}

	public partial class Conveyor : global::ABB.Robotics.RobotStudio.Stations.Mechanism
	{
		public dynamic Layout { get; set; }
		public string Name { get; set; }
		public dynamic Transform { get; set; }
		public string UniqueId { get; set; }
	}

	public interface IHasIOSignals
	{
		event global::ABB.Robotics.RobotStudio.Stations.IOSignalChangedEventHandler IOSignalChanged;
		global::ABB.Robotics.RobotStudio.IHasIOSignals_IOSignals IOSignals { get; set; }
		event global::ABB.Robotics.RobotStudio.Stations.IOSignalChangedEventHandler IOSignalValueChanged;
	}

	public partial class LgVCConfiguration
	{
		public global::ABB.Robotics.RobotStudio.Stations.Forms.CmMechUnitErrorType GetErrorType(object p0) { return default; }
		public global::Interop.LgVCHelper.BaseFrameType GetMechUnitBaseFrameType(object p0) { return default; }
		public global::RobotStudio.API.Internal.MultiMoveType GetMultiMoveOption() { return default; }
		public int GetNumTasks() { return default; }
		public void GetTaskInfo(object p0, out string p1, out bool p2) { p1 = default; p2 = default; }
	}

	public partial class Logger
	{
		public static void AddMessage(object p0) { }
		public static void AddMessage(object p0, object p1) { }
		public static event global::System.Action<object, global::System.EventArgs> LogMessageActivated;
		public static event global::System.Action<object, global::RobotStudio.UI.Controller.Commands.LogMessageActivatedEventArgs> MessageActivated;
	}

	public partial class LogMessage
	{
		public LogMessage(object p0) { }
		public LogMessage(object p0, object p1) { }
		public LogMessage(object p0, object p1, object p2) { }
		public LogMessage(object p0, object p1, object p2, object p3) { }
		public virtual bool CanActivate { get; set; }
		public string Text { get; set; }
	}

	public enum LogMessageSeverity
	{
		Error, Information, Warning
	}

	public partial class Options
	{
		public static string GetValue(object p0, object p1) { return default; }
		public static event global::Interop.LgRobServices.SectionChangedEventHandler SectionChanged;
		public static void SetValue(object p0, object p1, object p2) { }
	}

	public partial class Project
	{
		public static global::ABB.Robotics.RobotStudio.Stations.Station ActiveProject { get; set; }
		public static event global::System.EventHandler ActiveProjectChanged;
		public dynamic FileInfo { get; set; }
		// TODO operator ==
		public static dynamic UndoContext { get; set; }
	}

	public partial class Quantity
	{
		public dynamic ActiveMeasuringUnit { get; set; }
		public static dynamic Angle { get; set; }
		public static global::ABB.Robotics.RobotStudio.Quantity GetBuiltinQuantity(object p0) { return default; }
		public static dynamic Length { get; set; }
		public static dynamic None { get; set; }
	}

	public enum RobControllerInfoType
	{
		SystemObject, SystemOptions
	}

	public partial class RobotStudioAPI
	{
		public static string DataDirectory { get; set; }
	}

	public partial class RobotStudioServicesPackages
	{
		public static global::System.Threading.Tasks.Task<global::RobotStudio.API.Internal.ExtensionManagement.InstallablePackageVersion> FindPackageByTitle(object p0, object p1) { return default; }
		public static global::System.Threading.Tasks.Task<global::RobotStudio.API.Internal.ExtensionManagement.InstallablePackageVersion> FindPackageForComponent(object p0) { return default; }
	}

	public partial class RsDataDeclaration : global::RobotStudio.API.Internal.ProjectObject
	{
		public bool Local { get; set; }
		public string ModuleName { get; set; }
		public global::RobotStudio.Services.Rapid.RapidStorageType StorageType { get; set; }
	}

	public partial class RsToolData : global::RobotStudio.API.Internal.RsWorkObject
	{
		public dynamic Frame { get; set; }
		public bool RobotHold { get; set; }
	}

	public partial class SectionChangedEventArgs
	{
		public string Section { get; set; }
	}

	public partial class Selection : global::System.Collections.Generic.List<object>
	{
		public static dynamic SelectedObjects { get; set; }
	}

	public partial class StationOperation
	{
		public static global::System.IDisposable Lock() { return default; }
		public static global::System.IDisposable Lock(object p0) { return default; }
	}

	public partial class Conveyor_Layout
	{
		public global::System.Collections.Generic.IEnumerable<global::ABB.Robotics.RobotStudio.Stations.Forms.ConveyorConnection> ConveyorConnections { get; set; }
	}

	public partial class Conveyor_Transform
	{
		public global::ABB.Robotics.Math.Matrix4 GlobalMatrix { get; set; }
	}

	public partial class IHasIOSignals_IOSignals : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.IOSignal>
	{
		// ?? Changed event ABB.Robotics.RobotStudio.Documents.CollectionChangedEventHandler
		public global::ABB.Robotics.RobotStudio.Stations.IOSignal this[object key] { get => default; set { } }
	}

	public partial class Project_FileInfo
	{
		public string FullName { get; set; }
	}

	public partial class Project_UndoContext
	{
		public void BeginUndoStep() { }
		public void CancelUndoStep() { }
		public void Clear() { }
		public dynamic CurrentUndoStepName { get; set; }
		public void EndUndoStep() { }
		// ?? Redone event System.EventHandler
		// ?? Undone event System.EventHandler
	}

	public partial class Quantity_ActiveMeasuringUnit
	{
		public int DisplayDecimals { get; set; }
		public dynamic DisplayName { get; set; }
	}

	public partial class Quantity_Angle
	{
		public global::ABB.Robotics.Math.MeasuringUnit ActiveMeasuringUnit { get; set; }
	}

	public partial class Quantity_Length
	{
		public global::ABB.Robotics.Math.MeasuringUnit ActiveMeasuringUnit { get; set; }
	}

	public partial class Quantity_None
	{
		public global::ABB.Robotics.Math.MeasuringUnit ActiveMeasuringUnit { get; set; }
	}

	public partial class RsToolData_Frame
	{
		public global::ABB.Robotics.Math.Matrix4 GlobalMatrix { get; set; }
	}

	public partial class Selection_SelectedObjects
	{
		public void Clear() { }
		public bool Contains() => default;
		// ?? ObjectAdded event System.Action<object, __Syn.Selection_SelectedObjects_ObjectAdded_Args>
		// ?? ObjectRemoved event System.Action<object, __Syn.Selection_SelectedObjects_ObjectRemoved_Args>
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism SingleSelectedObject { get; set; }
	}

}
