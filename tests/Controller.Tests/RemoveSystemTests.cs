/*
 * Checks the remove-system command on a station whose controller is the only selected object. The
 * answer queued in HostDialogs before the command runs decides the outcome. Yes keeps the
 * controller's tasks in the station, No drops them and detaches work objects, and Cancel leaves
 * everything as it was. A last test checks that the command is disabled, with a reason, while the
 * simulation runs.
 */
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using ValleTia.AttachmentManager;
using ValleTia.Controller;
using ValleTia.GUISupport;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Remove a system from the station (ControllerRemoveSystem → ControllerCommandHandler.RemoveSystem).</summary>
	public class RemoveSystemTests
	{
		static Station Select(out RsIrc5Controller ctrl, out Mechanism robot)
		{
			var station = SystemCommands.NewStation(out ctrl);
			robot = ctrl.MechanicalUnits["ROB_1"].Mechanism;
			// The selection is cleared first so the controller is the only selected object, which
			// the Cancel test checks at the end.
			Selection.SelectedObjects.Clear();
			Selection.SelectedObjects.Add(ctrl);
			return station;
		}

		[Fact]
		public void Remove_system_keeping_data_moves_tasks_to_the_station_and_removes_robot_and_controller()
		{
			var station = Select(out RsIrc5Controller ctrl, out Mechanism robot);
			// One answer per test, queued before Run, because the command's question is answered
			// from this queue.
			HostDialogs.Answers.Enqueue(DialogResult.Yes);

			Assert.True(SystemCommands.Run("ControllerRemoveSystem"));

			// EndsWith allows text before the keep-data question in the shown dialog.
			Assert.Contains(HostDialogs.Shown, d => d.EndsWith(ControllerResource.KEEP_DATA_QUESTION));
			Assert.Empty(station.Irc5Controllers);
			Assert.DoesNotContain(robot, station.GraphicComponents);
			// With data kept, exactly one task, T_ROB1, is left in the station, and the selection
			// is emptied.
			Assert.Equal("T_ROB1", station.Tasks.Single().Name);
			Assert.Empty(Selection.SelectedObjects);
		}

		[Fact]
		public void Remove_system_without_keeping_data_detaches_work_objects_and_leaves_the_tasks_out()
		{
			var station = Select(out RsIrc5Controller ctrl, out Mechanism robot);
			var table = new Mechanism { Name = "Table" };
			station.GraphicComponents.Add(table);
			var wobj = new RsWorkObject { Name = "wobjTable" };
			var task = ctrl.Tasks["T_ROB1"];
			task.DataDeclarations.Add(wobj);
			station.ActiveTask = task;
			// The work object is attached to a separate mechanism so the test can see that removal
			// without keeping data detaches it, while that mechanism stays in the station.
			AttachHandler.DoAttach(new object[] { wobj }, table);
			HostDialogs.Answers.Enqueue(DialogResult.No);

			Assert.True(SystemCommands.Run("ControllerRemoveSystem"));

			Assert.False(AttachHandler.IsAttached(wobj));
			Assert.Empty(station.Irc5Controllers);
			Assert.Empty(station.Tasks);
			Assert.Null(station.ActiveTask);
			Assert.Contains(table, station.GraphicComponents);
		}

		[Fact]
		public void Cancel_leaves_the_station_as_it_was()
		{
			var station = Select(out RsIrc5Controller ctrl, out Mechanism robot);
			HostDialogs.Answers.Enqueue(DialogResult.Cancel);

			// Run reports true even when cancelled. Only the unchanged station, robot and
			// selection show that nothing was removed.
			Assert.True(SystemCommands.Run("ControllerRemoveSystem"));

			Assert.Same(ctrl, station.Irc5Controllers.Single());
			Assert.Contains(robot, station.GraphicComponents);
			Assert.Same(ctrl, Selection.SelectedObjects.Single());
		}

		[Fact]
		public void Remove_system_is_disabled_with_a_reason_while_the_simulation_runs()
		{
			Select(out RsIrc5Controller ctrl, out Mechanism robot);
			var button = SystemCommands.Register("ControllerRemoveSystem");
			// The try/finally stops the simulation even when an assertion fails, so later tests
			// never start with it running. Once stopped, the command is enabled again and the
			// reason is cleared.
			Simulator.Start();
			try
			{
				Assert.False(button.UpdateUI().Enabled);
				Assert.Equal(ControllerResource.DisabledReasonSimulationNotStopped, button.Track().DisabledReason);
			}
			finally
			{
				Simulator.Stop();
			}
			Assert.True(button.UpdateUI().Enabled);
			Assert.Null(button.Track().DisabledReason);
		}
	}
}
