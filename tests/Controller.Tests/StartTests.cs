/*
 * Checks what the host records at plug-in start. The start is refused with NotLicensedException,
 * commands outside the protected start are among those handled, and the protected ones are not. It
 * also checks that the single status bar pane's text follows the number of controllers in the
 * station.
 */
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using Sp.Agent;
using Xunit;

namespace Controller.Tests
{
	/// <summary>The plug-in's start (entry, licence refusal) and the controller status bar.</summary>
	public class StartTests
	{
		[Fact]
		public void Start_registers_the_unprotected_commands_and_the_licence_refuses_the_protected_ones()
		{
			// The refusal must be exactly NotLicensedException, not a subclass.
			Assert.IsType<NotLicensedException>(Host.StartRefusal);
			var handled = Host.HandledAtStart;
			Assert.Contains("ReplaceRobot", handled);
			Assert.Contains("ProcessTimerStartStop", handled);
			Assert.Contains("ControllerControlPanel", handled);
			// Registered only by the protected InitializeFree, or after it in StationVCManager.Init.
			Assert.DoesNotContain("ControllerAddExisting", handled);
			Assert.DoesNotContain("JumpHome", handled);
		}

		[Fact]
		public void Status_bar_follows_controllers_added_and_removed()
		{
			var station = Host.NewStation(out RsIrc5Controller first);
			var pane = UIEnvironment.StatusBar.Panes.Single();
			string withOne = pane.Text;
			var second = ControllerHelper.CreateController(station, first.SystemPath + "b");
			// Adding a second controller changes the text, and removing it brings back exactly the
			// one-controller text.
			Assert.NotEqual(withOne, pane.Text);
			station.Irc5Controllers.Remove(second);
			Assert.Equal(withOne, pane.Text);
		}
	}
}
