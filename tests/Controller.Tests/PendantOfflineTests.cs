/*
 * Tests starting and closing the virtual pendant, the offline RAPID profiler's on/off toggle and
 * the go-offline support handed to the host. Pendant processes are traced through a log in the
 * base directory, where each line holds a process id followed by the start arguments. Pendants
 * parses that log, and Exited counts a process that can no longer be found as exited. WaitFor
 * polls a condition for up to 20 seconds, while Wait pumps the message loop until a task
 * completes. Dispose closes all pendants and drops the project.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using Interop.LgVCHelper;
using RobotStudio.API;
using RobotStudio.API.Internal;
using ValleTia.Controller;
using Xunit;

namespace Controller.Tests
{
	/// <summary>The virtual teach pendant (VirtualFP behind StationVCManager's StartVFP/CloseVFP/CloseAllVFPs),
	/// the offline RAPID profiler and the go-offline support the entry hands on to the host.</summary>
	public class PendantOfflineTests : IDisposable
	{
		static readonly string PendantLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Virtual FlexPendant.log");

		static string[] Log() => File.Exists(PendantLog) ? File.ReadAllLines(PendantLog) : new string[0];

		static void WaitFor(Func<bool> condition)
		{
			var clock = Stopwatch.StartNew();
			while (!condition() && clock.ElapsedMilliseconds < 20000)
				System.Threading.Thread.Sleep(50);
			// The condition is checked once more after the loop, so a timeout fails on its final
			// value.
			Assert.True(condition());
		}

		static T Wait<T>(Task<T> task)
		{
			while (!task.IsCompleted)
				Application.DoEvents();
			return task.GetAwaiter().GetResult();
		}

		public void Dispose()
		{
			StationVCManager.CloseAllVFPs();
			Project.ActiveProject = null;
		}

		/// <summary>The pendants started for the system (the stand-in notes "&lt;process id&gt; &lt;arguments&gt;").</summary>
		static int[] Pendants(string arguments) =>
			Log().Where(l => l.EndsWith(" " + arguments)).Select(l => int.Parse(l.Split(' ')[0])).ToArray();

		static bool Exited(int processId)
		{
			try
			{
				return Process.GetProcessById(processId).HasExited;
			}
			catch (ArgumentException)
			{
				// GetProcessById throws ArgumentException when no process has that id, and that
				// case counts as exited.
				return true;
			}
		}

		[Fact]
		public void Pendant_starts_once_per_system_with_the_option_switches_and_is_closed_by_system_or_at_exit()
		{
			Host.NewStation(out RsIrc5Controller c);
			// Deleting the log first makes the line counts start from zero for this test.
			File.Delete(PendantLog);
			// The expected arguments are the system id followed by the three option switches.
			string arguments = c.SystemId + " /panel /notop /noregion";
			StationVCManager.StartVFP(c.SystemId);
			// A second start for the same system starts no further pendant, so only one line
			// appears.
			StationVCManager.StartVFP(c.SystemId);
			WaitFor(() => Pendants(arguments).Length == 1);

			StationVCManager.CloseVFP(c, false);
			WaitFor(() => Exited(Pendants(arguments)[0]));
			StationVCManager.StartVFP(c.SystemId);
			// After the close, a new start adds a second line. CloseAllVFPs then ends that
			// pendant, leaving two lines in all.
			WaitFor(() => Pendants(arguments).Length == 2);
			// What StationVCManager's exit handler runs (hooked by its Init, behind the licence).
			StationVCManager.CloseAllVFPs();
			WaitFor(() => Exited(Pendants(arguments)[1]));
			Assert.Equal(2, Log().Length);
		}

		[Fact]
		public void Offline_profiler_starts_the_rapid_spy_and_a_second_activation_stops_it_keeping_the_log()
		{
			// Nothing in the plug-in calls RAPIDProfilerOffLine (an internal class): its logic alone is tested.
			Host.NewStation(out RsIrc5Controller c);
			var vc = WindowSteps.StartVc(c);
			string log = c.SystemPath + "\\HOME\\spy.log";
			// The spy needs RobotWare 5.14 or later; the station's system is a 7.10.
			Assert.True(RAPIDProfilerOffLine.RapidSpyActivationAvailable(c));
			RAPIDProfilerOffLine.Activate(c);
			// Activation sets the controller's spy file and registers the system's HOME\spy.log as
			// its active profiler log. A second activation clears the spy file but keeps the log
			// registered.
			Assert.Equal("ctrl:spy.log", vc.RapidSpyFile);
			Assert.True(RAPIDProfilerOffLine.Activated(c.SystemId));
			Assert.Equal(log, RAPIDProfiler.ActiveLogFiles[c.SystemId]);

			RAPIDProfilerOffLine.Activate(c);
			Assert.Null(vc.RapidSpyFile);
			Assert.Equal(log, RAPIDProfiler.ActiveLogFiles[c.SystemId]);
		}

		[Fact]
		public void Host_goes_offline_through_the_support_the_entry_handed_on()
		{
			Host.Start();
			Project.ActiveProject = null;
			var support = GoOffline.StationSupport;
			Assert.IsType<GoOfflineSupport>(support);
			// EnsureStation creates a station when none is active and reuses it on a second call.
			support.EnsureStation();
			var station = Station.ActiveStation;
			support.EnsureStation();
			Assert.Same(station, Station.ActiveStation);

			string systemPath = Path.Combine(Path.GetTempPath(), "ctrl-tests", Guid.NewGuid().ToString("N"), "Online1");
			Directory.CreateDirectory(systemPath);
			string systemId;
			// The lock count is one while the lock is held and returns to zero when it is
			// disposed. Wait pumps the loop until StartStationController yields the system id.
			using (support.LockStation())
			{
				Assert.Equal(1, StationOperation.LockCount);
				systemId = Wait(support.StartStationController(systemPath));
			}
			Assert.Equal(0, StationOperation.LockCount);
			var controller = station.Irc5Controllers.Single();
			Assert.Equal(systemId, controller.SystemId);
			Assert.Equal(RobotStudio.Services.Controller.SystemState.Started, controller.SystemState);

			Logger.Messages.Clear();
			// The continuation ignores how SyncToStation ended. An unknown system logs nothing,
			// while the started system logs messages.
			Wait(support.SyncToStation("no such system").ContinueWith(t => 0));
			Assert.Empty(Logger.Messages);
			Wait(support.SyncToStation(systemId).ContinueWith(t => 0));
			Assert.NotEmpty(Logger.Messages);
		}
	}
}
