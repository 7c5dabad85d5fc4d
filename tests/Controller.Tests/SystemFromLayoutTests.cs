/*
 * Tests building a controller system from mechanisms placed freely in a station, both through the
 * whole wizard and directly through the layout controller and its model. The constructor points
 * the user systems directory at a fresh temporary folder and Dispose restores it, so each test
 * builds its systems apart from every other. The wizard tests register an idle-loop handler that
 * acts as the user, then pump messages until the wizard stops working. The model tests read tasks
 * and validation errors straight from the layout model. Tests that change the shared template
 * stores put them back in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Configuration;
using RobotStudio.Services.Systems;
using RobotStudio.Services.Systems.TemplateSystems;
using ValleTia.Controller.SystemFromLayout;
using ValleTia.Controller.SystemFromLayout.Model;
using ValleTia.Controller;
using ValleTia.GUISupport;
using Xunit;

namespace Controller.Tests
{
	/// <summary>A system from the station layout (ControllerConfigurationWizard → SystemFromLayoutWizard and SystemFromLayout/**).</summary>
	public class SystemFromLayoutTests : IDisposable
	{
		/// <summary>
		/// The option an IRB1600 adds to a built system; tests count its occurrences among the
		/// system's options to learn how many robots went in.
		/// </summary>
		const string RobotOption = "abb.robotics.robotware.robots.irb1600";
		readonly RobotWareInfo _robotWare;
		/// <summary>
		/// Read in the field initializer, before the constructor replaces it, so Dispose can give
		/// the host its own directory back.
		/// </summary>
		readonly string _systemsDirectory = AppConfiguration.UserSystemsDirectory;

		/// <summary>Uses the host's installed RobotWare.</summary>
		public SystemFromLayoutTests()
		{
			// Single throws unless exactly one RobotWare is installed, so the host must have
			// exactly one.
			_robotWare = RobotWareHelper.InstalledRobotWares.Single();
			// A new GUID folder for every test instance; the "N" format gives 32 hex digits
			// without hyphens.
			AppConfiguration.UserSystemsDirectory = Path.Combine(Path.GetTempPath(), "ctrl-tests", Guid.NewGuid().ToString("N"), "Systems");
		}

		public void Dispose()
		{
			AppConfiguration.UserSystemsDirectory = _systemsDirectory;
		}

		/// <summary>A station with a free IRB1600 (six rotational joints, no controller).</summary>
		static Station StationWithFreeRobot(out Mechanism robot)
		{
			// NewStation hands back the station's first controller too, which is not used here;
			// tests that look for a built controller pass over it with Skip(1).
			var station = SystemCommands.NewStation(out RsIrc5Controller first);
			robot = NewMechanism(MechanismType.Robot, "IRB1600", "Robot");
			station.GraphicComponents.Add(robot);
			return station;
		}

		/// <summary>
		/// Builds a chain of links L0..Ln in which joint Ji joins L(i-1) to Li and rotates about z
		/// at the origin, with limits from -i to i. For example, joints = 1 gives a single J1
		/// limited to -1..1, which the track test later reads back as the arm bounds.
		/// </summary>
		static Mechanism NewMechanism(MechanismType type, string model, string name, int joints = 6)
		{
			var builder = new MechanismBuilder(type) { ModelName = model, BaseLink = "L0" };
			builder.AddLink("L0", null);
			for (int i = 1; i <= joints; i++)
			{
				builder.AddLink("L" + i, null);
				builder.AddJoint("J" + i, "L" + (i - 1), "L" + i, Vector3.ZeroVector, new Vector3(0, 0, 1), JointType.Rotational);
				builder.SetJointLimit("J" + i, -i, i);
			}
			var mechanism = builder.CompileMechanism();
			mechanism.Name = name;
			return mechanism;
		}

		/// <summary>A layout model on the installed RobotWare, laid out by its controller.</summary>
		SystemFromLayoutController Layout(params Mechanism[] mechanisms)
		{
			var controller = new SystemFromLayoutController(new SystemFromLayoutModel());
			controller.SetSystemParentPath(AppConfiguration.UserSystemsDirectory);
			controller.SetSystemName("Layout");
			controller.SetRobotWareInfo(_robotWare);
			// Each mechanism is wrapped in a MechanismFacade in the order passed; the positioner
			// test passes them mixed up to show the grouping does not follow that order.
			controller.SetMechanismsAndTasks(mechanisms.Select(m => new MechanismFacade(m)));
			return controller;
		}

		/// <summary>Runs the wizard command as a user who clicks Next while it is enabled, then Finish (else Cancel); onPage sees each page first and may hold the user back (false).</summary>
		static void RunWizard(Func<AdvancedWizard, bool> onPage = null)
		{
			// Runs on every idle of the message loop and does nothing until the wizard form is
			// visible with its single AdvancedWizard. When onPage returns false it also returns,
			// leaving the page alone until the next idle.
			void Drive(object sender, EventArgs e)
			{
				var wizard = Application.OpenForms.OfType<SystemFromLayoutWizard>().FirstOrDefault();
				var pages = wizard?.Controls.OfType<AdvancedWizard>().Single();
				if (pages == null || !wizard.Visible || (onPage != null && !onPage(pages)))
					return;
				// Buttons sit one level below the wizard's own controls; Single throws if a label
				// is missing or appears twice.
				Button Find(string text) => pages.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).Single(b => b.Text == text);
				// Next is clicked only while it is enabled and the page is not the last one;
				// otherwise Finish. Cancel is the last resort, so a wizard that cannot go on
				// closes instead of holding the loop.
				if (Find("Next >").Enabled && pages.CurrentPage != pages.WizardPages.Last())
					Find("Next >").PerformClick();
				else if (Find("Finish").Enabled)
					Find("Finish").PerformClick();
				else
					Find("Cancel").PerformClick();
			}
			// Hooked before the command runs so that the first page shown is already driven.
			Application.Idle += Drive;
			try
			{
				Assert.True(SystemCommands.Run("ControllerConfigurationWizard"));
				var watch = Stopwatch.StartNew();
				// DoEvents pumps the loop so Idle fires and the wizard's work goes on; the wait
				// stops after 20 seconds and the assert below fails if the work is still running.
				while (SystemFromLayoutWizard.Working && watch.Elapsed < TimeSpan.FromSeconds(20))
					Application.DoEvents();
				Assert.False(SystemFromLayoutWizard.Working);
			}
			finally
			{
				// Unhooked in finally so that a failed run leaves no handler to drive a later
				// test's wizard.
				Application.Idle -= Drive;
			}
		}

		/// <summary>
		/// Two free IRB1600 robots give one new started and mapped controller with tasks T_ROB1 and
		/// T_ROB2 and units ROB_1 and ROB_2, in the order the robots were added. The saved system
		/// lists the robot option twice, carries RobotWare 7.10, and gives ROB_2 the six joints
		/// NewMechanism built.
		/// </summary>
		[Fact]
		public void Wizard_creates_a_MultiMove_system_for_two_free_robots_of_one_model_and_maps_each_to_its_task()
		{
			var station = StationWithFreeRobot(out Mechanism robot);
			var second = NewMechanism(MechanismType.Robot, "IRB1600", "Robot2");
			station.GraphicComponents.Add(second);

			RunWizard();

			// Skip(1) passes over the station's own controller; Single asserts that exactly one
			// more was added.
			var added = station.Irc5Controllers.Skip(1).Single();
			Assert.Equal(SystemState.Started, added.SystemState);
			Assert.Equal(ABB.Robotics.RobotStudio.UI.ControllerMappingState.Mapped, added.MappingState);
			Assert.Equal(new[] { "T_ROB1", "T_ROB2" }, added.Tasks.Select(t => t.Name));
			Assert.Equal(new[] { "ROB_1", "ROB_2" }, added.MechanicalUnits.Select(u => u.Name));
			Assert.Same(robot, added.MechanicalUnits["ROB_1"].Mechanism);
			Assert.Same(second, added.Tasks["T_ROB2"].Mechanism);
			var system = SystemInfo.Load(added.SystemPath);
			Assert.Equal(new[] { RobotOption, RobotOption }, system.Options.Where(o => o.StartsWith("abb.robotics.robotware.robots.")));
			Assert.Equal(new RobMediaVersion(7, 10), system.RobotWareVersion);
			Assert.Equal(6, system.Configuration.MechUnits["ROB_2"].JointNames.Count);
		}

		[Fact]
		public void Finish_after_going_back_from_the_options_page_builds_the_changed_layout()
		{
			var station = StationWithFreeRobot(out Mechanism robot);
			station.GraphicComponents.Add(NewMechanism(MechanismType.Robot, "IRB1600", "Robot2"));
			// Counts the moves made so far: 0 while waiting for the options page (index 3), 1 once
			// back on the first page, 2 on the mechanisms page (index 1).
			int step = 0;

			// Once the options page is ready: back to the first page, on to the mechanisms, Robot2 left out, Finish.
			RunWizard(pages =>
			{
				Button Find(string text) => pages.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).Single(b => b.Text == text);
				int page = pages.WizardPages.IndexOf(pages.CurrentPage);
				// Back may stay disabled while the options page loads, so step 0 waits until it is
				// enabled. Pages that match no step return step == 0: before the first move the
				// default driver may go forward, and after it the page is left alone.
				if (step == 0 && page == 3 && Find("< Back").Enabled)
					Find("< Back").PerformClick();
				else if (step == 1 && page == 0)
					Find("Next >").PerformClick();
				else if (step == 2 && page == 1)
				{
					// Unchecks Robot2 in the page's only ListView so that only Robot is in the
					// finished system.
					pages.CurrentPage.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "Robot2").Checked = false;
					Find("Finish").PerformClick();
				}
				else
					return step == 0;
				// Each handled page moves the step on, and the false return keeps Drive from
				// clicking anything else on the same idle.
				step++;
				return false;
			});

			var added = station.Irc5Controllers.Skip(1).Single();
			// Only one task and one robot option are left, which shows Finish used the changed
			// mechanism list and not the one seen before going back.
			Assert.Equal(new[] { "T_ROB1" }, added.Tasks.Select(t => t.Name));
			Assert.Equal(new[] { RobotOption }, SystemInfo.Load(added.SystemPath).Options.Where(o => o.StartsWith("abb.robotics.robotware.robots.")));
		}

		/// <summary>
		/// The command is enabled while the robot has no controller; once the first controller's
		/// only task takes the robot, no free mechanism with joints remains and it is disabled.
		/// </summary>
		[Fact]
		public void Wizard_is_offered_only_while_a_mechanism_with_joints_has_no_controller()
		{
			var station = StationWithFreeRobot(out Mechanism robot);
			var button = SystemCommands.Register("ControllerConfigurationWizard");
			Assert.True(button.UpdateUI().Enabled);

			var first = station.Irc5Controllers.Single();
			first.Tasks.Single().Mechanism = robot;

			Assert.False(button.UpdateUI().Enabled);
		}

		/// <summary>
		/// Right stands on the positioner Under, so the two share a task; Left takes the free
		/// positioner Spare into the other task. The mechanisms are passed in mixed order, and
		/// exactly two tasks result.
		/// </summary>
		[Fact]
		public void Each_robot_gets_a_task_with_the_positioner_it_stands_on_and_from_RobotWare_7_a_free_one()
		{
			var station = SystemCommands.NewStation(out RsIrc5Controller first);
			var left = NewMechanism(MechanismType.Robot, "IRB1600_L", "Left");
			var right = NewMechanism(MechanismType.Robot, "IRB1600_R", "Right");
			var under = NewMechanism(MechanismType.IndependentMovable, "IRBP_A250", "Under");
			var spare = NewMechanism(MechanismType.IndependentMovable, "IRBP_L300", "Spare");
			foreach (var m in new[] { left, right, under, spare })
				station.GraphicComponents.Add(m);
			// Attaches Right as the child of Under.
			ValleTia.AttachmentManager.AttachHandler.DoAttach(new object[] { right }, under);

			var tasks = Layout(spare, left, under, right).Model.Tasks;

			Assert.Equal(new[] { "Right", "Under" }, tasks[0].Select(m => m.Name));
			Assert.Equal(new[] { "Left", "Spare" }, tasks[1].Select(m => m.Name));
			Assert.Equal(2, tasks.Count);
		}

		[Fact]
		public void A_model_without_a_template_is_not_supported()
		{
			SystemCommands.NewStation(out RsIrc5Controller first);

			// IRB9999 has no model template, so Validate fails and the mechanism error names it as
			// not supported.
			var model = Layout(NewMechanism(MechanismType.Robot, "IRB9999", "Unknown")).Model;

			Assert.False(model.Validate());
			Assert.Contains(ControllerResource.CFG_WIZ_MECHANISM_NOT_SUPPORTED, model.ErrorInfo.Mechanisms);
		}

		[Fact]
		public void Two_robots_need_the_MultiMove_base_template()
		{
			SystemCommands.NewStation(out RsIrc5Controller first);
			// The MultiMove base template is taken out of the shared static store and always put
			// back, so that two robots find no template to use.
			var multiMove = TemplateStoreRpk.BaseTemplates["Multimove"];
			TemplateStoreRpk.BaseTemplates.Remove("Multimove");
			try
			{
				var model = Layout(NewMechanism(MechanismType.Robot, "IRB1600", "A"), NewMechanism(MechanismType.Robot, "IRB1600", "B")).Model;

				Assert.False(model.Validate());
				// The expected message is formatted with the installed RobotWare info.
				Assert.Contains(string.Format(ControllerResource.CFG_WIZ_MULTIMOVE_NOT_SUPPORTED, _robotWare), model.ErrorInfo.Mechanisms);
			}
			finally
			{
				TemplateStoreRpk.BaseTemplates["Multimove"] = multiMove;
			}
		}

		[Fact]
		public void A_task_with_only_a_positioner_must_be_the_last()
		{
			SystemCommands.NewStation(out RsIrc5Controller first);
			// Registers a template for IRBP_A250 with one positioner option, so the positioner is
			// supported while this test runs.
			TemplateStoreRpk.ModelTemplates["IRBP_A250"] = new ModelTemplate { Items = { new TemplateOption(new OptionInfo("abb.robotics.positioner.mtd.positioners.irbp_a")) } };
			try
			{
				var robot = NewMechanism(MechanismType.Robot, "IRB1600", "Robot");
				// The robot and a one-joint positioner validate as a layout.
				var layout = Layout(robot, NewMechanism(MechanismType.IndependentMovable, "IRBP_A250", "Positioner", 1));
				Assert.True(layout.Model.Validate());

				// The robot goes into a newly added task, which leaves the positioner alone in the
				// first task, one that is no longer the last; the test expects a combination error
				// on the tasks.
				layout.MoveMechanism(layout.Model.GetMechanisms().Single(m => m.Mechanism == robot), layout.AddTask());

				Assert.Contains(ControllerResource.CFG_WIZ_COMBINATION_NOT_SUPPORTED, layout.Model.ErrorInfo.Tasks);
			}
			finally
			{
				TemplateStoreRpk.ModelTemplates.Remove("IRBP_A250");
			}
		}

		[Fact]
		public void A_loaded_external_axis_that_clashes_moves_to_a_free_logical_axis_and_drive_unit()
		{
			SystemCommands.NewStation(out RsIrc5Controller first);
			var conn = first.GetControllerConnection();
			// Uses a RobotWare 7.3 connection. The controller's own joint M7 holds logical axis 7
			// and drive unit M7DM1, and each write is waited on before the next one.
			conn.RobotWareVersion = new RobMediaVersion(7, 3);
			var cfg = conn.Configuration;
			cfg.SetAttributeValue("MOC", "JOINT", "M7", "logical_axis", 7).Wait();
			cfg.SetAttributeValue("MOC", "JOINT", "M7", "use_drive_system", "DS_M7").Wait();
			cfg.SetAttributeValue("MOC", "DRIVE_SYSTEM", "DS_M7", "use_drive_unit", "M7DM1").Wait();
			string file = Path.Combine(Path.GetDirectoryName(first.SystemPath), "axis.cfg");
			// The loaded file defines M7B with the same logical axis 7 and drive unit M7DM1, in
			// the MOC cfg text format, next to the system.
			File.WriteAllText(file, "MOC:CFG_1.0::\n#\nJOINT:\n\n -name \"M7B\" -logical_axis 7 -use_drive_system \"DS_M7B\"\n#\nDRIVE_SYSTEM:\n\n -name \"DS_M7B\" -use_drive_unit \"M7DM1\"\n");

			// The load is passed to the resolver as a delegate. Afterwards M7B has moved to axis 8
			// and unit M8DM1, while M7 keeps axis 7.
			new ExtAxisUncollider(conn).ResolveExtAxisCollisionsAsync(() =>
				ValleTia.Controller.SystemFromLayout.SystemBuilder.VirtualSystemBuilderHelper.LoadCfgFileAsync(conn, file, RobCfgLoadMode.Replace)).Wait();

			Assert.Equal("8", cfg.GetAttributeValue("MOC", "JOINT", "M7B", "logical_axis", false).Result);
			Assert.Equal("M8DM1", cfg.GetAttributeValue("MOC", "DRIVE_SYSTEM", "DS_M7B", "use_drive_unit", false).Result);
			Assert.Equal("7", cfg.GetAttributeValue("MOC", "JOINT", "M7", "logical_axis", false).Result);
		}

		[Fact]
		public void Joint_limits_of_a_track_that_overrides_them_are_written_to_its_arms()
		{
			// The callback gives ROB_1 an arm named rob1_1 before the station's system is made.
			Host.NewStation(out RsIrc5Controller first, (system, c) => system.Configuration.MechUnits["ROB_1"].Arms.Add("rob1_1"));
			// One joint, so J1 spans -1..1.
			var track = NewMechanism(MechanismType.ExternalAxis, "IRBT2005", "Track", 1);
			var mapper = new StationVcMapper();
			// Maps the track to ROB_1, so its limits are written to that unit's arm.
			mapper.MechunitsToLibraryList.Add(new StationVcMapper.MechUnitInfo { MechanicalUnitName = new[] { "ROB_1" }, mech = track });

			// The result is true, and the arm's lower and upper joint bounds become "-1" and "1",
			// taken from J1.
			Assert.True(ValleTia.Controller.SystemFromLayout.SystemBuilder.VirtualSystemBuilderHelper.UpdateJointLimits(first, mapper).Result);

			var cfg = first.GetControllerConnection().Configuration;
			Assert.Equal("-1", cfg.GetAttributeValue("MOC", "ARM", "rob1_1", "lower_joint_bound", false).Result);
			Assert.Equal("1", cfg.GetAttributeValue("MOC", "ARM", "rob1_1", "upper_joint_bound", false).Result);
		}
	}
}
