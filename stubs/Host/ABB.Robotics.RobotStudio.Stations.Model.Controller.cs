// Stand-in for the host program's API: the station's controllers, their tasks, mechanical units and RAPID objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using RobotStudio.Services.Controller;

namespace ABB.Robotics.RobotStudio.Stations
{
	public class Irc5ControllerCollection : ProjectObjectCollection<RsIrc5Controller>
	{
		public Irc5ControllerCollection(ProjectObject owner) : base(owner)
		{
			Added += (s, c) => ControllerService.OnIrc5ControllerAdded(c);
			Removed += (s, c) => ControllerService.OnIrc5ControllerRemoved(c);
		}

		/// <summary>Shuts the controller down and takes it out of the station.</summary>
		public async Task RemoveAsync(RsIrc5Controller controller)
		{
			await VcManager.ShutdownController(controller);
			Remove(controller);
		}
	}

	public class TaskCollection : ProjectObjectCollection<RsTask>
	{
		public TaskCollection(ProjectObject owner) : base(owner) { }

		public bool TryGetTask(string name, out RsTask task)
		{
			task = this[name];
			return task != null;
		}
	}

	public class MechanicalUnitCollection : ProjectObjectCollection<RsMechanicalUnit>
	{
		public MechanicalUnitCollection(ProjectObject owner) : base(owner) { }

		public bool TryGetMechanicalUnit(string name, out RsMechanicalUnit unit)
		{
			unit = this[name];
			return unit != null;
		}
	}

	/// <summary>A robot controller system of the station (a virtual controller running the system at SystemPath).</summary>
	public class RsIrc5Controller : ProjectObject
	{
		SystemState _systemState = SystemState.NotStarted;

		public RsIrc5Controller(string systemPath)
		{
			SystemPath = systemPath;
			// The system's folder name, with either path separator.
			Name = systemPath?.TrimEnd('\\', '/').Split('\\', '/').Last();
			Tasks = new TaskCollection(this);
			NonMotionTasks = new TaskCollection(this);
			MechanicalUnits = new MechanicalUnitCollection(this);
		}

		public string SystemPath { get; set; }
		public string SystemId { get; set; }
		public bool StopAtBreakpoints { get; set; }
		public TaskCollection Tasks { get; }
		public MechanicalUnitCollection MechanicalUnits { get; }
		public List<string> ConveyorEncoderUnits { get; } = new List<string>();
		public ABB.Robotics.RobotStudio.UI.ControllerMappingState MappingState { get; private set; }
		/// <summary>The connection to the running controller; null while it is not running.</summary>
		public ControllerConnection ControllerConnection { get; set; }
		/// <summary>Process time of the running program in seconds.</summary>
		public double ProcessTime => (VcManager.GetVCHelper(this)?.GetProcessTime() ?? 0) / 1000.0;

		/// <summary>The tasks that move no mechanical unit; Tasks holds the motion tasks.</summary>
		public TaskCollection NonMotionTasks { get; }
		public Station ContainingProject => GetInternalParentOfType<Station>();

		public SystemState SystemState => _systemState;
		public event EventHandler SystemStateChanged;

		protected internal override IEnumerable<ProjectObject> Children => Tasks.Cast<ProjectObject>().Concat(NonMotionTasks).Concat(MechanicalUnits);

		protected internal override bool RemoveChild(ProjectObject child) =>
			(child is RsTask t && (Tasks.Remove(t) || NonMotionTasks.Remove(t))) || (child is RsMechanicalUnit u && MechanicalUnits.Remove(u));

		public void SetSystemState(SystemState state)
		{
			if (_systemState == state)
				return;
			_systemState = state;
			SystemStateChanged?.Invoke(this, EventArgs.Empty);
		}

		public void SetMappingState(ABB.Robotics.RobotStudio.UI.ControllerMappingState state) => MappingState = state;

		public global::RobotStudio.Services.RobApi.RobControllerConnection GetControllerConnection() => ControllerConnection?.RobConnection;

		/// <summary>Starts (or restarts) the controller and maps the station to it.</summary>
		public Task StartAsync(VirtualControllerRestartMode mode, IEnumerable<Mechanism> mechanismsToMap = null, bool checkBaseFrame = false, bool syncConnections = false) =>
			VcManager.StartAsync(this, mode, mechanismsToMap, checkBaseFrame, syncConnections);

		public Task StartAsync(global::ValleTia.Framework.RobRestartMode mode) => VcManager.StartAsync(this, mode);

		public VcConfigurationData GetConfigData() => VcManager.GetConfigData(this);

		public bool IsControllerInSysFail() =>
			GetControllerConnection()?.GetRetained().State.ControllerState == global::RobotStudio.Services.RobApi.RobControllerState.SysFail;

		/// <summary>The RAPID execution state (0 = running).</summary>
		public int GetExecutionState() =>
			(int)(GetControllerConnection()?.GetRetained().Rapid.ControllerExecutionState ?? RobControllerExecutionState.Unknown);

		public RsMechanicalUnit[] FindMechanicalUnitsByMechanism(Mechanism mechanism) =>
			MechanicalUnits.Where(m => m.Mechanism == mechanism).ToArray();

		public Forms.ConveyorConnection GetConnection(string mechanicalUnitName) => ConveyorHelper.GetConnection(this, mechanicalUnitName);

		/// <summary>Sets the frame of the task (all tasks when task is null); returns the tasks whose frame changed.</summary>
		public IEnumerable<RsTask> SetFrameToTask(RsTask task, Matrix4 frame) =>
			SetTaskFrameTransform(task == null ? Tasks.ToList() : new List<RsTask> { task }, frame, true);

		public IEnumerable<RsTask> SetTaskFrameTransform(RsTask task, Matrix4 frame, bool updateBaseFrames = true) =>
			SetTaskFrameTransform(new[] { task }, frame, updateBaseFrames);

		/// <summary>Moves the task frames; with updateBaseFrames the base frames move along (the units' mechanisms keep their
		/// place relative to the task frame), without it the mechanisms stay where they are in the station (the base frames the
		/// controller holds then no longer match until they are written: TaskFrameServices does that).</summary>
		public IEnumerable<RsTask> SetTaskFrameTransform(IEnumerable<RsTask> tasks, Matrix4 frame, bool updateBaseFrames = true)
		{
			var changed = new List<RsTask>();
			foreach (var task in tasks)
			{
				if (task.Frame.AlmostEquals(frame))
					continue;
				var moveBy = frame * task.Frame.Inverse();
				task.Frame = frame;
				changed.Add(task);
				if (updateBaseFrames)
					foreach (var mechanism in task.GetMechanicalUnits().Select(u => u.Mechanism).Where(m => m != null).Distinct())
						mechanism.Transform.GlobalMatrix = moveBy * mechanism.Transform.GlobalMatrix;
			}
			return changed;
		}

		public override string ToString() => Name;
	}

	public enum MechanicalUnitType
	{
		Robot, RobotArm, RobotArmSingle, RobotSingle, TcpRobot, GantryRobot, ExternalAxis, External, Positioner, Mechanical, SingleMover, Workobject,
		/// <summary>Another name of the robot unit.</summary>
		Mech = Robot
	}

	/// <summary>A mechanical unit of a controller and the station mechanism it drives.</summary>
	public class RsMechanicalUnit : ProjectObject
	{
		public MechanicalUnitType MechanicalUnitType { get; set; }
		public Mechanism Mechanism { get; set; }
		/// <summary>The task that moves the unit.</summary>
		public RsTask Task { get; set; }
		/// <summary>Name of the unit that carries this unit's base frame; empty if none.</summary>
		public string BaseFrameMovedBy { get; set; }
		/// <summary>The base frame relative to the task frame, as the controller holds it.</summary>
		public Transform BaseFrame { get; } = new Transform(null);
		Matrix4 _oldBaseFrame = Matrix4.Identity;

		RsIrc5Controller Controller => Parent as RsIrc5Controller;

		/// <summary>Indexes of the mechanism joints the unit drives; null means the mechanism's active joints.</summary>
		public int[] MechanismJointIndex { get; set; }

		public RsTask GetTask() => Task;

		public RsMechanicalUnit GetBaseFrameMovedBy() =>
			string.IsNullOrEmpty(BaseFrameMovedBy) ? null : Controller?.MechanicalUnits[BaseFrameMovedBy];

		public string GetRobotSingleName() => Name;

		/// <summary>The 0-based indexes of the mechanism joints the unit drives.</summary>
		public int[] GetMechanismJointIndex() => MechanismJointIndex ?? Mechanism?.GetActiveJoints().Select(j => j - 1).ToArray() ?? new int[0];

		/// <summary>The numbers (1-based, as Mechanism.GetActiveJoints) of the joints the unit drives.</summary>
		public int[] GetActiveJoints() => GetMechanismJointIndex().Select(i => i + 1).ToArray();

		/// <summary>Logical axis number of each driven joint, in order.</summary>
		public int[] GetLogicalAxis() => Enumerable.Range(1, GetMechanismJointIndex().Length).ToArray();

		public Forms.ConveyorConnection GetConveyorConnection() => Controller == null ? null : ConveyorHelper.GetConnection(Controller, Name);

		public bool IsConveyor() => GetConveyorConnection() != null;

		/// <summary>The first flange of the unit's mechanism, if it has one.</summary>
		public Flange? GetDefaultFlange()
		{
			var flanges = Mechanism?.GetFlanges();
			return flanges != null && flanges.Length > 0 ? flanges[0] : (Flange?)null;
		}

		public Matrix4 GetMechUnitOldBaseFrame() => _oldBaseFrame;

		/// <summary>Writes the base frame; the controller's configuration of the unit (if it has one) takes it too.</summary>
		internal void SetBaseFrame(Matrix4 baseFrame)
		{
			_oldBaseFrame = BaseFrame.Matrix;
			BaseFrame.Matrix = baseFrame;
			if (Controller != null && VcManager.GetConfigData(Controller).MechUnits.TryGetValue(Name, out var configured))
				configured.BaseFrame = baseFrame;
		}

		public void SetBaseFrame(Transform baseFrame, bool restartController) => SetBaseFrame(baseFrame.Matrix);

		public Task SetBaseFrameAsync(Matrix4 baseFrame, bool restartController)
		{
			SetBaseFrame(baseFrame);
			return System.Threading.Tasks.Task.CompletedTask;
		}
	}

	/// <summary>A RAPID task: its data, procedures, targets and the mechanism it moves.</summary>
	public class RsTask : ProjectObject
	{
		Mechanism _mechanism;

		public RsTask()
		{
			DataDeclarations = new ProjectObjectCollection<RsDataDeclaration>(this);
			PathProcedures = new ProjectObjectCollection<RsPathProcedure>(this);
			Targets = new ProjectObjectCollection<RsTarget>(this);
		}

		public Matrix4 Frame { get; set; } = Matrix4.Identity;
		public bool IsMotionTask { get; set; } = true;
		public RsToolData ActiveTool { get; set; }
		public RsWorkObject ActiveWorkObject { get; set; }
		public ProjectObjectCollection<RsDataDeclaration> DataDeclarations { get; }
		public ProjectObjectCollection<RsPathProcedure> PathProcedures { get; }
		public ProjectObjectCollection<RsTarget> Targets { get; }
		public RsInstructionDescriptionCollection InstructionDescriptions { get; } = new RsInstructionDescriptionCollection();

		public Mechanism Mechanism
		{
			get => _mechanism;
			set
			{
				if (_mechanism == value)
					return;
				var old = _mechanism;
				_mechanism = value;
				if (old != null && old.Task == this)
					old.Task = null;
				if (value != null)
					value.Task = this;
			}
		}

		protected internal override IEnumerable<ProjectObject> Children =>
			DataDeclarations.Cast<ProjectObject>().Concat(PathProcedures).Concat(Targets);

		protected internal override bool RemoveChild(ProjectObject child) =>
			(child is RsDataDeclaration d && DataDeclarations.Remove(d)) || (child is RsPathProcedure p && PathProcedures.Remove(p)) ||
			(child is RsTarget t && Targets.Remove(t));

		/// <summary>The declaration seen from the module: one declared in that module, else a global one.</summary>
		public RsDataDeclaration FindDataDeclarationFromModuleScope(string name, string moduleName) =>
			FindInModuleScope(DataDeclarations, name, moduleName, d => d.ModuleName, d => d.Local);

		public RsPathProcedure FindPathProcedureFromModuleScope(string name, string moduleName) =>
			FindInModuleScope(PathProcedures, name, moduleName, p => p.ModuleName, p => p.Local);

		static T FindInModuleScope<T>(IEnumerable<T> items, string name, string moduleName, Func<T, string> module, Func<T, bool> local) where T : ProjectObject
		{
			var named = items.Where(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
			return named.FirstOrDefault(i => string.Equals(module(i), moduleName, StringComparison.OrdinalIgnoreCase))
				?? named.FirstOrDefault(i => !local(i));
		}

		public RsDataDeclaration[] FindDataDeclarationsByType(Type type) => DataDeclarations.Where(type.IsInstanceOfType).ToArray();

		/// <summary>The declarations of a RAPID data type (e.g. "tooldata").</summary>
		public RsDataDeclaration[] FindDataDeclarationsByType(string dataType) =>
			DataDeclarations.Where(d => string.Equals(d.DataType, dataType, StringComparison.OrdinalIgnoreCase)).ToArray();

		public RsTarget[] FindTargetsByWorkObject(RsWorkObject workObject) => Targets.Where(t => t.WorkObject == workObject).ToArray();

		public RsTarget FindFirstTargetByWorkObject(RsWorkObject workObject) => Targets.FirstOrDefault(t => t.WorkObject == workObject);

		public RsMechanicalUnit[] GetMechanicalUnits() =>
			(Parent as RsIrc5Controller)?.MechanicalUnits.Where(u => u.GetTask() == this).ToArray() ?? new RsMechanicalUnit[0];

		static readonly Regex RapidIdentifier = new Regex("^[A-Za-z][A-Za-z0-9_]{0,31}$");

		bool IsDeclared(string name, string moduleName) =>
			DataDeclarations.Cast<ProjectObject>().Concat(PathProcedures).Any(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase) &&
				(moduleName == null || string.Equals((o as RsDataDeclaration)?.ModuleName ?? (o as RsPathProcedure)?.ModuleName, moduleName, StringComparison.OrdinalIgnoreCase)));

		/// <summary>A RAPID identifier (letter first, then letters, digits or '_', at most 32) not declared in the task.</summary>
		public bool IsValidRapidNameInTaskScope(string name) => name != null && RapidIdentifier.IsMatch(name) && !IsDeclared(name, null);

		public bool IsValidRapidNameInModuleScope(string name, string moduleName) => name != null && RapidIdentifier.IsMatch(name) && !IsDeclared(name, moduleName);

		/// <summary>Moves the task's mechanism to its home position.</summary>
		public void JumpHome() => Mechanism?.SetJointValues(Mechanism.GetHomePosition(), false);

		public override string ToString() => Name;
	}

	/// <summary>A RAPID procedure that holds a path (its instructions).</summary>
	public class RsPathProcedure : ProjectObject
	{
		public RsPathProcedure(string name)
		{
			Name = name;
			Instructions = new ProjectObjectCollection<RsInstruction>(this);
		}

		public string ModuleName { get; set; }
		public bool Local { get; set; }
		public bool SynchronizeFlag { get; private set; }
		public ProjectObjectCollection<RsInstruction> Instructions { get; }

		protected internal override IEnumerable<ProjectObject> Children => Instructions;

		protected internal override bool RemoveChild(ProjectObject child) => child is RsInstruction i && Instructions.Remove(i);

		public void SetSynchronizeFlag(bool value) => SynchronizeFlag = value;

		/// <summary>Runs the move instructions in order.</summary>
		public async Task MoveAlongAsync(List<SyncLogMessage> logMessages)
		{
			foreach (var move in Instructions.OfType<RsMoveInstruction>().ToList())
				await move.MoveToAsync(logMessages);
		}
	}

	public class RsInstruction : ProjectObject
	{
	}

	public class RsInstructionArgument
	{
		public RsInstructionArgument(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }
		public string Value { get; set; }
	}

	/// <summary>A move instruction; moving to it needs the robot's kinematics, which this stand-in has not, so the robot stays.</summary>
	public class RsMoveInstruction : RsInstruction
	{
		public List<RsInstructionArgument> InstructionArguments { get; } = new List<RsInstructionArgument>();

		public Task MoveToAsync(List<SyncLogMessage> logMessages) => Task.CompletedTask;
	}

	/// <summary>A target: a robtarget declaration placed relative to a work object.</summary>
	public class RsTarget : ProjectObject
	{
		public RsTarget(RsWorkObject workObject, global::ValleTia.GUISupport.RsRobTarget robTarget)
		{
			WorkObject = workObject;
			RobTarget = robTarget;
			Name = robTarget?.Name;
			Transform = new Transform(this);
		}

		public RsWorkObject WorkObject { get; set; }
		public global::ValleTia.GUISupport.RsRobTarget RobTarget { get; }
		public Transform Transform { get; }
	}

	public enum RsPointType
	{
		NotAPoint, RobTarget, JointTarget, NormalOrigin, RoutineRoundDataRoutine
	}

	public class RsInstructionParameterDescription
	{
		public RsInstructionParameterDescription(string name, RsPointType pointType)
		{
			Name = name;
			PointType = pointType;
		}

		public string Name { get; }
		public RsPointType PointType { get; }
	}

	public class RsInstructionDescription
	{
		public RsInstructionDescription(string name) { Name = name; }

		public string Name { get; }
		public List<RsInstructionParameterDescription> Parameters { get; } = new List<RsInstructionParameterDescription>();

		public RsInstructionParameterDescription FindInstructionParameter(string name) =>
			Parameters.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>The instructions a task knows (name, parameters).</summary>
	public class RsInstructionDescriptionCollection : List<RsInstructionDescription>
	{
		public bool TryGetInstructionDescription(string name, out RsInstructionDescription description)
		{
			description = Find(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
			return description != null;
		}
	}

	/// <summary>The controller's pose type: position in mm and orientation as a quaternion.</summary>
	public struct RobTypePose
	{
		public RobTypePos trans;
		public RobTypeOrient rot;
	}

	public struct RobTypePos
	{
		public float x;
		public float y;
		public float z;
	}

	public struct RobTypeOrient
	{
		public float q1;
		public float q2;
		public float q3;
		public float q4;
	}

	/// <summary>How an attachment's child is moved when physics is restored; carried through attachments unchanged.</summary>
	public class PhysicsMotionControl
	{
	}

	/// <summary>A controller's configuration database (domain, type, instance, attribute).</summary>
	public interface IRobConfiguration
	{
		Task<string> GetAttributeValue(string domain, string type, string instance, string attribute, bool defaultIfMissing);
		/// <summary>Writes the attribute; the value is stored in its invariant string form.</summary>
		Task SetAttributeValue(string domain, string type, string instance, string attribute, object value);
		Task<string[]> GetInstanceNames(string domain, string type);
		Task<string[]> TryGetInstanceNames(string domain, string type);
		Task<string> TryGetAttributeValue(string domain, string type, string instance, string attribute, bool defaultIfMissing);
		Task Load(string filePath, RobCfgLoadMode mode);
	}

	/// <summary>Creates and moves controllers and tasks in the station.</summary>
	public static class ControllerHelper
	{
		public static bool SuspendAutoReachProcessing { get; set; }

		public static RsIrc5Controller CreateController(Station station, string systemPath)
		{
			var controller = new RsIrc5Controller(systemPath);
			station.Irc5Controllers.Add(controller);
			return controller;
		}

		public static RsTask CreateTask() => CreateTask(true, null);
		public static RsTask CreateTask(bool isMotionTask) => CreateTask(isMotionTask, null);
		public static RsTask CreateTask(RsIrc5Controller controller) => CreateTask(true, controller);

		/// <summary>A new task (not yet added) with a name free in the controller.</summary>
		public static RsTask CreateTask(bool isMotionTask, RsIrc5Controller controller)
		{
			string name = "T_ROB1";
			for (int i = 2; controller != null && (controller.Tasks.Contains(name) || controller.NonMotionTasks.Contains(name)); i++)
				name = "T_ROB" + i;
			return new RsTask { Name = name, IsMotionTask = isMotionTask };
		}

		public static void AddTaskToController(RsIrc5Controller controller, RsTask task) => (task.IsMotionTask ? controller.Tasks : controller.NonMotionTasks).Add(task);

		public static void AddTaskToStation(Station station, RsTask task) => station.Tasks.Add(task);

		public static void RemoveTaskFromController(RsTask task)
		{
			if (task.Parent is RsIrc5Controller controller && !controller.Tasks.Remove(task))
				controller.NonMotionTasks.Remove(task);
		}

		public static void RemoveIrc5ControllerFromStation(RsIrc5Controller controller) => controller.ContainingProject?.Irc5Controllers.Remove(controller);

		public static void SetMechUnitMechanism(RsMechanicalUnit unit, Mechanism mechanism) => unit.Mechanism = mechanism;

		public static void SetSystemPath(RsIrc5Controller controller, string systemPath) => controller.SystemPath = systemPath;

		/// <summary>Sends the mechanism's joint values to its controller; the stand-in controller takes what the station holds.</summary>
		public static Task CommitJointValues(Mechanism mechanism) => Task.CompletedTask;
	}

	public static class ElementServices
	{
		/// <summary>Moves the data, procedures and targets of one task into another.</summary>
		public static void MoveTaskContent(RsTask from, RsTask to)
		{
			foreach (var d in from.DataDeclarations.ToArray())
			{
				from.DataDeclarations.Remove(d);
				to.DataDeclarations.Add(d);
			}
			foreach (var p in from.PathProcedures.ToArray())
			{
				from.PathProcedures.Remove(p);
				to.PathProcedures.Add(p);
			}
			foreach (var t in from.Targets.ToArray())
			{
				from.Targets.Remove(t);
				to.Targets.Add(t);
			}
		}
	}
}
