// Stand-in for the host program's API: the virtual controller manager (each station controller's virtual controller, its start, restart, shutdown and mapping).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using Interop.LgVCHelper;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Configuration;
using RobotStudio.Services.Systems;
using ValleTia.RapidCommands;

namespace RobotStudio.Services.Controller
{
	/// <summary>
	/// Keeps one virtual controller per station controller: its helper (the controller's states and events), its
	/// configuration and, while it runs, its connection. The helper's states drive the station controller's SystemState
	/// (Starting, Connecting, Started, Stopped) and connect or disconnect the connection.
	/// </summary>
	public static class VcManager
	{
		sealed class VirtualController
		{
			public RsIrc5Controller Ctrl;
			public LgVCHelperClass Helper;
			public VcConfigurationData Config = new VcConfigurationData();
			public RobConfiguration Configuration = new RobConfiguration();
			public RobControllerConnection Connection;
			public ControllerReference Reference;
			public string StartFailure;
		}

		static readonly Dictionary<RsIrc5Controller, VirtualController> _controllers = new Dictionary<RsIrc5Controller, VirtualController>();
		static uint _nextClientId = 1;
		static bool _initialized;

		/// <summary>Raised when a controller's program starts (Resume) or stops executing.</summary>
		public static event Action<RsIrc5Controller, LgVCExecutionState> ExecutionStateChanged;

		/// <summary>A controller removed from its station is shut down and forgotten.</summary>
		public static void Init()
		{
			if (_initialized)
				return;
			_initialized = true;
			ControllerService.Irc5ControllerRemoved += RemoveController;
		}

		public static void AddController(RsIrc5Controller ctrl) => Get(ctrl);

		public static void RemoveController(RsIrc5Controller ctrl)
		{
			if (ctrl == null || !_controllers.TryGetValue(ctrl, out var vc))
				return;
			vc.Helper.StopVC();
			_controllers.Remove(ctrl);
		}

		public static ILgVCHelper GetVCHelper(RsIrc5Controller ctrl) => Get(ctrl).Helper;

		public static VcConfigurationData GetConfigData(RsIrc5Controller ctrl) => Get(ctrl).Config;

		/// <summary>The configuration database of the controller's system.</summary>
		public static RobConfiguration GetConfiguration(RsIrc5Controller ctrl) => Get(ctrl).Configuration;

		/// <summary>
		/// Starts the controller (restarts it when it runs), then lets the plug-in map the station to it
		/// (ControllerService.MapControllerAsync) and restarts once more if the mapping asks for it.
		/// </summary>
		public static async Task StartAsync(RsIrc5Controller ctrl, VirtualControllerRestartMode mode, IEnumerable<Mechanism> mechanismsToMap = null, bool checkBaseFrame = false, bool syncConnections = false)
		{
			var vc = Get(ctrl);
			bool running = vc.Helper.ControllerState == LgVCHelperState.LgVCHelperStateRunning;
			if (!(running && mode == VirtualControllerRestartMode.NoRestart))
				Start(vc, running, mode == VirtualControllerRestartMode.Warm || mode == VirtualControllerRestartMode.Restart ? 1 : 0);

			var map = ControllerService.MapControllerAsync;
			if (map != null)
			{
				var args = new MapControllerArgs { Ctrl = ctrl, Mechs = mechanismsToMap, CheckBaseFrame = checkBaseFrame };
				await map(args);
				if (args.RestartNeeded)
					Start(vc, true, 1);
			}
			if (syncConnections)
				await ControllerService.SynchronizeConnections(ctrl);
		}

		/// <summary>A restart requested through the controller's restart command: a warm restart of the running controller.</summary>
		public static Task StartAsync(RsIrc5Controller ctrl, global::ValleTia.Framework.RobRestartMode mode) => StartAsync(ctrl, VirtualControllerRestartMode.Warm);

		public static void Restart(RsIrc5Controller ctrl, ControllerRestartMode mode)
		{
			var vc = Get(ctrl);
			Start(vc, vc.Helper.ControllerState == LgVCHelperState.LgVCHelperStateRunning, mode == ControllerRestartMode.Warm ? 1 : 0);
		}

		public static Task ShutdownController(RsIrc5Controller ctrl)
		{
			if (ctrl != null && _controllers.TryGetValue(ctrl, out var vc) && vc.Helper.ControllerState != LgVCHelperState.LgVCHelperStateDead)
			{
				ctrl.SetSystemState(SystemState.Stopping);
				vc.Helper.StopVC();
			}
			return Task.CompletedTask;
		}

		/// <summary>Starts or stops the program execution of a running controller (what the simulation does).</summary>
		internal static void SetExecutionState(RsIrc5Controller ctrl, LgVCExecutionState state)
		{
			var vc = Get(ctrl);
			if (vc.Helper.ControllerState == LgVCHelperState.LgVCHelperStateRunning)
				vc.Helper.SetExecutionState(state);
		}

		static void Start(VirtualController vc, bool restart, int warmStart)
		{
			if (restart)
				vc.Ctrl.SetSystemState(SystemState.Restarting);
			vc.StartFailure = null;
			vc.Helper.StartVC(vc.Ctrl.SystemPath, warmStart, vc.Helper.GetClientID());
			if (vc.Helper.ControllerState != LgVCHelperState.LgVCHelperStateRunning)
				throw new InvalidOperationException(vc.StartFailure ?? "The virtual controller did not start.");
		}

		static VirtualController Get(RsIrc5Controller ctrl)
		{
			if (ctrl == null)
				throw new ArgumentNullException(nameof(ctrl));
			if (_controllers.TryGetValue(ctrl, out var vc))
				return vc;
			if (string.IsNullOrEmpty(ctrl.SystemId))
				ctrl.SystemId = SystemHelper.GetSystemInfo(ctrl.SystemPath)?.SystemId ?? Guid.NewGuid().ToString();
			vc = new VirtualController { Ctrl = ctrl };
			Load(vc);
			vc.Helper = new LgVCHelperClass(ctrl.SystemPath, ctrl.SystemId, _nextClientId++, vc.Config, vc.Configuration);
			vc.Helper.HelperStateChanged += state => OnHelperStateChanged(vc, state);
			vc.Helper.StateChanged += state => OnStateChanged(vc, state);
			vc.Helper.ModeChanged += mode => OnModeChanged(vc, mode);
			vc.Helper.ExecutionChanged += state => OnExecutionChanged(vc, state);
			vc.Helper.StartFailed += message => vc.StartFailure = message;
			_controllers.Add(ctrl, vc);
			return vc;
		}

		/// <summary>
		/// Takes the system's configuration (its system folder's system.xml) into the controller: its configuration data, and in
		/// its configuration database the tasks and mechanical unit groups (SYS), the mechanical units, robots and arms (MOC).
		/// </summary>
		static void Load(VirtualController vc)
		{
			var config = vc.Config;
			SystemHelper.GetSystemInfo(vc.Ctrl.SystemPath)?.ApplyConfiguration(config);
			var db = vc.Configuration;
			foreach (var task in config.Tasks)
			{
				db.SetAttributeValue("SYS", "CAB_TASKS", task.Name, "name", task.Name);
				if (task.MechUnitGroup != null)
					db.SetAttributeValue("SYS", "CAB_TASKS", task.Name, "UseMechanicalUnitGroup", task.MechUnitGroup);
			}
			foreach (var group in config.MechUnitGroups)
			{
				var robot = group.Value.FirstOrDefault(u => config.MechUnits.TryGetValue(u, out var cfg) && cfg.Type == RobMechUnitType.Robot);
				db.SetAttributeValue("SYS", "MECHANICAL_UNIT_GROUP", group.Key, "name", group.Key);
				if (robot != null)
					db.SetAttributeValue("SYS", "MECHANICAL_UNIT_GROUP", group.Key, "Robot", robot);
				var units = group.Value.Where(u => u != robot).ToList();
				for (int i = 0; i < units.Count; i++)
					db.SetAttributeValue("SYS", "MECHANICAL_UNIT_GROUP", group.Key, "MechanicalUnit_" + (i + 1), units[i]);
			}
			foreach (var unit in config.MechUnits.Values)
			{
				db.SetAttributeValue("MOC", "MECHANICAL_UNIT", unit.Name, "name", unit.Name);
				if (unit.Type == RobMechUnitType.Robot)
					db.SetAttributeValue("MOC", "ROBOT", unit.Name, "name", unit.Name);
				foreach (var arm in unit.Arms)
					db.SetAttributeValue("MOC", "ARM", arm, "name", arm);
			}
		}

		/// <summary>After a restore (its configuration is in the database, its system.xml in the system folder) the controller
		/// restarts with the restored system, and the station is mapped to it again.</summary>
		internal static Task RestartRestored(RobControllerConnection connection)
		{
			var vc = _controllers.Values.Single(v => v.Connection == connection);
			SystemHelper.Systems.Remove(vc.Ctrl.SystemPath);
			Load(vc);
			return StartAsync(vc.Ctrl, VirtualControllerRestartMode.Warm);
		}

		static void OnHelperStateChanged(VirtualController vc, LgVCHelperState state)
		{
			var ctrl = vc.Ctrl;
			bool restarting = ctrl.SystemState == SystemState.Restarting;
			switch (state)
			{
				case LgVCHelperState.LgVCHelperStateInitializing:
					if (!restarting)
						ctrl.SetSystemState(SystemState.Starting);
					break;
				case LgVCHelperState.LgVCHelperStateConnecting:
					if (!restarting)
						ctrl.SetSystemState(SystemState.Connecting);
					break;
				case LgVCHelperState.LgVCHelperStateRunning:
					Connect(vc);
					ctrl.SetSystemState(SystemState.Started);
					break;
				case LgVCHelperState.LgVCHelperStateDead:
					Disconnect(vc);
					ctrl.SetSystemState(SystemState.Stopped);
					break;
			}
		}

		static void Connect(VirtualController vc)
		{
			var ctrl = vc.Ctrl;
			if (vc.Connection == null || vc.Connection.SystemPath != ctrl.SystemPath)
				vc.Connection = new RobControllerConnection(ctrl.SystemId, ctrl.SystemPath, vc.Config, vc.Configuration);
			vc.Connection.RobotWareVersion = SystemHelper.GetSystemInfo(ctrl.SystemPath)?.RobotWareVersion;
			OnStateChanged(vc, vc.Helper.GetControllerState());
			OnModeChanged(vc, vc.Helper.GetControllerMode());
			vc.Connection.IsConnected = true;
			ctrl.ControllerConnection = new ControllerConnection(vc.Connection);
			RobServicesHelper.Controllers[ctrl.SystemId] = new LgRobController(vc.Connection);
			if (vc.Reference == null)
			{
				vc.Reference = new ControllerReference(ctrl.SystemId, vc.Connection) { SystemPath = ctrl.SystemPath };
				ControllerManager.ControllerReferences.Add(vc.Reference);
			}
		}

		static void Disconnect(VirtualController vc)
		{
			var ctrl = vc.Ctrl;
			// The connection object stays with the controller (its RAPID modules, I/O values and motion data are the
			// controller's); it is disconnected and the station controller no longer reaches it.
			if (vc.Connection != null)
				vc.Connection.IsConnected = false;
			ctrl.ControllerConnection = null;
			RobServicesHelper.Controllers.Remove(ctrl.SystemId);
			if (vc.Reference != null)
			{
				ControllerManager.ControllerReferences.Remove(vc.Reference);
				vc.Reference = null;
			}
		}

		static void OnStateChanged(VirtualController vc, LgVCState state)
		{
			if (vc.Connection == null)
				return;
			RobControllerState s;
			switch (state)
			{
				case LgVCState.lgVCState_Running: s = RobControllerState.Motoron; break;
				case LgVCState.lgVCState_GuardStop: s = RobControllerState.GuardStop; break;
				case LgVCState.lgVCState_EStop: s = RobControllerState.EmergencyStop; break;
				case LgVCState.LgVCStateSystemFailure: s = RobControllerState.SysFail; break;
				case LgVCState.LgVCState_Unknown: s = RobControllerState.Init; break;
				default: s = RobControllerState.Motoroff; break;
			}
			vc.Connection.GetRetained().State.ControllerState = s;
		}

		static void OnModeChanged(VirtualController vc, LgVCMode mode)
		{
			if (vc.Connection == null)
				return;
			RobControllerOperatingMode m;
			switch (mode)
			{
				case LgVCMode.lgVCMode_Auto: m = RobControllerOperatingMode.Auto; break;
				case LgVCMode.lgVCMode_ManualReduced: m = RobControllerOperatingMode.ManReduced; break;
				case LgVCMode.lgVCMode_ManualFull: m = RobControllerOperatingMode.ManFullSpeed; break;
				default: m = RobControllerOperatingMode.Unknown; break;
			}
			vc.Connection.GetRetained().State.OperatingMode = m;
		}

		static void OnExecutionChanged(VirtualController vc, LgVCExecutionState state)
		{
			if (vc.Connection != null)
				vc.Connection.Rapid.ExecutionState = state == LgVCExecutionState.LgVCExecution_Resume ? RobControllerExecutionState.Running : RobControllerExecutionState.Stopped;
			ExecutionStateChanged?.Invoke(vc.Ctrl, state);
		}

		#region Mechanical unit mapping

		/// <summary>
		/// Maps the named mechanical units of the controller to the mechanism (a new unit for each that drove another) and
		/// puts each into the task whose mechanical unit group holds it. A new mechanism is checked first: its active
		/// joints must match the units' configured joints.
		/// </summary>
		public static void AddMechInstanceMechUnitMapping(RsIrc5Controller ctrl, Mechanism mechanism, string[] mechUnitNames, bool newMechanism)
		{
			var vc = Get(ctrl);
			if (newMechanism && mechanism != null)
			{
				int configured = mechUnitNames.Sum(n => vc.Config.MechUnits.TryGetValue(n, out var cfg) ? cfg.JointNames.Count : 0);
				int active = mechanism.GetActiveJoints().Count();
				if (configured > 0 && configured != active)
					throw new InvalidOperationException($"{mechanism.Name} has {active} active joints, the mechanical units {string.Join(", ", mechUnitNames)} have {configured}.");
			}
			foreach (var name in mechUnitNames)
			{
				var unit = MapUnit(vc, name, mechanism);
				var task = FindTask(vc, name);
				if (task != null)
				{
					unit.Task = task;
					if (task.Mechanism == null && mechanism != null)
						task.Mechanism = mechanism;
				}
			}
		}

		public static void AddMechInstance_MechUnitMapping(RsIrc5Controller ctrl, Mechanism mechanism, string[] mechUnitNames, bool newMechanism) =>
			AddMechInstanceMechUnitMapping(ctrl, mechanism, mechUnitNames, newMechanism);

		/// <summary>Creates the named units without a mechanism (e.g. a conveyor whose mechanism is missing).</summary>
		public static void AddNullMechMechUnitMapping(RsIrc5Controller ctrl, string[] mechUnitNames)
		{
			var vc = Get(ctrl);
			foreach (var name in mechUnitNames)
				MapUnit(vc, name, null);
		}

		public static void ChangeMechanismInMechUnits(RsIrc5Controller ctrl, Mechanism mechanism, string[] mechUnitNames)
		{
			foreach (var name in mechUnitNames)
			{
				if (!ctrl.MechanicalUnits.TryGetMechanicalUnit(name, out var unit))
					throw new KeyNotFoundException(name);
				// The task that drove the unit's mechanism drives the new one.
				if (unit.Task != null && unit.Task.Mechanism == unit.Mechanism)
					unit.Task.Mechanism = mechanism;
				unit.Mechanism = mechanism;
			}
		}

		public static void ChangeJointIndexInMechUnit(RsIrc5Controller ctrl, string mechUnitName, int[] jointIndex)
		{
			if (!ctrl.MechanicalUnits.TryGetMechanicalUnit(mechUnitName, out var unit))
				throw new KeyNotFoundException(mechUnitName);
			unit.MechanismJointIndex = jointIndex;
		}

		public static void RemoveMechUnit(RsMechanicalUnit unit) => (unit.Parent as RsIrc5Controller)?.MechanicalUnits.Remove(unit);

		/// <summary>The position of the units' mechanism relative to its task frame, as the controller configures it (the first unit's base frame).</summary>
		public static Matrix4 CalculateMechanismPosition(RsIrc5Controller ctrl, string[] mechUnitNames) => Get(ctrl).Config.MechUnits[mechUnitNames[0]].BaseFrame;

		public static Matrix4 CalculateMechPosition(RsIrc5Controller ctrl, string[] mechUnitNames) => CalculateMechanismPosition(ctrl, mechUnitNames);

		public static void GetCurrentMechUnitCalibPosition(RsMechanicalUnit mechUnit, out Matrix4 calibPosition)
		{
			var ctrl = mechUnit.Parent as RsIrc5Controller ?? throw new InvalidOperationException(mechUnit.Name + " belongs to no controller.");
			calibPosition = Get(ctrl).Config.MechUnits[mechUnit.Name].CalibrationPosition;
		}

		/// <summary>
		/// True when the controller's base frame of every unit that drives the mechanism equals where the mechanism is in
		/// the station (relative to the unit's task frame).
		/// </summary>
		public static bool IsBaseFrameUpdated(RsIrc5Controller ctrl, Mechanism mechanism)
		{
			var vc = Get(ctrl);
			foreach (var unit in ctrl.MechanicalUnits.Where(u => u.Mechanism == mechanism && mechanism != null))
			{
				if (!vc.Config.MechUnits.TryGetValue(unit.Name, out var cfg))
					continue;
				var taskFrame = unit.Task?.Frame ?? Matrix4.Identity;
				var inStation = taskFrame.Inverse() * mechanism.Transform.GlobalMatrix;
				if (!cfg.BaseFrame.AlmostEquals(inStation))
					return false;
			}
			return true;
		}

		/// <summary>Whether two frames are equal within the tolerances (translation in metres, rotation in radians per Euler angle).</summary>
		public static bool AreEqual(Matrix4 a, Matrix4 b, bool rotationOnly, double translationTolerance, double rotationTolerance)
		{
			if (!rotationOnly && (a.Translation - b.Translation).Length > translationTolerance)
				return false;
			var ea = a.EulerZYX;
			var eb = b.EulerZYX;
			for (int i = 0; i < 3; i++)
				if (System.Math.Abs(ea[i] - eb[i]) > rotationTolerance)
					return false;
			return true;
		}

		/// <summary>Adds the station's conveyor encoder units the controller's configuration lacks; true when any was added.</summary>
		public static bool UpdateConveyorParameters(RsIrc5Controller ctrl)
		{
			var config = Get(ctrl).Config;
			bool updated = false;
			foreach (var name in ctrl.ConveyorEncoderUnits.Where(n => !config.Conveyors.ContainsKey(n)))
			{
				config.Conveyors[name] = new VcConfigurationData.CfgConveyor { Name = name };
				updated = true;
			}
			return updated;
		}

		/// <summary>Removes the absolute accuracy option from the controller's system; true when it had it.</summary>
		public static Task<bool> RemoveAbsAcc(RsIrc5Controller ctrl)
		{
			int removed = Get(ctrl).Config.Options.RemoveAll(o =>
				o.IndexOf("Absolute Accuracy", StringComparison.OrdinalIgnoreCase) >= 0 || o.IndexOf("AbsAcc", StringComparison.OrdinalIgnoreCase) >= 0);
			return Task.FromResult(removed > 0);
		}

		/// <summary>
		/// The unit of that name when it already drives the mechanism; else a new unit driving it, in the place of the unit of
		/// that name (which the mapping leaves to its caller, StationVcMapper's old units) or added.
		/// </summary>
		static RsMechanicalUnit MapUnit(VirtualController vc, string name, Mechanism mechanism)
		{
			var units = vc.Ctrl.MechanicalUnits;
			if (units.TryGetMechanicalUnit(name, out var old) && mechanism != null && old.Mechanism == mechanism)
				return old;
			var unit = new RsMechanicalUnit { Name = name, Mechanism = mechanism };
			if (vc.Config.MechUnits.TryGetValue(name, out var cfg))
			{
				unit.MechanicalUnitType = ToMechanicalUnitType(cfg.Type);
				unit.BaseFrameMovedBy = cfg.BaseFrameMovedBy;
			}
			if (old != null)
				units[units.IndexOf(old)] = unit;
			else
				units.Add(unit);
			return unit;
		}

		static RsTask FindTask(VirtualController vc, string mechUnitName)
		{
			var cfgTask = vc.Config.Tasks.FirstOrDefault(t => t.MechUnitGroup != null && vc.Config.MechUnitGroups.TryGetValue(t.MechUnitGroup, out var units) &&
				units.Contains(mechUnitName, StringComparer.OrdinalIgnoreCase));
			return cfgTask != null && vc.Ctrl.Tasks.TryGetTask(cfgTask.Name, out var task) ? task : null;
		}

		static MechanicalUnitType ToMechanicalUnitType(RobMechUnitType type)
		{
			switch (type)
			{
				case RobMechUnitType.Robot: return MechanicalUnitType.Robot;
				case RobMechUnitType.RobArm: return MechanicalUnitType.RobotArm;
				case RobMechUnitType.Positioner: return MechanicalUnitType.Positioner;
				default: return MechanicalUnitType.ExternalAxis;
			}
		}

		#endregion
	}

	/// <summary>The command interface of a running controller: initializing it connects its connection.</summary>
	public class LgRobController : ILgRobController
	{
		readonly RobControllerConnection _connection;

		public LgRobController(RobControllerConnection connection) { _connection = connection; }

		public int IsControllerInitialized() => _connection.IsConnected ? 1 : 0;

		public void InitializeControllerConnection() => _connection.IsConnected = true;
	}
}
