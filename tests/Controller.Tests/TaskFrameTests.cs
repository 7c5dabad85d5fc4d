/*
 * Tests how the task frame services answer when a controller's robot is moved by hand in the 3D
 * view or aligned to a conveyor connection. Before a drag, the tests queue HostDialogs answers in
 * the order the questions will come. They then check the robot pose, the task frames, the base
 * frame, the logged messages and the states the controller passes through. Drag imitates the view:
 * it moves the robot first, then ends a MoveFrame freehand that carries the robot's previous
 * matrix.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Systems;
using ValleTia.Controller;
using ValleTia.GUISupport;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Move base and task frames after a freehand move (TaskFrameServices, whose Init runs behind the licence).</summary>
	public class TaskFrameTests
	{
		/// <summary>TaskFrameServices.Init as the licensed StationVCManager.Init runs it; disposing unhooks it again so
		/// other tests' moves log nothing.</summary>
		sealed class Hooked : IDisposable
		{
			public Hooked() => TaskFrameServices.Init();

			public void Dispose()
			{
				const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
				// Delegates made from the same static method compare equal to those Init
				// subscribed, so -= removes them. If a handler's name changes, GetMethod returns
				// null and CreateDelegate throws.
				ProjectObject.ProjectObjectChanged -= (EventHandler<ProjectObjectChangedEventArgs>)Delegate.CreateDelegate(
					typeof(EventHandler<ProjectObjectChangedEventArgs>), typeof(TaskFrameServices).GetMethod("ProjectObject_ProjectObjectChanged", flags));
				GraphicPicker.AfterFreehand -= (EventHandler<AfterFreehandEventArgs>)Delegate.CreateDelegate(
					typeof(EventHandler<AfterFreehandEventArgs>), typeof(TaskFrameServices).GetMethod("GraphicPicker_AfterFreehand", flags));
			}
		}

		/// <summary>Drags the robot in MoveFrame mode to target and ends the drag, as the 3D view does.</summary>
		static AfterFreehandEventArgs Drag(Mechanism robot, Matrix4 target)
		{
			// Taken before the move so that the event tells the handler where the robot was.
			var original = robot.Transform.GlobalMatrix;
			robot.Transform.GlobalMatrix = target;
			var e = new AfterFreehandEventArgs { Object = robot, OriginalGlobalMatrix = original };
			// The handlers under test are reached through EndFreehand on a fresh picker.
			new GraphicPicker { FreehandMode = FreehandMode.MoveFrame }.EndFreehand(e);
			return e;
		}

		/// <summary>
		/// A pose away from identity, where a new controller's robot starts.
		/// </summary>
		static readonly Matrix4 Target = new Matrix4(new Vector3(1.2, 0.5, 0), new Vector3(0, 0, 0.5));

		[Fact]
		public void Freehand_move_without_the_task_frame_writes_the_new_base_frame_and_restarts()
		{
			// Answering No to the task frame and Yes to applying leaves the task frame at
			// identity, gives the base frame the target, and restarts the controller;
			// ResetFreehand stays false, so the robot stays where it was dragged.
			using (new Hooked())
			{
				ControllerStations.NewStation(out RsIrc5Controller ctrl);
				var robot = ctrl.MechanicalUnits["ROB_1"].Mechanism;
				var states = new System.Collections.Generic.List<SystemState>();
				// Every state is recorded because a restart passes through Restarting before
				// Started.
				ctrl.SystemStateChanged += (s, e) => states.Add(ctrl.SystemState);
				HostDialogs.Answers.Enqueue(DialogResult.No);  // do not move the task frame
				HostDialogs.Answers.Enqueue(DialogResult.Yes); // apply the configuration and restart

				var e = Drag(robot, Target);
				// Pumps until Started is seen, so the asserts run after the restart.
				ControllerStations.Pump(() => states.Contains(SystemState.Started));

				Assert.False(e.ResetFreehand);
				Assert.True(robot.Transform.GlobalMatrix.AlmostEquals(Target));
				Assert.True(ctrl.Tasks[0].Frame.AlmostEquals(Matrix4.Identity));
				Assert.True(ctrl.MechanicalUnits["ROB_1"].BaseFrame.Matrix.AlmostEquals(Target));
				Assert.True(VcManager.IsBaseFrameUpdated(ctrl, robot));
				Assert.Contains(SystemState.Restarting, states);
			}
		}

		[Fact]
		public void Freehand_move_with_the_task_frame_moves_the_task_frame_and_keeps_the_base_frame()
		{
			// With the task frame at the inverse of a 0.2 x offset, Yes moves the task frame to
			// Target * offset⁻¹, so it keeps the same offset from the robot. The base frame stays,
			// and no warning is shown.
			using (new Hooked())
			{
				ControllerStations.NewStation(out RsIrc5Controller ctrl);
				var robot = ctrl.MechanicalUnits["ROB_1"].Mechanism;
				// The robot stands 0.2 along x from its task frame.
				var offset = new Matrix4(new Vector3(0.2, 0, 0));
				ctrl.Tasks[0].Frame = offset.Inverse();
				HostDialogs.Answers.Enqueue(DialogResult.Yes); // move the task frame too

				Drag(robot, Target);

				Assert.True(robot.Transform.GlobalMatrix.AlmostEquals(Target));
				Assert.True(ctrl.Tasks[0].Frame.AlmostEquals(Target * offset.Inverse()));
				Assert.DoesNotContain(HostDialogs.Shown, d => d.StartsWith("Warning"));
			}
		}

		[Fact]
		public void Task_frame_follows_for_every_task_but_on_a_MultiMove_system_only_for_the_robot_task()
		{
			using (new Hooked())
			{
				// Adds a second motion task T_ROB2 to the controller and to its configuration
				// before the station is used.
				ControllerStations.NewStation(out RsIrc5Controller ctrl, (system, c) =>
				{
					ControllerHelper.AddTaskToController(c, new RsTask { Name = "T_ROB2" });
					system.Configuration.Tasks.Add(new VcConfigurationData.CfgTask { Name = "T_ROB2", IsMotionTask = true });
				});
				var robot = ctrl.MechanicalUnits["ROB_1"].Mechanism;
				var other = ctrl.Tasks["T_ROB2"];

				HostDialogs.Answers.Enqueue(DialogResult.Yes);
				Drag(robot, Target);
				// While the system is not MultiMove, the drag moves the other task's frame too.
				Assert.True(other.Frame.AlmostEquals(Target));

				// After switching the configuration to MultiMove, the drag back to identity moves
				// only T_ROB1; T_ROB2 stays at Target.
				VcManager.GetConfigData(ctrl).MultiMoveType = VcConfigurationData.MultiMoveOptionType.MultiMove;
				var back = Matrix4.Identity;
				HostDialogs.Answers.Enqueue(DialogResult.Yes);
				Drag(robot, back);
				Assert.True(ctrl.Tasks["T_ROB1"].Frame.AlmostEquals(back));
				Assert.True(other.Frame.AlmostEquals(Target));
			}
		}

		[Fact]
		public void Cancelled_freehand_move_puts_the_robot_back()
		{
			using (new Hooked())
			{
				ControllerStations.NewStation(out RsIrc5Controller ctrl);
				var robot = ctrl.MechanicalUnits["ROB_1"].Mechanism;

				var e = Drag(robot, Target); // no answer queued: the question is cancelled

				// ResetFreehand is set and the robot is back at identity; the question about
				// moving the task frame was still shown.
				Assert.True(e.ResetFreehand);
				Assert.True(robot.Transform.GlobalMatrix.AlmostEquals(Matrix4.Identity));
				Assert.Contains("Question: " + ControllerResource.QuestionMoveTaskFrame, HostDialogs.Shown);
			}
		}

		[Fact]
		public void Aligning_the_layout_to_a_conveyor_connection_moves_the_task_frame_and_restarts()
		{
			// Runs without Hooked, because the alignment is called directly rather than through an
			// event.
			ControllerStations.NewStation(out RsIrc5Controller ctrl);
			var states = new System.Collections.Generic.List<SystemState>();
			ctrl.SystemStateChanged += (s, e) => states.Add(ctrl.SystemState);
			var connection = new ABB.Robotics.RobotStudio.Stations.Forms.ConveyorConnection { Irc5Controller = ctrl, MechanicalUnitName = "ROB_1" };
			connection.Transform.GlobalMatrix = Target;

			var aligned = TaskFrameServices.AlignSystemLayoutToConveyorConnection(connection, true);
			// Pumps until both the alignment task has finished and the controller is started
			// again.
			ControllerStations.Pump(() => aligned.IsCompleted && states.Contains(SystemState.Started));

			Assert.True(aligned.Result);
			Assert.True(ctrl.Tasks[0].Frame.AlmostEquals(Target));
			Assert.Contains(SystemState.Restarting, states);
		}

		[Fact]
		public void Moving_a_controller_robot_warns_that_the_base_frame_changed_unless_it_is_attached()
		{
			using (new Hooked())
			{
				// Setting the transform directly, without a drag, logs the base frame warning
				// exactly once.
				var station = ControllerStations.NewStation(out RsIrc5Controller ctrl);
				var robot = ctrl.MechanicalUnits["ROB_1"].Mechanism;

				robot.Transform.GlobalMatrix = Target;
				Assert.Single(Logger.Messages, m => m.Text == ControllerResource.BASEFRAME_CHANGED);

				// Back where the controller has it: nothing to warn about.
				Logger.Messages.Clear();
				robot.Transform.GlobalMatrix = Matrix4.Identity;
				Assert.Empty(Logger.Messages);

				// Once the robot is attached to a TrackMotion mechanism, moving it logs nothing.
				var holder = new Mechanism { Name = "Track", MechanismType = MechanismType.TrackMotion };
				station.GraphicComponents.Add(holder);
				station.Attachments.Add(new Attachment { AttachmentParent = holder, AttachmentChild = robot });
				robot.Transform.GlobalMatrix = Target;
				Assert.Empty(Logger.Messages);
			}
		}
	}
}
