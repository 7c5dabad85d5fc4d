/*
 * Tests robot replacement below its WPF window. NewCell builds and saves a station whose IRB1600
 * stands at (1, 2, 0) with a gripper on its flange, a tool and a work object in its task, and two
 * configuration values set. Replace then does what the command does once a model is chosen: it
 * reads the template's options for the robot number and runs RobotReplacer on that model's
 * library. Later tests cover when the command is offered, the revert after a failure, and how
 * RobotModelHelper and SelectorInfoHelper build the window's lists from libraries, gallery files
 * and templates.
 */
using System;
using System.IO;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using ValleTia.Controller;
using ValleTia.GUISupport;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Replace a robot (the ReplaceRobot command; its window ReplaceRobotWindow is WPF, so the tests
	/// drive what the command does with the window's choice: RobotReplacer, with BackupMerger and RobotMechanismReplacer;
	/// and the library reading behind the window's list: RobotModelHelper, RobotInfo).</summary>
	public class ReplaceRobotTests
	{
		/// <summary>
		/// The system option that names a robot model, lowercased: "IRB2600" gives
		/// "abb.robotics.robotware.robots.irb2600". RobotOption("") is the bare prefix, used to
		/// pick every robot option out of a system's options.
		/// </summary>
		static string RobotOption(string model) => "abb.robotics.robotware.robots." + model.ToLowerInvariant();

		/// <summary>A saved station whose controller (a system with the IRB1600's robot option) drives a six-joint robot
		/// (ROB_1 in T_ROB1) carrying a gripper; configure may add to the system.</summary>
		static Mechanism NewCell(out RsIrc5Controller ctrl, out Part gripper, Action<SystemInfo, RsIrc5Controller> configure = null)
		{
			// The IRB1600 option is added before configure runs, so any options configure adds
			// come after it.
			var station = RobotStations.NewStation(out ctrl, RobotStations.Robot("IRB1600"), (system, c) => { system.Options.Add(RobotOption("IRB1600")); configure?.Invoke(system, c); });
			// Writing a file and setting FileInfo makes the station count as saved. The command is
			// offered only for a saved station, and a failed replace reverts to this file.
			string file = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(ctrl.SystemPath)), "Cell.rsstn");
			File.WriteAllText(file, "station");
			station.FileInfo = new FileInfo(file);
			var task = ctrl.Tasks["T_ROB1"];
			// The active tool and work object are also declared in the task's data, so the test
			// can check that the work object is still active after the replacement.
			task.ActiveTool = new RsToolData { Name = "tool0", ModuleName = "BASE" };
			task.ActiveWorkObject = new RsWorkObject { Name = "wobj0", ModuleName = "BASE" };
			task.DataDeclarations.Add(task.ActiveTool);
			task.DataDeclarations.Add(task.ActiveWorkObject);
			station.ActiveTask = task;
			var robot = ctrl.MechanicalUnits["ROB_1"].Mechanism;
			// The old robot's global position, which the new robot must take over.
			robot.Transform.GlobalMatrix = new Matrix4(new Vector3(1, 2, 0), new Vector3(0, 0, 0));
			gripper = new Part { Name = "Gripper" };
			station.GraphicComponents.Add(gripper);
			// The gripper is attached to the flange and must end up among the new robot's attached
			// children.
			robot.AttachToFlange(gripper, true, Matrix4.Identity);
			var conn = ctrl.GetControllerConnection();
			// Sets the robot's base frame x to 1 and an arm joint bound. The first test checks
			// that the base frame x is still 1 after replacement.
			conn.Configuration.SetAttributeValue("MOC", "ROBOT", "ROB_1", "base_frame_pos_x", "1").Wait();
			conn.Configuration.SetAttributeValue("MOC", "ARM", "rob1_1", "upper_joint_bound", "2.8").Wait();
			return robot;
		}

		/// <summary>What the command does once the window returns the chosen model's library and the options its template
		/// brings for the robot (the robot number the command hands the window).</summary>
		static void Replace(RsIrc5Controller ctrl, Mechanism oldRobot, string model, int robotNumber = 1)
		{
			// The chosen model's library is found by name in ApiConfiguration's library directory;
			// for example "IRB2600" gives IRB2600.rslib there.
			string library = Path.Combine(ApiConfiguration.ABBLibraryDirectory, model + ".rslib");
			// The template's options depend on the RobotWare version (7.10 here), the model and
			// the robot number. The second robot of a MultiMove system passes 2.
			var features = TemplateSystems.TemplateStoreRpk.GetFeaturesFromTemplate(new RobMediaVersion(7, 10), model, robotNumber);
			// RobotReplacer is built on the old mechanism and the library path. Its Replace works
			// on the controller's connection with the template's options.
			RobotStations.Run(new RobotReplacer(oldRobot, library).Replace(ctrl.GetControllerConnection(), null, features));
		}

		[Fact]
		public void Replace_puts_the_new_robot_in_the_old_ones_place_with_its_tool_and_keeps_the_unit_and_its_base_frame()
		{
			var oldRobot = NewCell(out RsIrc5Controller ctrl, out Part gripper);
			var station = Station.ActiveStation;
			Selection.SelectedObjects.Add(oldRobot);
			Assert.True(CommandBarButton.FromID("ReplaceRobot").UpdateUI().Enabled);

			Replace(ctrl, oldRobot, "IRB2600");

			// The unit ROB_1 is kept and now drives the new model. The old mechanism leaves the
			// station, and the new one takes its position, its gripper and the task.
			var newRobot = ctrl.MechanicalUnits["ROB_1"].Mechanism;
			Assert.Equal("IRB2600", newRobot.ModelName);
			Assert.DoesNotContain(oldRobot, station.GraphicComponents);
			Assert.Equal(new Vector3(1, 2, 0), newRobot.Transform.GlobalMatrix.Translation);
			Assert.Contains(gripper, newRobot.GetAttachedChildren(false));
			Assert.Equal("wobj0", station.ActiveTask.ActiveWorkObject.Name);
			Assert.Same(newRobot, ctrl.Tasks["T_ROB1"].Mechanism);
			// The saved system ends up with exactly one robot option, now IRB2600's, and its
			// single manipulator's library type changes to match.
			var system = SystemInfo.Load(ctrl.SystemPath);
			Assert.Equal(new[] { RobotOption("IRB2600") }, system.Options.Where(o => o.StartsWith(RobotOption(""))));
			Assert.Equal("IRB2600", system.Configuration.MechanismData.Manipulators.Single().LibraryType);
			// The base frame x set in NewCell survives. The log reports the old and new model, and
			// no dialog is shown.
			Assert.Equal("1", ctrl.GetControllerConnection().Configuration.GetAttributeValue("MOC", "ROBOT", "ROB_1", "base_frame_pos_x", false).Result);
			Assert.Contains(Logger.Messages, m => m.Text == string.Format(ControllerResource.RobotReplacedDone, "IRB1600", "IRB2600"));
			Assert.Empty(HostDialogs.Shown);
		}

		[Fact]
		public void A_replaced_robot_is_replaced_again()
		{
			var oldRobot = NewCell(out RsIrc5Controller ctrl, out _);
			Replace(ctrl, oldRobot, "IRB2600");

			// The replaced robot is fetched again through ROB_1. The second run logs the change
			// from IRB2600 back to IRB1600.
			Replace(ctrl, ctrl.MechanicalUnits["ROB_1"].Mechanism, "IRB1600");

			Assert.Equal("IRB1600", ctrl.Tasks["T_ROB1"].Mechanism.ModelName);
			Assert.Equal("IRB1600", SystemInfo.Load(ctrl.SystemPath).Configuration.MechanismData.Manipulators.Single().LibraryType);
			Assert.Contains(Logger.Messages, m => m.Text == string.Format(ControllerResource.RobotReplacedDone, "IRB2600", "IRB1600"));
		}

		[Fact]
		public void A_robot_that_no_task_programs_is_replaced_through_the_unit_it_drives()
		{
			var oldRobot = NewCell(out RsIrc5Controller ctrl, out _);
			// With its task cleared, the robot is linked to the controller only through the unit
			// ROB_1, and the replacement still goes through.
			oldRobot.Task = null;

			Replace(ctrl, oldRobot, "IRB2600");

			Assert.Equal("IRB2600", ctrl.MechanicalUnits["ROB_1"].Mechanism.ModelName);
		}

		[Fact]
		public void Replacing_the_second_robot_of_a_MultiMove_system_leaves_the_first_as_it_was()
		{
			var first = NewCell(out RsIrc5Controller ctrl, out _, (system, c) =>
			{
				// Adds the IRB1600 option a second time, plus task T_ROB2 driving unit ROB_2
				// through group rob2. The system then holds two IRB1600 options and two
				// manipulators.
				system.Options.Add(RobotOption("IRB1600"));
				Host.AddRobot(system, "T_ROB2", "rob2", "ROB_2", "IRB1600");
				ControllerHelper.AddTaskToController(c, new RsTask { Name = "T_ROB2" });
			});
			// Fails early if the second robot was not built from the configuration added above.
			var second = ctrl.MechanicalUnits["ROB_2"].Mechanism;
			Assert.NotNull(second);

			// Robot number 2 selects the template options for the second robot. Afterwards one
			// IRB1600 option remains beside IRB2600's, and the manipulators read IRB1600 then
			// IRB2600.
			Replace(ctrl, second, "IRB2600", 2);

			Assert.Equal("IRB2600", ctrl.MechanicalUnits["ROB_2"].Mechanism.ModelName);
			// The first robot is the very same object as before, not a rebuilt copy.
			Assert.Same(first, ctrl.MechanicalUnits["ROB_1"].Mechanism);
			var system = SystemInfo.Load(ctrl.SystemPath);
			Assert.Equal(new[] { RobotOption("IRB1600"), RobotOption("IRB2600") }, system.Options.Where(o => o.StartsWith(RobotOption(""))));
			Assert.Equal(new[] { "IRB1600", "IRB2600" }, system.Configuration.MechanismData.Manipulators.Select(m => m.LibraryType));
		}

		[Fact]
		public void A_failure_after_the_copies_are_made_reverts_to_the_saved_station_and_lifts_the_suspensions()
		{
			var oldRobot = NewCell(out RsIrc5Controller ctrl, out _);
			string stationFile = Station.ActiveStation.FileInfo.FullName;
			// The count of opened projects is taken beforehand, so the single project opened after
			// it must be the reverted station file.
			int opened = ApiServices.Gui.OpenedProjects.Count;

			// A library that holds no robot.
			RobotStations.Run(new RobotReplacer(oldRobot, Path.Combine(Path.GetDirectoryName(ctrl.SystemPath), "nothing.rslib")).Replace(ctrl.GetControllerConnection(), null, new OptionInfo[0]));

			// The revert shows its dialog and reopens the saved station. The system folder is
			// kept, and IsReplacing and SuspendPostRestartHandling are both back to false.
			Assert.Contains(HostDialogs.Shown, d => d.Contains(ControllerResource.ReplaceRobotReverting));
			Assert.Equal(stationFile, ApiServices.Gui.OpenedProjects.Skip(opened).Single());
			Assert.True(Directory.Exists(ctrl.SystemPath));
			Assert.False(RobotReplacer.IsReplacing);
			Assert.False(StationVirtualControllerManager.SuspendPostRestartHandling);
		}

		[Fact]
		public void Replace_is_offered_only_for_a_robot_of_a_saved_station_on_RobotWare_6_1_or_later()
		{
			var robot = NewCell(out RsIrc5Controller ctrl, out _);
			var station = Station.ActiveStation;
			var replace = CommandBarButton.FromID("ReplaceRobot");
			Selection.SelectedObjects.Add(robot);
			Assert.True(replace.UpdateUI().Enabled);

			// Each check changes one thing and restores it before the next, and Track gives the
			// reason the button is disabled. The changes are: a multi-mechanism model, RobotWare
			// 6.0, a positioner instead of a robot, and a station with no file.
			robot.ModelName = "IRB14000";
			Assert.Equal(ControllerResource.MultiMechanismRobotsNotSupported, replace.Track().DisabledReason);
			robot.ModelName = "IRB1600";
			ctrl.GetControllerConnection().RobotWareVersion = new RobMediaVersion(6, 0);
			Assert.False(replace.UpdateUI().Enabled);
			// The version is set back to 6.1, not 7.10. The later reasons are about other things,
			// which shows 6.1 is accepted while 6.0 is not.
			ctrl.GetControllerConnection().RobotWareVersion = new RobMediaVersion(6, 1);
			robot.MechanismType = MechanismType.Positioner;
			Assert.Equal(ControllerResource.RobotNotSelected, replace.Track().DisabledReason);
			robot.MechanismType = MechanismType.Robot;
			station.FileInfo = null;
			Assert.Equal(ControllerResource.StationNeverSaved, replace.Track().DisabledReason);
		}

		/// <summary>A robot library: a zip whose PIM.xml describes one robot mechanism (type 2) of the model, or one of another type.</summary>
		static void WriteRobotLibrary(string file, string model, string type = "2")
		{
			// Writes a zip with a single PIM.xml entry in namespace urn:pim. Type "2" makes a
			// robot; "1", used for IRBP_A250 below, makes a mechanism that is not a robot.
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (var zip = System.IO.Compression.ZipFile.Open(file, System.IO.Compression.ZipArchiveMode.Create))
			using (var writer = new StreamWriter(zip.CreateEntry("PIM.xml").Open()))
				writer.Write("<PIM xmlns=\"urn:pim\"><MechanismDef><MechanismType Value=\"" + type + "\"/><ModelName Value=\"" + model + "\"/></MechanismDef></PIM>");
		}

		[Fact]
		public void The_robot_list_offers_the_installed_libraries_and_reads_a_gallerys_library_types_without_excluded_or_repeated_libraries()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ctrl-tests", Guid.NewGuid().ToString("N"), "Robots");
			WriteRobotLibrary(Path.Combine(dir, "Arms", "IRB2600_12_165.rslib"), "IRB2600");
			WriteRobotLibrary(Path.Combine(dir, "Arms", "IRB4600_40_255.rslib"), "IRB4600");
			WriteRobotLibrary(Path.Combine(dir, "Arms", "IRB4600_old.rslib"), "IRB4600");
			WriteRobotLibrary(Path.Combine(dir, "Arms", "IRBP_A250.rslib"), "IRBP_A250", "1");
			WriteRobotLibrary(Path.Combine(dir, "Paint", "IRB5500.rslib"), "IRB5500");
			// LibraryTypes.xml holds a Group with four parts. IRB 2600 has a one-library variant
			// and a two-library one. Missing names a library not on disk. One include points at a
			// folder that does not exist. Arms\*.rslib is included except *_old.rslib. Paint.xml
			// is pulled in for IRB 5500.
			string ns = "urn:host-standin:librarytypes";
			File.WriteAllText(Path.Combine(dir, "LibraryTypes.xml"),
				"<LibraryTypes xmlns=\"" + ns + "\"><Group>" +
				"<LibraryType caption=\"IRB 2600\"><Variant>IRB2600_12_165.rslib</Variant><Variant>IRB2600_12_165.rslib;IRB4600_40_255.rslib</Variant></LibraryType>" +
				"<LibraryType caption=\"Missing\"><Variant>IRB9999.rslib</Variant></LibraryType>" +
				"<Library include=\"Gone\\*.rslib\"/><Library include=\"Arms\\*.rslib\" exclude=\"*_old.rslib\"/>" +
				"</Group><Include source=\"Paint.xml\"/></LibraryTypes>");
			File.WriteAllText(Path.Combine(dir, "Paint.xml"),
				"<LibraryTypes xmlns=\"" + ns + "\"><Group><LibraryType caption=\"IRB 5500\"><Variant>IRB5500.rslib</Variant></LibraryType></Group></LibraryTypes>");
			// Before the provider is added, only the installed families IRB1600 and IRB2600 are
			// offered. The gallery's families come after them, hence the Skip(2) below.
			Assert.Equal(new[] { "IRB1600", "IRB2600" }, RobotModelHelper.GetRobotFamilies().Select(f => f.DisplayName));
			var provider = new FileSystemDocumentProvider { Url = dir, GalleryMenu = "Robots", GalleryStyle = GalleryStyle.Flat, DisplayName = "Robots" };
			DocumentManager.Providers.Add(provider);
			try
			{
				var families = RobotModelHelper.GetRobotFamilies().Skip(2).ToList();

				// IRB 2600 keeps only its one-library variant, with model IRB2600, and Missing is
				// dropped. From Arms, IRB2600_12_165 is not repeated, IRB4600_old is excluded and
				// IRBP_A250 is not a robot. That leaves IRB4600_40_255, named by its file. IRB
				// 5500 comes from Paint.xml with its library path under Paint.
				Assert.Equal(new[] { "IRB 2600", "IRB4600_40_255", "IRB 5500" }, families.Select(f => f.DisplayName));
				Assert.Equal(new[] { "IRB2600" }, families[0].Variants.Single().ModelNames);
				Assert.Equal(Path.Combine(dir, "Paint", "IRB5500.rslib"), families[2].Variants.Single().LibraryPath);
			}
			finally
			{
				// Removed in finally so that later tests see only the installed families.
				DocumentManager.Providers.Remove(provider);
			}
		}

		[Fact]
		public void The_windows_selectors_for_a_variant_are_its_templates_selectors_one_per_id()
		{
			var template = new RobotStudio.Services.Systems.TemplateSystems.ModelTemplate();
			var load = new SelectorInfo("ArmLoad", "Arm load", new[] { new SelectorItem { Caption = "12 kg" } });
			// A plain option in the template, which is not a selector and is left out of the
			// result.
			template.Items.Add(new RobotStudio.Services.Systems.TemplateSystems.TemplateOption(new OptionInfo("IRB2600")));
			template.Items.Add(load);
			// A second selector with id ArmLoad. Only the first selector of each id is kept, as
			// the Same check on load shows.
			template.Items.Add(new SelectorInfo("ArmLoad", "Arm load again", new SelectorItem[0]));
			template.Items.Add(new SelectorInfo("Base", "Base", new SelectorItem[0]));
			var installed = RobotStudio.Services.Systems.TemplateSystems.TemplateStoreRpk.ModelTemplates["IRB2600"];
			// The IRB2600 template is swapped in the shared store, and the installed one is put
			// back in finally.
			RobotStudio.Services.Systems.TemplateSystems.TemplateStoreRpk.ModelTemplates["IRB2600"] = template;
			try
			{
				var selectors = SelectorInfoHelper.GetSelectors("IRB2600", 1, new RobMediaVersion(7, 10)).ToList();

				Assert.Equal(new[] { "ArmLoad", "Base" }, selectors.Select(s => s.Id));
				Assert.Same(load, selectors[0]);
				// A model with no template gives an empty list.
				Assert.Empty(SelectorInfoHelper.GetSelectors("IRB9999", 1, new RobMediaVersion(7, 10)));
			}
			finally
			{
				RobotStudio.Services.Systems.TemplateSystems.TemplateStoreRpk.ModelTemplates["IRB2600"] = installed;
			}
		}
	}
}
