/*
 * Runs controller commands by their IDs through the host and checks their effect on simulation
 * membership and on running processes. Run registers the command and returns false if its UI state
 * is disabled. Otherwise it executes the command, pumps until the returned task completes, and
 * rethrows any failure through GetResult.
 */
using System;
using System.Diagnostics;
using System.IO;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Kill the virtual controllers, include a controller in simulation, open the system folder
	/// (ControllerKill, ControllerActive, OfflineControllerBrowseSystemFolder; registered behind the licence).</summary>
	public class KillActiveFolderTests
	{
		static bool Run(string id)
		{
			var button = Host.RegisterCommand(id);
			if (!button.UpdateUI().Enabled)
				return false;
			var done = button.Execute();
			ControllerStations.Pump(() => done.IsCompleted);
			done.GetAwaiter().GetResult();
			return true;
		}

		[Fact]
		public void Active_command_includes_the_selected_controller_in_simulation_and_takes_it_out_again()
		{
			ControllerStations.NewStation(out RsIrc5Controller ctrl);
			var simulated = Simulator.ActiveConfiguration.SimulatedObjects;
			// The controller is taken out first, so the command starts unchecked and the first run
			// adds it.
			simulated.Remove(ctrl);
			Selection.SelectedObjects.Clear();
			Selection.SelectedObjects.Add(ctrl);
			try
			{
				Assert.False(Host.RegisterCommand("ControllerActive").UpdateUI().Checked);
				Assert.True(Run("ControllerActive"));
				Assert.Contains(ctrl, simulated);
				Assert.True(Host.RegisterCommand("ControllerActive").UpdateUI().Checked);

				// Running the same command again toggles the controller back out of simulation.
				Assert.True(Run("ControllerActive"));
				Assert.DoesNotContain(ctrl, simulated);
			}
			finally
			{
				Selection.SelectedObjects.Clear();
			}
		}

		[Fact]
		public void Kill_command_ends_the_virtual_controller_processes()
		{
			Host.Start();
			// A process named as the virtual controller's (a copy of sleep).
			string dir = Path.Combine(Path.GetTempPath(), "ctrl-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string exe = Path.Combine(dir, "RobVC");
			File.Copy("/bin/sleep", exe);
			Process.Start("chmod", "+x " + exe).WaitForExit();
			// The process sleeps 60 seconds, so within the 5-second wait only the command can have
			// ended it.
			var vc = Process.Start(exe, "60");
			try
			{
				Assert.True(Run("ControllerKill"));
				Assert.True(vc.WaitForExit(5000));
			}
			finally
			{
				// The process is killed here if the command left it running, so a failing test
				// leaves no process behind.
				if (!vc.HasExited)
					vc.Kill();
			}
		}
	}
}
