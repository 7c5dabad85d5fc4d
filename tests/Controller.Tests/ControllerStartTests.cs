/*
 * Tests for starting, restarting and mapping a station's virtual controllers. ControllerStations
 * builds stations and one-joint robots, pumps the message loop for tasks that need it, and answers
 * the plug-in's own modal forms from Application.Idle. Host dialogs instead take answers queued in
 * HostDialogs before the step that shows them. Most tests let opening a station start its
 * controller, then change the configuration or the station content and restart warm to see how
 * mapping reacts. State shared between tests, such as the selection, the solution folder and event
 * handlers, is restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.API.Internal;
using RobotStudio.Services.Systems;
using ValleTia.Controller;
using ValleTia.GUISupport;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Stations and answers for the controller start, restart, kill and task-frame tests.</summary>
	static class ControllerStations
	{
		public static Station NewStation(out RsIrc5Controller controller, Action<SystemInfo, RsIrc5Controller> configure = null, Mechanism robot = null)
			=> Host.NewStation(out controller, configure, robot);

		public static SystemInfo NewSystem() => Host.NewSystem();

		/// <summary>A robot with one rotational joint, its limits as given.</summary>
		public static Mechanism Robot(double lower, double upper)
		{
			// L0 is the base link. The only joint, J1, turns L1 about the Z axis, and its limits
			// are the ones the mapping tests compare with the controller's.
			var builder = new MechanismBuilder(MechanismType.Robot) { ModelName = "IRB1600", BaseLink = "L0" };
			builder.AddLink("L0", null);
			builder.AddLink("L1", null);
			builder.AddJoint("J1", "L0", "L1", Vector3.ZeroVector, new Vector3(0, 0, 1), JointType.Rotational);
			// For example, Robot(-1, 1) gives J1 the range -1 to 1.
			builder.SetJointLimit("J1", lower, upper);
			var robot = builder.CompileMechanism();
			robot.Name = "IRB1600";
			return robot;
		}

		/// <summary>Runs the message loop until done (at most 5 s).</summary>
		public static void Pump(Func<bool> done)
		{
			// The 5-second cap stops a task that never completes from hanging the test. Callers
			// assert afterwards, so a timeout shows up as a failed assertion rather than an
			// exception.
			var until = DateTime.Now.AddSeconds(5);
			while (!done() && DateTime.Now < until)
			{
				Application.DoEvents();
				// The short sleep keeps the loop from spinning at full speed while the awaited
				// work runs.
				System.Threading.Thread.Sleep(5);
			}
		}

		/// <summary>Answers the plug-in's own modal form T (shown with ShowDialog) from the message loop's idle time: choose
		/// sets it up as a user would, then it closes with result.</summary>
		public static IDisposable Answer<T>(Action<T> choose, DialogResult result) where T : Form => new FormAnswer<T>(choose, result);

		sealed class FormAnswer<T> : IDisposable where T : Form
		{
			readonly Action<T> _choose;
			readonly DialogResult _result;

			public FormAnswer(Action<T> choose, DialogResult result)
			{
				_choose = choose;
				_result = result;
				// Idle fires whenever the message loop runs out of messages, including inside the
				// modal loop of ShowDialog, so any form shown while the hook is in place is
				// answered soon after it appears.
				Application.Idle += OnIdle;
			}

			void OnIdle(object sender, EventArgs e)
			{
				// Every modal form of type T is answered for as long as the hook stays. ToList
				// copies the forms first because setting DialogResult closes a modal form, which
				// would change OpenForms during the loop.
				foreach (var form in Application.OpenForms.OfType<T>().Where(f => f.Modal).ToList())
				{
					_choose?.Invoke(form);
					form.DialogResult = _result;
				}
			}

			/// <summary>
			/// Callers must dispose this, typically with using; otherwise later tests would have
			/// their forms of type T answered too.
			/// </summary>
			public void Dispose() => Application.Idle -= OnIdle;
		}
	}

	/// <summary>Start, auto-start and map controllers to the station (StationVirtualControllerManager, StationVcMapper,
	/// TaskMappingDialog).</summary>
	public class ControllerStartTests
	{
		[Fact]
		public void Opening_a_station_starts_its_controller_and_maps_the_robot()
		{
			ControllerStations.NewStation(out RsIrc5Controller ctrl);

			Assert.Equal(SystemState.Started, ctrl.SystemState);
			Assert.Equal(ABB.Robotics.RobotStudio.UI.ControllerMappingState.Mapped, ctrl.MappingState);
			Assert.Equal("IRB1600", ctrl.MechanicalUnits["ROB_1"].Mechanism.Name);
			Assert.Equal(new[] { "T_ROB1" }, ctrl.Tasks.Select(t => t.Name));
			// A clean start shows no dialog at all.
			Assert.Empty(HostDialogs.Shown);
		}

		[Fact]
		public void Start_command_is_offered_for_a_stopped_controller_and_starts_it()
		{
			ControllerStations.NewStation(out RsIrc5Controller ctrl);
			// The controller is shut down first so that the start command has a stopped controller
			// to act on.
			VcManager.ShutdownController(ctrl).Wait();
			var menu = UIEnvironment.GetContextMenu(typeof(RsIrc5Controller));
			var start = CommandBarButton.FromID("ControllerStartVC");
			Selection.SelectedObjects.Clear();
			Selection.SelectedObjects.Add(ctrl);
			try
			{
				// Raising the update makes the context menu rebuild its items for the selected
				// stopped controller; the start button must sit directly before the restart popup.
				EventDispatcher.RaiseUpdateContent(menu);
				int restart = menu.Controls.IndexOf(CommandBarPopup.FromID("MenuControllerRestart"));
				Assert.Same(start, menu.Controls[restart - 1]);
				Assert.True(start.UpdateUI().Enabled);

				var done = start.Execute();
				ControllerStations.Pump(() => done.IsCompleted);

				Assert.Equal(SystemState.Started, ctrl.SystemState);
				EventDispatcher.RaiseUpdateContent(menu);
				// Once the controller is started, the start button is left out of the menu and
				// disabled.
				Assert.DoesNotContain(start, menu.Controls);
				Assert.False(start.UpdateUI().Enabled);
			}
			finally
			{
				// The selection is shared across tests, so it is cleared even when an assertion
				// fails.
				Selection.SelectedObjects.Clear();
			}
		}

		[Fact]
		public void Missing_media_leaves_the_controller_stopped_and_listed_once_until_the_station_closes()
		{
			ControllerStations.NewStation(out RsIrc5Controller ctrl, (system, c) => system.Products.Add(new MediaProduct { Id = "NotInstalled", Version = "1.0" }));

			Assert.NotEqual(SystemState.Started, ctrl.SystemState);
			// The error text begins with MissingComponentsMsg, filled with the system name and the
			// caption of the InstallationEditor command, and it lists the missing product.
			Assert.Contains(HostDialogs.Shown, d => d.StartsWith("Error: " + string.Format(ControllerResource.MissingComponentsMsg, "System1", CommandBarButton.FromID("InstallationEditor").Caption)) && d.Contains("NotInstalled"));
			var start = CommandBarButton.FromID("ControllerStartVC");
			Selection.SelectedObjects.Clear();
			Selection.SelectedObjects.Add(ctrl);
			try
			{
				// Starting again must not add a second reference for the same system path;
				// Assert.Single below checks this.
				var done = start.Execute();
				ControllerStations.Pump(() => done.IsCompleted);
			}
			finally
			{
				Selection.SelectedObjects.Clear();
			}
			var reference = Assert.Single(ControllerManager.VirtualControllerReferences, r => r.SystemPath == ctrl.SystemPath);
			Assert.True(reference.IsStationController);
			Assert.Contains("NotInstalled", reference.MissingMedia);

			// Closing the station also removes the reference kept for its controller.
			Project.ActiveProject = null;
			Assert.DoesNotContain(reference, ControllerManager.VirtualControllerReferences);
		}

		[Fact]
		public void Missing_system_folder_is_asked_for_and_the_controller_starts_from_the_folder_picked()
		{
			Host.Start();
			var station = new Station { Name = "Cell" };
			string root = Path.Combine(Path.GetTempPath(), "ctrl-tests", Guid.NewGuid().ToString("N"));
			string gone = Path.Combine(root, "Gone"), found = Path.Combine(root, "Found");
			ControllerStations.NewSystem().Save(found);
			var ctrl = ControllerHelper.CreateController(station, gone);
			HostDialogs.Shown.Clear();
			HostDialogs.Answers.Clear();
			// The two answers are used in this order: Yes to the question asking to locate the
			// missing folder, then OK in the system list; the file name queued below is the folder
			// that gets picked.
			HostDialogs.Answers.Enqueue(DialogResult.Yes); // locate it
			HostDialogs.Answers.Enqueue(DialogResult.OK);  // in the system list
			HostDialogs.FileNames.Clear();
			HostDialogs.FileNames.Enqueue(found);

			// Making the station active is what starts its controller, so the question and the new
			// path are checked right after.
			Project.ActiveProject = station;

			Assert.Contains("Question: " + string.Format(ControllerResource.CANT_FIND_SYSTEM_AT_LOCATION_PLEASE_INDICATE_THE_NEW_DIRECTORY, gone), HostDialogs.Shown);
			Assert.Equal(found, ctrl.SystemPath);
			Assert.Equal(SystemState.Started, ctrl.SystemState);
		}

		[Fact]
		public void Missing_system_folder_is_taken_from_the_solution_virtual_controllers_folder()
		{
			Host.Start();
			string solution = Path.Combine(Path.GetTempPath(), "ctrl-tests", Guid.NewGuid().ToString("N"));
			// The system is saved under the solution's virtual controllers folder while the
			// controller points outside it; both paths end in the same system name, System1.
			string inSolution = Path.Combine(solution, SolutionFolders.VirtualControllers, "System1");
			ControllerStations.NewSystem().Save(inSolution);
			var station = new Station { Name = "Cell" };
			var ctrl = ControllerHelper.CreateController(station, Path.Combine(solution, "elsewhere", "System1"));
			HostDialogs.Shown.Clear();
			RobotStudio.UI.Controller.Solution.ActiveSolutionFolder = solution;
			try
			{
				Project.ActiveProject = station;
			}
			finally
			{
				// The solution folder is shared state, so it is reset even if opening the station
				// throws.
				RobotStudio.UI.Controller.Solution.ActiveSolutionFolder = null;
			}

			Assert.Equal(inSolution, ctrl.SystemPath);
			Assert.Equal(SystemState.Started, ctrl.SystemState);
			Assert.DoesNotContain(HostDialogs.Shown, d => d.StartsWith("Question"));
		}

		[Fact]
		public void Mapping_renames_a_chosen_station_task_adds_non_motion_tasks_and_drops_unknown_ones()
		{
			RsTask old = null;
			// With no choose action, the mapping dialog is closed with OK as it was set up; the
			// assertions therefore check the mapping the dialog proposes.
			using (ControllerStations.Answer<TaskMappingDialog>(null, DialogResult.OK))
			{
				// The station has T_ROB1 and T_OLD; the user maps T_OLD to the controller's T_ROB2.
				ControllerStations.NewStation(out RsIrc5Controller ctrl, (system, c) =>
				{
					// old is kept to check that the same task object is renamed, not replaced.
					ControllerHelper.AddTaskToController(c, old = new RsTask { Name = "T_OLD" });
					system.Configuration.Tasks.Add(new VcConfigurationData.CfgTask { Name = "T_ROB2", IsMotionTask = true });
					system.Configuration.Tasks.Add(new VcConfigurationData.CfgTask { Name = "T_BACK", IsMotionTask = false });
				});

				Assert.Equal(new[] { "T_ROB1", "T_ROB2" }, ctrl.Tasks.Select(t => t.Name).OrderBy(n => n));
				Assert.Same(old, ctrl.Tasks["T_ROB2"]);
				// The non-motion task T_BACK is listed apart from the motion tasks.
				Assert.Equal(new[] { "T_BACK" }, ctrl.NonMotionTasks.Select(t => t.Name));
			}
		}

		[Fact]
		public void Mapping_takes_the_controller_joint_limits_onto_the_station_robot()
		{
			ControllerStations.NewStation(out RsIrc5Controller ctrl, null, ControllerStations.Robot(-1, 1));
			// The configuration read at the first start: set the limits, then restart to map again.
			VcManager.GetConfigData(ctrl).MechUnits["ROB_1"].JointLimits[0] = new[] { -2.0, 3.0, 0.0 };

			// A warm restart maps again. GetStaticJointLimits below returns upper before lower, so
			// -2 is read from lower and 3 from upper.
			StationVirtualControllerManager.RestartController(ctrl, VirtualControllerRestartMode.Warm, null, false).Wait();

			ctrl.MechanicalUnits["ROB_1"].Mechanism.GetStaticJointLimits(out double[] upper, out double[] lower);
			Assert.Equal(-2.0, lower[0]);
			Assert.Equal(3.0, upper[0]);
			// The change is logged along with the robot's name.
			Assert.Contains(Logger.Messages, m => m.Text == string.Format(ControllerResource.UPDATED_JOINT_DIFFERENCE, "IRB1600", 1));
		}

		[Fact]
		public void A_mechanism_the_controller_no_longer_uses_is_removed_only_when_the_user_says_no()
		{
			var station = ControllerStations.NewStation(out RsIrc5Controller ctrl);
			var kept = new Mechanism { Name = "Kept", MechanismType = MechanismType.Robot };
			var dropped = new Mechanism { Name = "Dropped", MechanismType = MechanismType.Robot };
			station.GraphicComponents.Add(kept);
			station.GraphicComponents.Add(dropped);
			// Two units that are not in the controller's configuration are added to its first
			// task, so the restart has to ask about each of them.
			ctrl.MechanicalUnits.Add(new RsMechanicalUnit { Name = "ROB_8", Mechanism = kept, Task = ctrl.Tasks[0] });
			ctrl.MechanicalUnits.Add(new RsMechanicalUnit { Name = "ROB_9", Mechanism = dropped, Task = ctrl.Tasks[0] });
			// The first answer, Yes, keeps Kept in the station, and the second, No, removes
			// Dropped; in both cases the unit itself leaves the controller.
			HostDialogs.Answers.Enqueue(DialogResult.Yes);
			HostDialogs.Answers.Enqueue(DialogResult.No);

			StationVirtualControllerManager.RestartController(ctrl, VirtualControllerRestartMode.Warm, null, false).Wait();

			Assert.Contains(kept, station.GraphicComponents);
			Assert.DoesNotContain(dropped, station.GraphicComponents);
			Assert.Equal(new[] { "ROB_1" }, ctrl.MechanicalUnits.Select(u => u.Name));
		}

		[Fact]
		public void A_unit_left_without_robot_gets_the_library_the_user_picks_at_the_next_start()
		{
			// ROB_2 (T_ROB2) is of a model the library map lacks: at the first start the user declines to pick a library.
			var station = ControllerStations.NewStation(out RsIrc5Controller ctrl, (system, c) => Host.AddRobot(system, "T_ROB2", "rob2", "ROB_2", "IRB4600"));
			Assert.Null(ctrl.MechanicalUnits["ROB_2"].Mechanism);
			// The answers for the next start are queued only now: OK to the prompt, then the
			// library IRB2600.rslib, a different model from the IRB4600 the configuration names.
			HostDialogs.Answers.Enqueue(DialogResult.OK);
			HostDialogs.FileNames.Enqueue(Path.Combine(ApiConfiguration.ABBLibraryDirectory, "IRB2600.rslib"));

			// The warm restart asks again about the unit without a robot; the picked library's
			// robot goes into the station and is tied to ROB_2 and its task T_ROB2.
			StationVirtualControllerManager.RestartController(ctrl, VirtualControllerRestartMode.Warm, null, false).Wait();

			var robot = ctrl.MechanicalUnits["ROB_2"].Mechanism;
			Assert.Equal("IRB2600", robot?.ModelName);
			Assert.Contains(robot, station.GraphicComponents);
			Assert.Same(ctrl.Tasks["T_ROB2"], ctrl.MechanicalUnits["ROB_2"].Task);
		}

		[Fact]
		public void Older_manager_adding_a_missing_system_folder_answered_Cancel_adds_nothing()
		{
			var station = ControllerStations.NewStation(out RsIrc5Controller ctrl);
			// Cancel answers the dialog about the missing folder below, so nothing is added.
			HostDialogs.Answers.Enqueue(DialogResult.Cancel);

			// Add mode with a folder that does not exist: the call returns false, and the station
			// keeps only its first controller.
			Assert.False(StationVCManager.StartController(StationVCManager.SystemStartMode.Add, Path.Combine(Path.GetDirectoryName(ctrl.SystemPath), "Gone"),
				ControllerRestartMode.Warm, false, null, false, null));

			Assert.Contains(HostDialogs.Shown, d => d.StartsWith("MessageBox: " + ControllerResource.VC_INIT_ERROR));
			Assert.Equal(new[] { ctrl }, station.Irc5Controllers);
		}

		[Fact]
		public void Older_manager_behind_the_licence_follows_the_station_controllers_and_maps_them()
		{
			// StationVCManager.Init hooks this after the licensed registration; the test begins behind it.
			var hook = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler),
				typeof(StationVCManager).GetMethod("Project_ActiveProjectChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
			var added = new List<string>();
			// This records each system path the older manager reports as added, so the test can
			// check it saw the new station's controller exactly once.
			ControllerAddedToManagerEventHandler onAdded = path => added.Add(path);
			StationVCManager.ControllerAddedEvent += onAdded;
			Project.ActiveProjectChanged += hook;
			try
			{
				ControllerStations.NewStation(out RsIrc5Controller ctrl, null, ControllerStations.Robot(-1, 1));
				// The limits are changed after the station opened, so only the restart below can
				// carry -2 and 3 onto the robot.
				VcManager.GetConfigData(ctrl).MechUnits["ROB_1"].JointLimits[0] = new[] { -2.0, 3.0, 0.0 };

				Assert.Equal(new[] { ctrl.SystemPath }, added);
				Assert.True(StationVCManager.StartController(StationVCManager.SystemStartMode.Restart, ctrl.SystemPath, ControllerRestartMode.Warm, false, null, false, null));

				Assert.Equal(SystemState.Started, ctrl.SystemState);
				Assert.Equal("IRB1600", ctrl.MechanicalUnits["ROB_1"].Mechanism.Name);
				ctrl.MechanicalUnits["ROB_1"].Mechanism.GetStaticJointLimits(out double[] upper, out double[] lower);
				Assert.Equal(new[] { -2.0, 3.0 }, new[] { lower[0], upper[0] });
			}
			finally
			{
				// The station is closed while the hook is still attached, so the older manager
				// handles the close too; both handlers are then removed so later tests run without
				// them.
				Project.ActiveProject = null;
				Project.ActiveProjectChanged -= hook;
				StationVCManager.ControllerAddedEvent -= onAdded;
			}
		}
	}
}
