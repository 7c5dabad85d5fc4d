// Stand-in for the host program's API: controller services (controller events and mapping, simulation, system states).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;

namespace RobotStudio.Services.Controller
{
	/// <summary>
	/// A station controller's system state. The plug-in also uses older names: the not-running ones (NotStarted,
	/// Inactive, NotRunning) are Stopped, the running ones (Active, Auto) are Started.
	/// </summary>
	public enum SystemState
	{
		Stopped, Initialized, Starting, Connecting, Started, Restarting, Stopping,
		NotStarted = Stopped, Inactive = Stopped, NotRunning = Stopped, Active = Started, Auto = Started
	}

	/// <summary>Running is 0: RsIrc5Controller.GetExecutionState() reports this value as an int.</summary>
	public enum RobControllerExecutionState
	{
		Running, Stopped, Unknown
	}

	public enum RobControllerOperatingMode
	{
		Unknown, Auto, AutoChange, ManReduced, ManReducedChange, ManFullSpeed
	}

	public enum RobTaskState
	{
		Ready, Started,
		/// <summary>The program is loaded but not linked (it has errors).</summary>
		Loaded
	}

	public enum RobCfgLoadMode
	{
		Add, Replace, ReplaceAll
	}

	public struct RobInstallProgramInfo
	{
		public string bstrTitle;
		public ushort wMajor, wMinor, wRevision, wBuild;
	}

	public interface IIsInputOk
	{
		bool IsInputOk { get; }
	}

	public interface ILgRobController
	{
		int IsControllerInitialized();
		void InitializeControllerConnection();
	}

	public delegate void ControllerReferenceChangedEventHandler(object sender, ControllerReferenceChangedEventArgs e);

	public class ControllerReferenceChangedEventArgs : EventArgs
	{
		public ControllerReference Controller { get; set; }
	}

	/// <summary>A station controller's link to its running virtual controller.</summary>
	public class ControllerConnection
	{
		public ControllerConnection(RobControllerConnection robConnection) { RobConnection = robConnection; }

		public RobControllerConnection RobConnection { get; }
	}

	/// <summary>A virtual controller the host knows but has not started (e.g. media missing).</summary>
	public class VirtualControllerReference
	{
		public VirtualControllerReference(string systemPath, string missingMedia)
		{
			SystemPath = systemPath;
			MissingMedia = missingMedia;
		}

		public string SystemPath { get; }
		public string MissingMedia { get; }
		public bool IsStationController { get; set; }
	}

	/// <summary>What the host passes to the plug-in's mapping callback after a controller has started.</summary>
	public class MapControllerArgs
	{
		public RsIrc5Controller Ctrl { get; set; }
		public IEnumerable<Mechanism> Mechs { get; set; }
		public bool CheckBaseFrame { get; set; }
		public bool IgnoreLibraryCheck { get; set; }
		/// <summary>Set by the callback when the controller must restart to take the mapping.</summary>
		public bool RestartNeeded { get; set; }
	}

	public static class ControllerService
	{
		/// <summary>Raised when a controller is added to a station.</summary>
		public static event Action<RsIrc5Controller> Irc5ControllerAdded;

		/// <summary>Raised when a controller is removed from a station.</summary>
		public static event Action<RsIrc5Controller> Irc5ControllerRemoved;

		/// <summary>Called after a virtual controller has started so that the station's mechanisms are mapped to it (set by the plug-in).</summary>
		public static Func<MapControllerArgs, Task> MapControllerAsync { get; set; }

		internal static void OnIrc5ControllerAdded(RsIrc5Controller ctrl) => Irc5ControllerAdded?.Invoke(ctrl);

		internal static void OnIrc5ControllerRemoved(RsIrc5Controller ctrl) => Irc5ControllerRemoved?.Invoke(ctrl);

		/// <summary>
		/// Brings the station's conveyor connections in line with a started controller. The stand-in tracks no conveyor
		/// encoders, so there is nothing to bring over; it only requires the controller to be connected.
		/// </summary>
		public static Task SynchronizeConnections(RsIrc5Controller ctrl)
		{
			if (ctrl.GetControllerConnection() == null)
				throw new InvalidOperationException("The controller is not started.");
			return Task.CompletedTask;
		}
	}

	public static class ControllerWindowServices
	{
		/// <summary>Closes the host windows of a controller (windows whose id names the system id).</summary>
		public static void CloseControllerWindows(string systemId)
		{
			if (string.IsNullOrEmpty(systemId))
				return;
			foreach (var window in UIEnvironment.Windows.Where(w => w.Id != null && w.Id.IndexOf(systemId, StringComparison.OrdinalIgnoreCase) >= 0).ToList())
				window.Close();
		}
	}

	public static class StationsHelper
	{
		public static void ResetDirtyFlag(Station station) => station.IsDirty = false;

		/// <summary>
		/// A controller whose move to disk was interrupted is left in a "RsTempController" folder in the solution folder:
		/// its folder is moved to the controller's system path.
		/// </summary>
		public static void MoveControllerDataToStation(Station station, RsIrc5Controller ctrl)
		{
			if (station == null || string.IsNullOrEmpty(global::RobotStudio.UI.Controller.Solution.ActiveSolutionFolder))
				return;
			var temp = Path.Combine(global::RobotStudio.UI.Controller.Solution.ActiveSolutionFolder, "RsTempController", Path.GetFileName(ctrl.SystemPath));
			if (Directory.Exists(temp) && !Directory.Exists(ctrl.SystemPath))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(ctrl.SystemPath));
				Directory.Move(temp, ctrl.SystemPath);
			}
		}
	}

	/// <summary>The simulation: its state, what it simulates and the process timer.</summary>
	public static class Simulator
	{
		static bool _processTimerEnabled;

		public static SimulationConfiguration ActiveConfiguration { get; } = new SimulationConfiguration();

		public static SimulationState State { get; private set; } = SimulationState.Stopped;

		public static event EventHandler ProcessTimerEnableChanged;
		public static event EventHandler ProcessTimerReset;

		public static bool ProcessTimerEnabled
		{
			get => _processTimerEnabled;
			set
			{
				if (value == _processTimerEnabled)
					return;
				_processTimerEnabled = value;
				ProcessTimerEnableChanged?.Invoke(null, new ProcessTimerEnableChangedEventArgs(value));
			}
		}

		public static void ResetProcessTimer() => ProcessTimerReset?.Invoke(null, EventArgs.Empty);

		/// <summary>Starts the simulation: the programs of the simulated controllers that are running start executing.</summary>
		public static void Start()
		{
			State = SimulationState.Running;
			foreach (var ctrl in ActiveConfiguration.SimulatedObjects.OfType<RsIrc5Controller>())
				VcManager.SetExecutionState(ctrl, Interop.LgVCHelper.LgVCExecutionState.LgVCExecution_Resume);
		}

		public static void Stop()
		{
			State = SimulationState.Stopped;
			foreach (var ctrl in ActiveConfiguration.SimulatedObjects.OfType<RsIrc5Controller>())
				VcManager.SetExecutionState(ctrl, Interop.LgVCHelper.LgVCExecutionState.LgVCExecution_Stopped);
		}
	}

	public class SimulationConfiguration
	{
		public Collection<ProjectObject> SimulatedObjects { get; } = new Collection<ProjectObject>();
	}
}
