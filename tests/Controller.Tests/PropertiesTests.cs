using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.Services.Controller;
using ValleTia.Controller;
using ValleTia.GUISupport;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Mechanical-unit and system properties (the MechanicalUnitProperties command's dialog and its pages:
	/// SystemProperties, EditMechanismModel, EditMechanicalUnit, EditCalibrationPosition, EditMechUnitMapping).</summary>
	public class PropertiesTests
	{
		/// <summary>Runs the command with the controller selected; once the dialog shows its pages, use works in it
		/// (from the message loop, as a user would) and must close it.</summary>
		static void RunCommand(RsIrc5Controller ctrl, Action<MechanicalUnitPropertiesDialog, TreeView> use)
		{
			Selection.SelectedObjects.Clear();
			Selection.SelectedObjects.Add(ctrl);
			var cmd = Host.RegisterCommand("MechanicalUnitProperties");
			Assert.True(cmd.UpdateUI().Enabled);
			// Mono's web browser without an engine: finalizing any earlier browser turns off each browser not yet
			// drawn, and this dialog's browser then throws once a second dialog disables this one. Earlier dialogs
			// are finalized before this one is made.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			bool used = false;
			using (RobotStations.Answer<MechanicalUnitPropertiesDialog>(dlg =>
			{
				// The pages are built once the dialog shows; it selects the system page when they are there.
				var tree = dlg.Controls.OfType<TreeView>().Single();
				RobotStations.Pump(() => tree.SelectedNode != null);
				used = true;
				use(dlg, tree);
			}))
				RobotStations.Run(cmd.Execute());
			Assert.True(used);
		}

		static TreeNode Node(TreeView tree, string text) => Flatten(tree.Nodes).Single(n => n.Text == text);

		static IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Flatten(n.Nodes)));

		/// <summary>OK closes the dialog first and then applies the pages it gathers from its tree. .NET closes a modal
		/// dialog only once the click handler returns; Mono closes it (and clears the tree) at once, so that first close
		/// is put off here until the dialog sets its result.</summary>
		static void ClickOk(MechanicalUnitPropertiesDialog dlg)
		{
			bool putOff = false;
			dlg.FormClosing += (s, e) =>
			{
				if (!putOff)
					e.Cancel = putOff = true;
			};
			RobotStations.Click(dlg, "buttonOk");
		}

		[Fact]
		public void Properties_command_lists_the_pages_and_OK_writes_a_changed_base_frame_then_restarts()
		{
			RobotStations.NewStation(out RsIrc5Controller ctrl);
			var states = new List<SystemState>();
			ctrl.SystemStateChanged += (s, e) => states.Add(ctrl.SystemState);
			HostDialogs.Answers.Enqueue(DialogResult.Yes);
			string[] pages = null;

			RunCommand(ctrl, (dlg, tree) =>
			{
				pages = Flatten(tree.Nodes).Skip(1).Select(n => n.Text).ToArray();
				var unit = (EditMechanicalUnit)Node(tree, "ROB_1").Tag;
				RobotStations.All(unit).OfType<PositionControl>().First().Value = new Vector3(0.5, 0, 0);
				ClickOk(dlg);
			});

			Assert.Equal(new[] { "T_ROB1", "IRB1600", "ROB_1" }, pages);
			Assert.Equal(new Vector3(0.5, 0, 0), ctrl.MechanicalUnits["ROB_1"].BaseFrame.Matrix.Translation);
			Assert.Contains("Question: " + ControllerResource.RESTART_QUESTION, HostDialogs.Shown);
			Assert.Contains(SystemState.Restarting, states);
			Assert.Equal(SystemState.Started, ctrl.SystemState);
		}

		[Fact]
		public void A_joint_mapping_changed_on_the_mechanism_page_is_written_to_the_unit_on_OK()
		{
			RobotStations.NewStation(out RsIrc5Controller ctrl);
			string[] offered = null;

			using (RobotStations.Answer<EditMechUnitMapping>(mapping =>
			{
				var joints = RobotStations.All(mapping).OfType<ComboBox>().ToList();
				offered = joints[0].Items.Cast<string>().ToArray();
				// The unit's first two joints change places on the mechanism.
				joints[0].SelectedIndex = 1;
				joints[1].SelectedIndex = 0;
				mapping.DialogResult = DialogResult.OK;
			}))
				RunCommand(ctrl, (dlg, tree) =>
				{
					tree.SelectedNode = Node(tree, "IRB1600");
					RobotStations.Click((Control)tree.SelectedNode.Tag, "buttonChangeMapping");
					ClickOk(dlg);
				});

			Assert.Equal(6, offered.Length);
			Assert.Equal(ControllerResource.DISPLAY_JOINT + 6, offered[5]);
			Assert.Equal(new[] { 1, 0, 2, 3, 4, 5 }, ctrl.MechanicalUnits["ROB_1"].GetMechanismJointIndex());
		}

		[Fact]
		public void Calibration_moves_the_robot_home_while_open_and_sets_the_first_joints_calibration_frame()
		{
			var station = RobotStations.NewStation(out RsIrc5Controller ctrl);
			var robot = ctrl.MechanicalUnits["ROB_1"].Mechanism;
			var pose = new[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6 };
			robot.SetJointValues(pose, false);
			double[] whileOpen = null;

			using (RobotStations.Answer<EditCalibrationPosition>(calibration =>
			{
				whileOpen = robot.GetJointValues();
				RobotStations.All(calibration).OfType<PositionControl>().Single().Value = new Vector3(0, 0, 0.25);
				RobotStations.Click(calibration, "buttonApply");
			}))
				RunCommand(ctrl, (dlg, tree) =>
				{
					tree.SelectedNode = Node(tree, "ROB_1");
					RobotStations.Click((Control)tree.SelectedNode.Tag, "buttonCalibrate");
					RobotStations.Click(dlg, "buttonCancel");
				});

			Assert.Equal(robot.GetHomePosition(), whileOpen);
			Assert.Equal(pose, robot.GetJointValues());
			Assert.Equal(new Vector3(0, 0, 0.25), robot.GetCalibrationPosition(0).Translation);
		}

		[Fact]
		public void Added_parameters_put_a_new_unit_into_the_chosen_task_and_ask_for_a_restart()
		{
			RobotStations.NewStation(out RsIrc5Controller ctrl, configure: (system, c) =>
			{
				system.Configuration.Tasks.Add(new VcConfigurationData.CfgTask { Name = "T_ROB2", IsMotionTask = true, MechUnitGroup = "rob2" });
				system.Configuration.MechUnitGroups["rob2"] = new List<string> { "TRACK_1" };
				ControllerHelper.AddTaskToController(c, new RsTask { Name = "T_ROB2" });
			});
			var configuration = ctrl.GetControllerConnection().Configuration;
			string file = Path.Combine(Path.GetDirectoryName(ctrl.SystemPath), "positioner.cfg");
			File.WriteAllText(file, "MOC:CFG_1.0::\n#\nMECHANICAL_UNIT:\n\n      -name \"ROB_1\"\n\n      -name \"STN_1\"\n");
			HostDialogs.FileNames.Enqueue(file);
			var states = new List<SystemState>();
			ctrl.SystemStateChanged += (s, e) => states.Add(ctrl.SystemState);

			using (RobotStations.Answer<SelectTask>(select =>
			{
				RobotStations.All(select).OfType<ListBox>().Single().SelectedItem = "T_ROB2";
				select.DialogResult = DialogResult.OK;
			}))
				RunCommand(ctrl, (dlg, tree) =>
				{
					RobotStations.Click((Control)tree.Nodes[0].Tag, "buttonAddParams");
					ClickOk(dlg);
				});

			Assert.Equal("STN_1", configuration.GetAttributeValue("SYS", "MECHANICAL_UNIT_GROUP", "rob2", "MechanicalUnit_2", true).Result);
			Assert.Contains("Question: " + ControllerResource.RESTART_QUESTION, HostDialogs.Shown);
			Assert.DoesNotContain(SystemState.Restarting, states);
		}
	}
}
