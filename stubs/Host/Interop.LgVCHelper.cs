// Stand-in for the host program's API: the virtual controller helper (a virtual controller's process, states, configuration and events).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Configuration;
using RobotStudio.Services.Systems;
using ValleTia;
using ValleTia.RapidSync;

namespace Interop.LgVCHelper
{
	public enum BaseFrameType
	{
		BaseFrameWorld, BaseFrameJoint, BaseFrameType_Track, BaseFrameType_Conveyor, FloorFrame, TableUnitFrame
	}

	/// <summary>The plug-in names some states in two spellings (older and newer parts); the second spelling is the same value.</summary>
	public enum LgVCHelperState
	{
		LgVCHelperStateDead, LgVCHelperStateInitializing, LgVCHelperStateInitialized, LgVCHelperStateConnecting, LgVCHelperStateConnected,
		LgVCHelperStateRunning, LgVCHelperState_UpdateInProgress, lgVCHelperController_Starting, lgVCHelperController_Running, lgVCHelperController_Other,
		LgVCHelperState_Connected = LgVCHelperStateRunning,
		STATE_STARTUP_COMPLETE_NO_PATCHES = LgVCHelperStateRunning,
		STATE_VC_STOPPED = LgVCHelperStateDead,
		lgVCHelperController_NotResponding = LgVCHelperStateDead
	}

	public enum LgVCMode
	{
		lgVCMode_Unknown, lgVCMode_Auto, lgVCMode_ManualReduced, lgVCMode_ManualFull,
		LgVCMode_Auto = lgVCMode_Auto, LgVCMode_Man = lgVCMode_ManualReduced, LgVCMode_Man_FullSpd = lgVCMode_ManualFull
	}

	public enum LgVCState
	{
		LgVCState_Unknown, lgVCState_MotorsOff, lgVCState_Running, lgVCState_EStop, lgVCState_GuardStop, lgVCState_MotorsOffDisabled, LgVCState_Enabled, LgVCStateSystemFailure,
		LgVCState_Off = lgVCState_MotorsOff, LgVCState_On = lgVCState_Running, LgVCState_EStop = lgVCState_EStop,
		LgVCState_SGate = lgVCState_GuardStop, LgVCState_Disabled = lgVCState_MotorsOffDisabled
	}

	public enum LgVCExecutionState
	{
		LgVCExecution_Stopped, LgVCExecution_Resume, LgVCExecutionStateRunning = LgVCExecution_Resume
	}


	public struct Vector4d
	{
		public double x, y, z, w;
	}

	/// <summary>A controller matrix: rotation columns x, y, z and translation t (millimetres).</summary>
	public struct Matrix4d
	{
		public Vector4d x, y, z, t;
	}

	/// <summary>The controller panel's theme colours by name.</summary>
	public static class Colors
	{
		public static Dictionary<string, Color> Table { get; } = new Dictionary<string, Color>
		{
			{ "Form_ControlText", SystemColors.ControlText },
			{ "Form_ControlFill", SystemColors.Window },
			{ "Form_ControlPanelFill", SystemColors.Control },
			{ "Form_DisabledControlPen", SystemColors.GrayText },
		};

		public static Color GetColor(string name) => Table.TryGetValue(name, out var c) ? c : Color.Empty;
	}

	public delegate void _ILgVCHelperEvents_HelperStateChangedEventHandler(LgVCHelperState state);
	public delegate void _ILgVCHelperEvents_StateChangedEventHandler(LgVCState state);
	public delegate void _ILgVCHelperEvents_ModeChangedEventHandler(LgVCMode mode);
	public delegate void _ILgVCHelperEvents_ExecutionChangedEventHandler(LgVCExecutionState state);
	public delegate void _ILgVCHelperEvents_StartFailedEventHandler(string message);
	public delegate void _ILgVCHelperEvents_ControllerErrorEventHandler(string error);
	public delegate void _ILgVCHelperEvents_LogEventEventHandler(VCElogType elogType, string error, string htmlText);
	public delegate void _ILgVCHelperEvents_ToolDataChangedEventHandler(string mechUnit, string tooldata);
	public delegate void _ILgVCHelperEvents_WorkObjectChangedEventHandler(string mechUnit, string wobj);
	public delegate void _ILgVCHelperEvents_TPInstructionEventHandler(TPEventType type, string instruction, string args, string url);

	public interface _ILgVCHelperEvents_Event
	{
		event _ILgVCHelperEvents_HelperStateChangedEventHandler HelperStateChanged;
		event _ILgVCHelperEvents_StateChangedEventHandler StateChanged;
		event _ILgVCHelperEvents_ModeChangedEventHandler ModeChanged;
		event _ILgVCHelperEvents_ExecutionChangedEventHandler ExecutionChanged;
		event _ILgVCHelperEvents_StartFailedEventHandler StartFailed;
		event _ILgVCHelperEvents_ControllerErrorEventHandler ControllerError;
		event _ILgVCHelperEvents_LogEventEventHandler LogEvent;
		event _ILgVCHelperEvents_ToolDataChangedEventHandler ToolDataChanged;
		event _ILgVCHelperEvents_WorkObjectChangedEventHandler WorkObjectChanged;
		event _ILgVCHelperEvents_TPInstructionEventHandler TPInstruction;
	}

	public interface ILgVCHelper
	{
		LgVCConfiguration Config { get; }
		LgVCHelperState ControllerState { get; }
		ILgVCExternalAxis ExternalAxis { get; }
		string SystemID { get; }
		string SystemPath { get; }
		uint GetClientID();
		LgVCMode GetControllerMode();
		LgVCState GetControllerState();
		LgVCExecutionState GetExecutionState();
		uint GetProcessTime();
		void GetRobotWareVersion(out uint major, out uint minor);
		uint GetRobVCProcessID();
		void LoadCfgFile(string filePath, VCCfgLoadMode mode);
		void PushMotorsOn();
		void RequestMastership(RobMastershipResource resource);
		void ReleaseMastership(RobMastershipResource resource);
		void SetArmPosition(string mechUnitName, int armIndex, Matrix4d position);
		void SetBaseFrameMovedBy(string mechUnitName, string movedByUnitName);
		void SetEmergencyStop(int on);
		void SetModeSelector(LgVCMode mode);
		void SetMotorsOn(int on);
		void StartRapidSpy(string spyFile);
		void StopRapidSpy();
		void StartVC(string systemPath, int warmStart, uint clientId);
		void StopVC();
		void TPComplete(string url, string[] argValues);
	}

	/// <summary>The helper's coclass interface: the helper with its events.</summary>
	public interface LgVCHelper : ILgVCHelper, _ILgVCHelperEvents_Event
	{
	}

	/// <summary>
	/// A virtual controller as the helper sees it. No controller process runs: StartVC walks the helper through
	/// its states (raising HelperStateChanged for each) and leaves the controller running in auto with motors off;
	/// the panel calls change mode, motors and emergency stop and raise the matching events.
	/// </summary>
	public class LgVCHelperClass : LgVCHelper
	{
		readonly uint _clientId;
		readonly Stopwatch _execution = new Stopwatch();
		LgVCHelperState _helperState = LgVCHelperState.LgVCHelperStateDead;
		LgVCState _state = LgVCState.LgVCState_Unknown;
		LgVCMode _mode = LgVCMode.lgVCMode_Unknown;
		LgVCExecutionState _executionState = LgVCExecutionState.LgVCExecution_Stopped;

		public LgVCHelperClass(string systemPath, string systemId, uint clientId, VcConfigurationData configData, RobConfiguration configuration)
		{
			SystemPath = systemPath;
			SystemID = systemId;
			_clientId = clientId;
			ConfigData = configData;
			Configuration = configuration;
			Config = new LgVCConfigurationClass(configData);
			ExternalAxis = new LgVCExternalAxisClass(configData);
		}

		public VcConfigurationData ConfigData { get; }
		public RobConfiguration Configuration { get; }
		public LgVCConfiguration Config { get; }
		public ILgVCExternalAxis ExternalAxis { get; }
		public LgVCHelperState ControllerState => _helperState;
		public string SystemID { get; set; }
		public string SystemPath { get; private set; }

		/// <summary>The file RAPID spy writes to while it is on, else null.</summary>
		public string RapidSpyFile { get; private set; }

		/// <summary>Answers given through TPComplete, in order: (url, values).</summary>
		public List<KeyValuePair<string, string[]>> TPCompletions { get; } = new List<KeyValuePair<string, string[]>>();

		public event _ILgVCHelperEvents_HelperStateChangedEventHandler HelperStateChanged;
		public event _ILgVCHelperEvents_StateChangedEventHandler StateChanged;
		public event _ILgVCHelperEvents_ModeChangedEventHandler ModeChanged;
		public event _ILgVCHelperEvents_ExecutionChangedEventHandler ExecutionChanged;
		public event _ILgVCHelperEvents_StartFailedEventHandler StartFailed;
		public event _ILgVCHelperEvents_ControllerErrorEventHandler ControllerError;
		public event _ILgVCHelperEvents_LogEventEventHandler LogEvent;
		public event _ILgVCHelperEvents_ToolDataChangedEventHandler ToolDataChanged;
		public event _ILgVCHelperEvents_WorkObjectChangedEventHandler WorkObjectChanged;
		public event _ILgVCHelperEvents_TPInstructionEventHandler TPInstruction;

		public uint GetClientID() => _clientId;
		public LgVCMode GetControllerMode() => _mode;
		public LgVCState GetControllerState() => _state;
		public LgVCExecutionState GetExecutionState() => _executionState;

		/// <summary>Milliseconds the controller has executed since it was started.</summary>
		public uint GetProcessTime() => (uint)_execution.ElapsedMilliseconds;

		/// <summary>No controller process runs: the id is one no process can have (it does not even fit a process id), so nothing can be killed by it.</summary>
		public uint GetRobVCProcessID() => uint.MaxValue;

		public void GetRobotWareVersion(out uint major, out uint minor)
		{
			var version = SystemHelper.GetSystemInfo(SystemPath)?.RobotWareVersion;
			major = (uint)(version?.Major ?? 0);
			minor = (uint)(version?.Minor ?? 0);
		}

		public void LoadCfgFile(string filePath, VCCfgLoadMode mode) => Configuration.LoadFile(filePath, RobCfgLoadMode.Add);

		public void StartVC(string systemPath, int warmStart, uint clientId)
		{
			SystemPath = systemPath;
			SetExecutionState(LgVCExecutionState.LgVCExecution_Stopped);
			SetHelperState(LgVCHelperState.LgVCHelperStateInitializing);
			if (!Directory.Exists(systemPath))
			{
				// The controller process reports its failed start after this call has returned, through this thread's message loop.
				var report = new System.Windows.Forms.Control();
				report.CreateControl();
				report.BeginInvoke((Action)(() =>
				{
					report.Dispose();
					StartFailed?.Invoke("System not found: " + systemPath);
					SetHelperState(LgVCHelperState.LgVCHelperStateDead);
				}));
				return;
			}
			if (warmStart == 0)
				_execution.Reset();
			SetHelperState(LgVCHelperState.LgVCHelperStateInitialized);
			SetHelperState(LgVCHelperState.LgVCHelperStateConnecting);
			SetHelperState(LgVCHelperState.LgVCHelperStateConnected);
			SetMode(_mode == LgVCMode.lgVCMode_Unknown ? LgVCMode.lgVCMode_Auto : _mode);
			SetState(LgVCState.lgVCState_MotorsOff);
			SetHelperState(LgVCHelperState.LgVCHelperStateRunning);
		}

		public void StopVC()
		{
			if (_helperState == LgVCHelperState.LgVCHelperStateDead)
				return;
			SetExecutionState(LgVCExecutionState.LgVCExecution_Stopped);
			SetState(LgVCState.LgVCState_Unknown);
			SetMode(LgVCMode.lgVCMode_Unknown);
			RapidSpyFile = null;
			SetHelperState(LgVCHelperState.LgVCHelperStateDead);
		}

		public void SetModeSelector(LgVCMode mode)
		{
			RequireRunning();
			SetMode(mode);
			// Changing the key switch turns the motors off.
			if (_state == LgVCState.lgVCState_Running)
				SetState(LgVCState.lgVCState_MotorsOff);
		}

		public void SetMotorsOn(int on)
		{
			RequireRunning();
			if (_state != LgVCState.lgVCState_EStop)
				SetState(on != 0 ? LgVCState.lgVCState_Running : LgVCState.lgVCState_MotorsOff);
		}

		public void PushMotorsOn() => SetMotorsOn(1);

		public void SetEmergencyStop(int on)
		{
			RequireRunning();
			if (on != 0)
			{
				SetExecutionState(LgVCExecutionState.LgVCExecution_Stopped);
				SetState(LgVCState.lgVCState_EStop);
			}
			else if (_state == LgVCState.lgVCState_EStop)
				SetState(LgVCState.lgVCState_MotorsOff);
		}

		public void RequestMastership(RobMastershipResource resource) => RobApiWrapper.RobController.SetMaster(SystemPath, resource, _clientId);

		public void ReleaseMastership(RobMastershipResource resource) => RobApiWrapper.RobController.SetMaster(SystemPath, resource, null);

		/// <summary>Keeps the arm position in the controller's configuration (VcConfigurationData.Arms).</summary>
		public void SetArmPosition(string mechUnitName, int armIndex, Matrix4d position)
		{
			var arms = ConfigData.GetMechUnitArms(mechUnitName);
			if (armIndex < 0 || armIndex >= arms.Length)
				throw new ArgumentOutOfRangeException(nameof(armIndex));
			ConfigData.Arms[arms[armIndex]].ControllerPosition = position;
		}

		public void SetBaseFrameMovedBy(string mechUnitName, string movedByUnitName) => ConfigData.MechUnits[mechUnitName].BaseFrameMovedBy = movedByUnitName;

		public void StartRapidSpy(string spyFile)
		{
			RequireRunning();
			RapidSpyFile = spyFile;
		}

		public void StopRapidSpy() => RapidSpyFile = null;

		public void TPComplete(string url, string[] argValues) => TPCompletions.Add(new KeyValuePair<string, string[]>(url, argValues));

		/// <summary>Program execution starts (Resume) or stops; the process time runs while it executes.</summary>
		public void SetExecutionState(LgVCExecutionState state)
		{
			if (state == _executionState)
				return;
			if (state == LgVCExecutionState.LgVCExecution_Resume)
			{
				RequireRunning();
				_execution.Start();
			}
			else
				_execution.Stop();
			_executionState = state;
			ExecutionChanged?.Invoke(state);
		}

		/// <summary>A TP instruction the controller's program runs.</summary>
		public void OnTPInstruction(TPEventType type, string instruction, string args, string url) => TPInstruction?.Invoke(type, instruction, args, url);

		/// <summary>A system failure: the controller state becomes SystemFailure and execution stops.</summary>
		public void OnSystemFailure()
		{
			SetExecutionState(LgVCExecutionState.LgVCExecution_Stopped);
			SetState(LgVCState.LgVCStateSystemFailure);
		}

		void RequireRunning()
		{
			if (_helperState != LgVCHelperState.LgVCHelperStateRunning)
				throw new InvalidOperationException("The virtual controller is not running.");
		}

		void SetHelperState(LgVCHelperState state)
		{
			_helperState = state;
			HelperStateChanged?.Invoke(state);
		}

		void SetState(LgVCState state)
		{
			if (state == _state)
				return;
			_state = state;
			StateChanged?.Invoke(state);
		}

		void SetMode(LgVCMode mode)
		{
			if (mode == _mode)
				return;
			_mode = mode;
			ModeChanged?.Invoke(mode);
		}
	}

	/// <summary>The helper's configuration view, read from the controller's VcConfigurationData.</summary>
	public class LgVCConfigurationClass : LgVCConfiguration
	{
		readonly VcConfigurationData _data;

		public LgVCConfigurationClass(VcConfigurationData data) { _data = data; }

		public CmMechUnitErrorType GetErrorType(string mechUnitName) => _data.MechUnits[mechUnitName].ErrorType;

		public BaseFrameType GetMechUnitBaseFrameType(string mechUnitName)
		{
			switch (_data.GetMechUnitBaseFrameType(mechUnitName))
			{
				case RobBaseFrameType.eTrack:
					return BaseFrameType.BaseFrameType_Track;
				case RobBaseFrameType.eConveyor:
				case RobBaseFrameType.eConveyorGroup:
				case RobBaseFrameType.Conveyor:
				case RobBaseFrameType.ConveyorPinned:
					return BaseFrameType.BaseFrameType_Conveyor;
				default:
					return _data.MechUnits[mechUnitName].BaseFrameMovedBy != null ? BaseFrameType.BaseFrameJoint : BaseFrameType.BaseFrameWorld;
			}
		}

		public global::RobotStudio.API.Internal.MultiMoveType GetMultiMoveOption() =>
			_data.MultiMoveType == VcConfigurationData.MultiMoveOptionType.MultiMove ? global::RobotStudio.API.Internal.MultiMoveType.MultiMoveOn : global::RobotStudio.API.Internal.MultiMoveType.MultiMoveOff;

		public int GetNumTasks() => _data.Tasks.Count;

		public void GetTaskInfo(int index, out string taskName, out bool isMotionTask)
		{
			taskName = _data.Tasks[index].Name;
			isMotionTask = _data.Tasks[index].IsMotionTask;
		}

		public void GetJointLimits(string mechUnitName, int joint, ref double lowerLimit, ref double upperLimit)
		{
			_data.GetJointLimits(mechUnitName, joint, out lowerLimit, out upperLimit, out _);
		}

		public string[] GetMechUnitGroups() => _data.MechUnitGroups.Keys.ToArray();
		public string[] GetMechUnitsInGroup(string group) => _data.MechUnitGroups[group].ToArray();
		public string GetRobotSingleName(string mechUnitName) => _data.GetRobotOrSingleName(mechUnitName);
	}

	/// <summary>The helper's manipulators, read from the controller's VcConfigurationData.MechanismData.</summary>
	public class LgVCExternalAxisClass : ILgVCExternalAxis, _ILgVCExternalAxisEvents_Event
	{
		readonly VcConfigurationData _data;

		public LgVCExternalAxisClass(VcConfigurationData data) { _data = data; }

		public event _ILgVCExternalAxisEvents_ActiveMechUnitChangedEventHandler ActiveMechUnitChanged;

		public int GetNumOfManipulators() => _data.MechanismData.Manipulators.Count;

		public void GetManipulator(int index, ref string[] mechUnitNames, ref string libraryType, ref Matrix4d position, ref int axes, ref string baseFrameMovedBy)
		{
			var m = _data.MechanismData.Manipulators[index];
			mechUnitNames = m.MechUnitNames.ToArray();
			libraryType = m.LibraryType;
			position = m.Position;
			axes = m.NumAxis;
			baseFrameMovedBy = m.MovedByMechUnitName;
		}

		public string[] GetMechUnitGroups() => _data.MechUnitGroups.Keys.ToArray();
		public string[] GetMechUnitsInGroup(string group) => _data.MechUnitGroups[group].ToArray();

		public void GetTrackType(string mechUnitName, ref double trackLength, ref string carriedRobotName)
		{
			_data.MechanismData.GetTrackType(mechUnitName, out trackLength, out carriedRobotName);
		}
	}
}
