using System.IO;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Systems;
using ValleTia.Controller;
using Xunit;

namespace Controller.Tests
{
	/// <summary>
	/// New system from a template (ControllerAddTemplate → AddNewVcCtrl, a WPF control that cannot be made under
	/// Mono). Its ApplyAsync is followed here through the non-WPF calls it makes.
	/// </summary>
	public class NewSystemTests
	{
		[Fact]
		public void New_system_folder_is_added_and_started_as_the_template_dialog_does()
		{
			var station = SystemCommands.NewStation(out RsIrc5Controller first);
			// AddNewVcCtrl.ApplyAsync with "Import mechanisms" (no station mechanisms) and a template: the host's
			// create control makes the new system folder, then the controller is started.
			string path = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(first.SystemPath), "NewSystem")).FullName;
			var ctrl = StationVirtualControllerManager.StartNewController(path, VirtualControllerRestartMode.Reset, new Mechanism[0], true, null).Result;
			SystemHelper.AddMainModule(ctrl.GetControllerConnection()).Wait();

			Assert.Same(ctrl, station.Irc5Controllers["NewSystem"]);
			Assert.Equal(SystemState.Started, ctrl.SystemState);
		}

		[Fact]
		public void Adding_systems_needs_an_open_station()
		{
			SystemCommands.NewStation(out RsIrc5Controller first);
			Project.ActiveProject = null;

			Assert.False(SystemCommands.Register("ControllerAddTemplate").UpdateUI().Enabled);
			Assert.False(SystemCommands.Register("ControllerAddExisting").UpdateUI().Enabled);
		}
	}
}
