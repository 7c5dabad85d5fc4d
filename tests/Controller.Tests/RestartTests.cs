/*
 * Tests restarting and shutting down a station controller through RestartHandler. Its two
 * delegates are bound by reflection to the non-public static RestartHandler_ methods of
 * ControllerCommandHandler. Each test hooks these first, then builds a station and addresses the
 * controller by a reference made from its system id and name. Restarts are judged by the sequence
 * of system states and by VfpLauncher's open systems. Availability is checked for an unknown
 * system, a missing system folder and a shutdown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.RobApi;
using ValleTia.Controller;
using ValleTia.Framework;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Restart and shut down a station controller through the host's restart command
	/// (RestartHandler_* of ControllerCommandHandler, hooked by the protected InitializeFree).</summary>
	public class RestartTests
	{
		/// <summary>Hooks the plug-in's restart handlers into the host as the protected InitializeFree would.</summary>
		static void HookRestartHandlers()
		{
			const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
			// GetMethod returns null for a renamed handler, and CreateDelegate then throws, as it
			// does when the signature does not match the Func type. Either way the test fails at
			// once.
			RestartHandler.CanRestartStationController = (Func<ControllerObjectReference, RobRestartMode, bool>)Delegate.CreateDelegate(
				typeof(Func<ControllerObjectReference, RobRestartMode, bool>), typeof(ControllerCommandHandler).GetMethod("RestartHandler_CanRestartStationController", flags));
			RestartHandler.RestartStationController = (Func<ControllerObjectReference, RobRestartMode, Task>)Delegate.CreateDelegate(
				typeof(Func<ControllerObjectReference, RobRestartMode, Task>), typeof(ControllerCommandHandler).GetMethod("RestartHandler_RestartStationController", flags));
		}

		static ControllerObjectReference Reference(RsIrc5Controller ctrl) => new ControllerObjectReference(ctrl.SystemId, ControllerObjectType.Controller, ctrl.Name);

		[Fact]
		public void Restart_restarts_and_shutdown_stops_the_station_controller()
		{
			HookRestartHandlers();
			ControllerStations.NewStation(out RsIrc5Controller ctrl);
			var states = new System.Collections.Generic.List<SystemState>();
			// Records every state change in order, so the exact restart sequence can be compared.
			ctrl.SystemStateChanged += (s, e) => states.Add(ctrl.SystemState);
			// The system is marked as open so the test can see that a warm start keeps it listed
			// and a shutdown removes it.
			VfpLauncher.OpenSystems.Add(ctrl.SystemId);

			// A warm start goes through Restarting to Started with nothing in between. Result
			// blocks until the restart task is done.
			Assert.True(RestartHandler.RestartAsync(Reference(ctrl), RobRestartMode.WarmStart).Result);
			Assert.Equal(new[] { SystemState.Restarting, SystemState.Started }, states.ToArray());
			Assert.Contains(ctrl.SystemId, VfpLauncher.OpenSystems);

			// A shutdown leaves the controller Stopped, with no connection, and no longer among
			// the open systems.
			Assert.True(RestartHandler.RestartAsync(Reference(ctrl), RobRestartMode.ShutdownStart).Result);
			Assert.Equal(SystemState.Stopped, ctrl.SystemState);
			Assert.Null(ctrl.GetControllerConnection());
			Assert.DoesNotContain(ctrl.SystemId, VfpLauncher.OpenSystems);
			// The restart menu of a controller that does not run answers without a connection.
			Assert.True(RestartHandler.CanRestartStationController(Reference(ctrl), RobRestartMode.WarmStart));
		}

		[Fact]
		public void Restart_is_refused_for_an_unknown_system_and_without_the_system_folder_but_shutdown_is_not()
		{
			HookRestartHandlers();
			ControllerStations.NewStation(out RsIrc5Controller ctrl);

			// A reference with a fresh GUID as system id matches no controller, so the restart
			// answers false instead of throwing.
			Assert.False(RestartHandler.RestartAsync(new ControllerObjectReference(Guid.NewGuid().ToString(), ControllerObjectType.Controller, "Other"), RobRestartMode.WarmStart).Result);

			Assert.True(RestartHandler.CanRestartStationController(Reference(ctrl), RobRestartMode.WarmStart));

			string moved = ctrl.SystemPath + "-moved";
			// With the system folder moved away a warm start is refused. The folder is moved back
			// in finally, so the station's system path exists again even if an assertion fails.
			Directory.Move(ctrl.SystemPath, moved);
			try
			{
				Assert.False(RestartHandler.CanRestartStationController(Reference(ctrl), RobRestartMode.WarmStart));
				// Shutting down needs no folder, only a running controller.
				Assert.True(RestartHandler.CanRestartStationController(Reference(ctrl), RobRestartMode.ShutdownStart));
			}
			finally
			{
				Directory.Move(moved, ctrl.SystemPath);
			}
		}
	}
}
