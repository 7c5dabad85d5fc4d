/*
 * Drives the process timer through its command bar entries and checks the clock against real time
 * slept while the simulation runs. Each test builds a station with a started virtual controller,
 * adds it to the simulator's simulated objects, toggles ProcessTimerStartStop, and reads the clock
 * through Seconds. Dispose stops the simulation, empties the simulated objects, disables the timer
 * and drops the active project, because all of these are shared between tests.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using Xunit;

namespace Controller.Tests
{
	/// <summary>The process timer commands and the clock the entry puts into the command bar.</summary>
	public class ProcessTimerTests : IDisposable
	{
		/// <summary>
		/// The clock is the control hosted by the command bar entry ProcessTimerReference. The cast
		/// throws if that entry is not a CommandBarCustomControl.
		/// </summary>
		static Control Clock => ((CommandBarCustomControl)UIEnvironment.CommandBarControls["ProcessTimerReference"]).Control;

		/// <summary>The clock's seconds (the text is "&lt;seconds&gt; &lt;unit&gt;").</summary>
		static double Seconds()
		{
			// The start/stop button's UpdateUI runs before the text is read, so the clock is read
			// after the command bar's update pass.
			CommandBarButton.FromID("ProcessTimerStartStop").UpdateUI();
			// Only the first space-separated token is parsed, in the current culture. For example,
			// "0,31 s" under a comma-decimal culture reads as 0.31. A text that does not begin
			// with a number throws FormatException.
			return double.Parse(Clock.Text.Split(' ')[0], CultureInfo.CurrentCulture);
		}

		public void Dispose()
		{
			// The order is stop, then clear, then disable, then drop the project, so the next test
			// starts with nothing running and no active project.
			Simulator.Stop();
			Simulator.ActiveConfiguration.SimulatedObjects.Clear();
			Simulator.ProcessTimerEnabled = false;
			Project.ActiveProject = null;
		}

		[Fact]
		public void Start_stop_counts_the_running_controllers_time_and_reset_clears_it()
		{
			Host.NewStation(out RsIrc5Controller c);
			WindowSteps.StartVc(c);
			Simulator.ActiveConfiguration.SimulatedObjects.Add(c);

			WindowSteps.Run("ProcessTimerStartStop");
			Assert.True(Simulator.ProcessTimerEnabled);
			Assert.True(CommandBarButton.FromID("ProcessTimerStartStop").UpdateUI().Checked);
			Simulator.Start();
			Thread.Sleep(300);
			Simulator.Stop();
			double counted = Seconds();
			// 300 ms of running must read at least 0.2 s. The upper bound of 5 s leaves room for
			// the time Start and Stop take.
			Assert.InRange(counted, 0.2, 5);

			WindowSteps.Run("ProcessTimerReset");
			// Reset brings the clock to exactly zero, not just to a small value.
			Assert.Equal(0, Seconds());
		}

		[Fact]
		public void Only_time_run_while_the_timer_is_enabled_counts()
		{
			Host.NewStation(out RsIrc5Controller c);
			WindowSteps.StartVc(c);
			Simulator.ActiveConfiguration.SimulatedObjects.Add(c);
			Simulator.Start();
			Thread.Sleep(1000);
			// A full second of simulation with the timer disabled must leave the clock at exactly
			// 0. Time run before enabling is never counted.
			Assert.Equal(0, Seconds());

			WindowSteps.Run("ProcessTimerStartStop");
			// Enabling alone may add at most 0.1 s.
			Assert.InRange(Seconds(), 0, 0.1);
			Thread.Sleep(300);
			WindowSteps.Run("ProcessTimerStartStop");
			double counted = Seconds();
			Assert.InRange(counted, 0.2, 1.0);
			Thread.Sleep(300);
			// Once the timer is disabled the clock is frozen, so 300 ms later it reads exactly the
			// same value.
			Assert.Equal(counted, Seconds());
		}

		[Fact]
		public void When_the_first_running_controller_stops_the_next_one_drives_the_clock_without_counting_twice()
		{
			var station = Host.NewStation(out RsIrc5Controller first);
			var second = ControllerHelper.CreateController(station, first.SystemPath + "b");
			System.IO.Directory.CreateDirectory(second.SystemPath);
			var firstVc = WindowSteps.StartVc(first);
			var secondVc = WindowSteps.StartVc(second);
			Simulator.ActiveConfiguration.SimulatedObjects.Add(first);
			Simulator.ActiveConfiguration.SimulatedObjects.Add(second);
			WindowSteps.Run("ProcessTimerStartStop");
			Simulator.Start();
			Thread.Sleep(300);

			// Stopping the first controller mid-run hands the clock over to the second.
			firstVc.SetExecutionState(Interop.LgVCHelper.LgVCExecutionState.LgVCExecution_Stopped);
			double firstTime = firstVc.GetProcessTime() / 1000.0, secondAtHandover = secondVc.GetProcessTime() / 1000.0;
			Thread.Sleep(300);
			// The expected value is the first controller's total plus what the second ran after
			// the handover. For example, first 0.31 s, second 0.31 s at the handover and 0.62 s
			// later gives 0.31 + 0.31 = 0.62 s, not 0.93 s. This is what shows the second's time
			// before the handover is not counted twice.
			double expected = firstTime + secondVc.GetProcessTime() / 1000.0 - secondAtHandover;
			Assert.InRange(Seconds(), expected - 0.15, expected + 0.15);
		}

		[Fact]
		public void A_new_project_starts_from_zero_and_no_longer_follows_the_old_controllers()
		{
			Host.NewStation(out RsIrc5Controller old);
			WindowSteps.StartVc(old);
			Simulator.ActiveConfiguration.SimulatedObjects.Add(old);
			WindowSteps.Run("ProcessTimerStartStop");
			Simulator.Start();
			Thread.Sleep(300);
			Assert.NotEqual(0, Seconds());

			// Replacing the active project zeroes the clock at once. The old controller, still
			// running until Stop, adds nothing afterwards.
			Project.ActiveProject = new Station();
			Assert.Equal(0, Seconds());
			Thread.Sleep(300);
			Simulator.Stop();
			Assert.Equal(0, Seconds());
			// With no project at all, the reset command is disabled.
			Project.ActiveProject = null;
			Assert.False(CommandBarButton.FromID("ProcessTimerReset").UpdateUI().Enabled);
		}
	}
}
