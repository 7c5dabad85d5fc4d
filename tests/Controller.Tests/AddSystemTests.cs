/*
 * Tests for adding an existing controller system to a station through the ControllerAddExisting
 * command. SystemCommands runs commands the way the host's command bar would, and writes new
 * system folders beside the station's first controller. Before the command runs, each test queues
 * dialog answers, a file name and optional page edits in HostDialogs, so the dialogs shown during
 * the command take them in order. Afterwards the test waits for the dialog's apply task and looks
 * the controller up by its system path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.UI.Controller;
using RobotStudio.Services.Systems;
using ValleTia.Controller;
using ValleTia.GUISupport;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Runs a controller command behind the licence: the test registers it itself, as the protected InitializeFree would.</summary>
	static class SystemCommands
	{
		public static CommandBarButton Register(string id) => Host.RegisterCommand(id);

		/// <summary>Update then execute, as the host's command bar does; returns whether it was enabled.</summary>
		public static bool Run(string id)
		{
			var button = Register(id);
			// A disabled command gives false without executing, so callers can Assert.True the
			// result to catch a command the host would grey out.
			if (!button.UpdateUI().Enabled)
				return false;
			var done = button.Execute();
			// The command's task can wait on dialogs or controller work that only the message loop
			// advances, so the loop is pumped until it completes; there is no timeout, so a task
			// that never completes hangs the test.
			while (!done.IsCompleted)
				Application.DoEvents();
			// GetResult rethrows any exception the command ended with, so a failing command fails
			// the test instead of passing silently.
			done.GetAwaiter().GetResult();
			return true;
		}

		public static Station NewStation(out RsIrc5Controller controller) => Host.NewStation(out controller);

		/// <summary>A system folder (system.xml) beside the station's first controller's; with a robot, task T_ROB1 drives ROB_1, an IRB1600.</summary>
		public static string NewSystem(RsIrc5Controller beside, string name, bool robot = false, Action<SystemInfo> edit = null)
		{
			// The new folder is a sibling of the given controller's system folder: for example, a
			// controller at .../Systems/System1 with name System2 gives .../Systems/System2.
			string path = Path.Combine(Path.GetDirectoryName(beside.SystemPath), name);
			// A fresh GUID per call keeps the system id distinct from every other system the tests
			// create.
			var system = new SystemInfo { SystemId = Guid.NewGuid().ToString(), SystemName = name };
			if (robot)
				AddRobot(system);
			// edit runs after the robot is added and before saving, so it can change or extend any
			// of that configuration.
			edit?.Invoke(system);
			system.Save(path);
			return path;
		}

		static void AddRobot(SystemInfo system)
		{
			// The task, the unit group rob1, the unit ROB_1 and the manipulator must name each
			// other consistently: the task points at the group, the group lists the unit, and the
			// manipulator lists the unit by name.
			system.Configuration.Tasks.Add(new VcConfigurationData.CfgTask { Name = "T_ROB1", IsMotionTask = true, MechUnitGroup = "rob1" });
			system.Configuration.MechUnitGroups["rob1"] = new System.Collections.Generic.List<string> { "ROB_1" };
			system.Configuration.MechUnits["ROB_1"] = new VcConfigurationData.CfgMechUnit("ROB_1") { Type = RobMechUnitType.Robot };
			var arm = new VcConfigurationData.CfgManipulator { LibraryType = "IRB1600", NumAxis = 6 };
			arm.MechUnitNames.Add("ROB_1");
			system.Configuration.MechanismData.Manipulators.Add(arm);
		}
	}

	/// <summary>Add an existing system to the station (ControllerAddExisting, AddSystemCtrl).</summary>
	public class AddSystemTests
	{
		/// <summary>
		/// This searches only the page's own controls and their direct children. Single throws if
		/// no control of type T, or more than one, has that text, so a renamed or duplicated
		/// caption fails the test here.
		/// </summary>
		static T Find<T>(Control page, string text) where T : Control =>
			page.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Prepend(c)).OfType<T>().Single(c => c.Text == text);

		static RsIrc5Controller AddExisting(Station station, string path, Action<Control> onPage = null)
		{
			// The answers are queued before the command runs because the dialogs take them in
			// order: OK for the add dialog and the path for the file picker. onPage, if given,
			// receives the dialog page to edit it.
			HostDialogs.Answers.Enqueue(DialogResult.OK);
			HostDialogs.FileNames.Enqueue(path);
			if (onPage != null)
				HostDialogs.PageInput.Enqueue(onPage);
			Assert.True(SystemCommands.Run("ControllerAddExisting"));
			// The dialog applies its choice on a task of its own; waiting here makes the station's
			// controller list final before it is read.
			DialogBox.ApplyTask.GetAwaiter().GetResult();
			// This is null when no controller with exactly this system path is in the station; the
			// match is by string, so the path must be spelled as the test built it.
			return station.Irc5Controllers.SingleOrDefault(c => c.SystemPath == path);
		}

		[Fact]
		public void Add_existing_system_adds_and_starts_the_picked_system()
		{
			var station = SystemCommands.NewStation(out RsIrc5Controller first);
			string path = SystemCommands.NewSystem(first, "System2", robot: true);

			var added = AddExisting(station, path);

			Assert.Contains("Dialog: " + ControllerResource.ADD_EXISTING_ROBOT_SYSTEM_TITLE, HostDialogs.Shown);
			Assert.NotNull(added);
			Assert.Equal(SystemState.Started, added.SystemState);
			Assert.Equal("T_ROB1", added.Tasks.Single().Name);
			// Its IRB1600 comes from the host's installed library that the library map names.
			Assert.Equal(Path.Combine(RobotStudio.API.Internal.ApiConfiguration.ABBLibraryDirectory, "IRB1600.rslib"), added.MechanicalUnits["ROB_1"].Mechanism.Library.FileInfo.FullName);
		}

		[Fact]
		public void Using_the_station_libraries_maps_a_free_robot_to_the_added_system()
		{
			var station = SystemCommands.NewStation(out RsIrc5Controller first);
			var free = new Mechanism { Name = "IRB1600_2", ModelName = "IRB1600", MechanismType = MechanismType.Robot };
			station.GraphicComponents.Add(free);
			string path = SystemCommands.NewSystem(first, "System2", robot: true);

			// Checking the station-libraries option on the page is what makes the dialog reuse the
			// free IRB1600 already in the station.
			var added = AddExisting(station, path, page => Find<RadioButton>(page, ControllerResource.UseExistingLibs).Checked = true);

			Assert.Same(free, added.MechanicalUnits["ROB_1"].Mechanism);
			// The free mechanism is also bound to a task of the added controller, so that task's
			// parent is the controller.
			Assert.Same(added, free.Task.Parent);
		}

		[Fact]
		public void Restarting_the_added_system_turns_off_the_sync_to_the_station()
		{
			var station = SystemCommands.NewStation(out RsIrc5Controller first);
			string path = SystemCommands.NewSystem(first, "System2");
			CheckBox sync = null;

			// The sync checkbox is captured so its state can be checked after the dialog has
			// closed; checking the restart option on the page is what turns it off and disables
			// it.
			AddExisting(station, path, page =>
			{
				sync = Find<CheckBox>(page, ControllerResource.SyncContentsToStation);
				((ListSystemsCtrl)page).CheckBoxIStart.Checked = true;
			});

			Assert.False(sync.Checked);
			Assert.False(sync.Enabled);
		}

		[Fact]
		public void A_system_already_in_the_station_is_not_added_twice()
		{
			var station = SystemCommands.NewStation(out RsIrc5Controller first);

			// Picking the path of the station's own controller gives back that same controller,
			// and the station still holds a single entry.
			Assert.Same(first, AddExisting(station, first.SystemPath));

			Assert.Single(station.Irc5Controllers);
			Assert.Contains("Error: " + ControllerResource.SYSTEM_IN_USE, HostDialogs.Shown);
			Assert.Contains(Logger.Messages, m => m.Text == ControllerResource.SYSTEM_IN_USE);
		}

		[Fact]
		public void A_system_whose_media_is_missing_is_not_added()
		{
			var station = SystemCommands.NewStation(out RsIrc5Controller first);
			string path = SystemCommands.NewSystem(first, "System2", edit: system =>
			{
				// A RobotWare version plus a product that no installed media provides makes the
				// system unstartable, and the error names the missing product.
				system.RobotWareVersion = new RobMediaVersion(7, 3);
				system.Products.Add(new MediaProduct { Id = "NotInstalled.Product", Version = "1.0" });
			});

			Assert.Null(AddExisting(station, path));

			Assert.Single(station.Irc5Controllers);
			Assert.Contains(HostDialogs.Shown, d => d.StartsWith("Error: ") && d.Contains("NotInstalled.Product"));
		}
	}
}
