/*
 * Tests the move-mechanism commands on a robot that starts at the fixed Pose. Each test fetches a
 * command by id (CommandBarButton.FromID or CommandBarButtonGroup.FromID) and checks UpdateUI for
 * enablement. It runs Execute through RobotStations.Run and then compares joint values or log
 * text. A refused move leaves the robot at Pose and logs a message ending in a resource text
 * formatted with the task name. The pose editor is tested only through its view model VmPoseList,
 * with no view.
 */
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using ValleTia.Controller;
using ValleTia.StationLogic;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Move mechanisms, jump home, poses and robot configurations (MoveMechanismCommands; the pose editor's
	/// view model VmPoseList, whose WPF view MechanismPosesCtrl does not run under Mono).</summary>
	public class MoveMechanismTests
	{
		/// <summary>
		/// The start pose for the six joints. A refused move is recognised by the robot still being
		/// at it.
		/// </summary>
		static readonly double[] Pose = { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6 };

		/// <summary>
		/// Registers the move-mechanism commands before the station is built, then puts ROB_1's
		/// mechanism at Pose. Every test except the registration-level one starts here.
		/// </summary>
		static Mechanism NewRobot(out RsIrc5Controller ctrl)
		{
			RobotStations.RegisterMoveMechanismCommands();
			RobotStations.NewStation(out ctrl);
			var robot = ctrl.MechanicalUnits["ROB_1"].Mechanism;
			robot.SetJointValues(Pose, false);
			return robot;
		}

		[Fact]
		public void Jump_home_moves_the_selected_tasks_robot_home()
		{
			var robot = NewRobot(out RsIrc5Controller ctrl);
			// The task is selected, not the robot. The robot that moves is the mechanism of ROB_1,
			// the unit the station assigns to T_ROB1.
			Selection.SelectedObjects.Add(ctrl.Tasks["T_ROB1"]);
			var jumpHome = CommandBarButton.FromID("JumpHome");

			Assert.True(jumpHome.UpdateUI().Enabled);
			RobotStations.Run(jumpHome.Execute());

			Assert.Equal(robot.GetHomePosition(), robot.GetJointValues());
		}

		[Fact]
		public void Jump_home_is_refused_while_the_tasks_program_runs()
		{
			var robot = NewRobot(out RsIrc5Controller ctrl);
			((Interop.LgVCHelper.LgVCHelperClass)VcManager.GetVCHelper(ctrl)).SetExecutionState(Interop.LgVCHelper.LgVCExecutionState.LgVCExecution_Resume);
			// The execution state set to resume just above makes T_ROB1's program count as
			// running. Jump home is then refused, the robot stays at Pose and the log names the
			// task.
			Selection.SelectedObjects.Add(ctrl.Tasks["T_ROB1"]);

			RobotStations.Run(CommandBarButton.FromID("JumpHome").Execute());

			Assert.Equal(Pose, robot.GetJointValues());
			Assert.Contains(Logger.Messages, m => m.Text.EndsWith(string.Format(ControllerResource.TASK_WRONG_STATE_EXECUTING, "T_ROB1")));
		}

		[Fact]
		public void Move_along_path_is_offered_only_while_no_simulation_runs_and_refused_for_a_program_with_errors()
		{
			NewRobot(out RsIrc5Controller ctrl);
			var path = new RsPathProcedure("Path_10") { ModuleName = "Module1" };
			ctrl.Tasks["T_ROB1"].PathProcedures.Add(path);
			// A syntax error recorded for T_ROB1 lets the command be offered but makes running it
			// log an error instead of moving.
			ctrl.GetControllerConnection().Rapid.ProgramErrors["T_ROB1"] = new RobRapidError { SyntaxError = true };
			Selection.SelectedObjects.Add(path);
			var move = CommandBarButton.FromID("MoveAlongPathProcedure");
			// The finally block stops the simulator even if the assertion fails. Otherwise a
			// running simulation would keep the command disabled for the rest of this test and
			// later ones.
			try
			{
				Simulator.Start();
				Assert.False(move.UpdateUI().Enabled);
			}
			finally
			{
				Simulator.Stop();
			}
			// With the simulation stopped the command is enabled again. Running it reaches the
			// syntax error and logs TASK_RAPID_SYNTAX_ERRORS for T_ROB1.
			Assert.True(move.UpdateUI().Enabled);
			RobotStations.Run(move.Execute());

			Assert.Contains(Logger.Messages, m => m.Text.EndsWith(string.Format(ControllerResource.TASK_RAPID_SYNTAX_ERRORS, "T_ROB1")));
		}

		[Fact]
		public void Only_jump_home_and_move_along_path_are_registered_below_the_pro_level()
		{
			// HandledAtBasicLevel holds the handled commands below the pro level: only these two,
			// in this order. MoveToMoveInstruction is handled by the end, so it comes in only at a
			// higher level.
			Assert.Equal(new[] { "JumpHome", "MoveAlongPathProcedure" }, RobotStations.HandledAtBasicLevel);
			Assert.True(CommandBarButton.FromID("MoveToMoveInstruction").IsHandled);
		}

		[Fact]
		public void Move_to_pose_offers_home_sync_and_the_user_poses_and_moves_there()
		{
			var robot = NewRobot(out _);
			// Service is the only user pose. Display lists the home pose and then the user poses,
			// so Last() is Service, and executing its Tag moves the joints to Service's values.
			robot.SetUserDefinedJointPositions(new Dictionary<string, double[]> { { "Service", new[] { 1.0, 0, 0, 0, 0, 0 } } });
			Selection.SelectedObjects.Add(robot);
			var poses = CommandBarButtonGroup.FromID("MoveToPoseGroup");

			var items = poses.Display();
			poses.Execute(items.Last().Tag);

			Assert.Equal(new[] { ControllerResource.HOMEPOSE, "Service" }, items.Select(i => i.Caption));
			Assert.Equal(new[] { 1.0, 0, 0, 0, 0, 0 }, robot.GetJointValues());
		}

		[Fact]
		public void Configurations_list_the_current_one_first_and_checked_and_another_is_applied_as_one_undo_step()
		{
			var robot = NewRobot(out _);
			Selection.SelectedObjects.Add(robot);
			// The menu's mode is EnabledIfObject, which is why the robot is selected first.
			Assert.Equal(CommandBarPopupEnableMode.EnabledIfObject, CommandBarPopup.FromID("RobotConfigurationsMenu").Enabled);
			var configurations = CommandBarButtonGroup.FromID("RobotConfigurationsList");
			int undoSteps = Project.UndoContext.UndoSteps.Count;

			// Display gives one item per configuration, with the current one first and checked.
			// Executing the second item's Tag has three effects: the robot's GetConfiguration text
			// then equals that item's caption, the joints leave Pose, and the undo stack grows by
			// exactly one step.
			var items = configurations.Display();
			configurations.Execute(items[1].Tag);

			Assert.Equal(new[] { true, false }, items.Select(i => i.Checked));
			Assert.Equal(robot.GetConfiguration().ToString(), items[1].Caption);
			Assert.NotEqual(Pose, robot.GetJointValues());
			Assert.Equal(undoSteps + 1, Project.UndoContext.UndoSteps.Count);
		}

		[Fact]
		public void Pose_editor_lists_home_and_sync_read_only_before_the_user_poses_with_their_transition_times()
		{
			var robot = NewRobot(out _);
			robot.SetUserDefinedJointPositions(new Dictionary<string, double[]> { { "Service", new[] { 1.0, 0, 0, 0, 0, 0 } } });
			// Transition times are keyed by a pair of pose names; here the pair is HomePosition to
			// Service, with 1.5.
			robot.SetTransitionTimes(new Dictionary<string[], double> { { new[] { "HomePosition", "Service" }, 1.5 } });

			var editor = new VmPoseList(robot);
			// Choosing the user pose makes it editable. The other pose then defaults to
			// HomePosition, and the time shown is the 1.5 stored for that pair.
			editor.SelectedPose = editor.Poses.Last();

			// HomePosition and SyncPosition come first and are read-only, ahead of the user poses.
			Assert.Equal(new[] { "HomePosition", "SyncPosition", "Service" }, editor.Poses.Select(p => p.Name));
			Assert.Equal(new[] { true, true, false }, editor.Poses.Select(p => p.IsReadOnly));
			Assert.True(editor.CanEditPose);
			Assert.Equal("HomePosition", editor.SelectedOtherPose.Name);
			Assert.Equal(1.5, editor.TransitionTime);
		}
	}
}
