/*
 * Tests the virtual control panel by clicking its buttons. Each test builds a station with
 * Host.NewStation, starts the virtual controller and runs ControllerControlPanel. It then presses
 * buttons it reaches through the panel's private fields and checks the controller state that
 * results. The Controller.VIRCPanel option picks the layout: the small VCPanelSmall when it is
 * false, the large VCPanel when it is true. ControllerControlPanelMode flips the layout in an open
 * window. Dispose resets what a test leaves behind, so every test starts on the small layout with
 * nothing selected and no project.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using Interop.LgVCHelper;
using RobotStudio.Services.Controller;
using ValleTia.Controller;
using Xunit;

namespace Controller.Tests
{
	/// <summary>The virtual control panel (command ControllerControlPanel, window VCPanelWindow, panels VCPanel and VCPanelSmall).</summary>
	public class ControlPanelTests : IDisposable
	{
		/// <summary>
		/// The one open panel window, or null if none is open. SingleOrDefault throws if two are
		/// open, so every read of this property also checks that the command reused its window.
		/// </summary>
		static VCPanelWindow PanelWindow => UIEnvironment.Windows.OfType<VCPanelWindow>().SingleOrDefault();

		/// <summary>
		/// xUnit disposes each test class instance after its test. This closes the window, turns
		/// the option back to false, empties the selection and drops the active project.
		/// </summary>
		public void Dispose()
		{
			PanelWindow?.Close();
			Options.SetValue("RobotStudio", "Controller.VIRCPanel", false);
			Selection.SelectedObjects.Clear();
			Project.ActiveProject = null;
		}

		[Fact]
		public void Command_opens_the_small_panel_on_the_controller_and_its_button_resets_an_emergency_stop_and_releases_the_enabling_device()
		{
			Host.NewStation(out RsIrc5Controller c);
			// StartVc returns the virtual controller's handle. The test sets emergency stops and
			// motors on it directly and reads its state. Only the tests that expect the panel to
			// react to controller changes call Subscribe.
			var vc = WindowSteps.StartVc(c);
			WindowSteps.Subscribe(c);

			WindowSteps.Run("ControllerControlPanel");
			var window = PanelWindow;
			Assert.Equal(ControllerResource.CONTROL_PANEL_CAPTION, window.Caption);
			var panel = Assert.IsType<VCPanelSmall>(window.Control);
			Assert.Same(c, panel.Controller);
			// Button.PerformClick does nothing on a control that cannot be selected, and a hidden
			// window's controls cannot be. So every click happens inside the block where Show
			// keeps the window shown.
			using (WindowSteps.Show(window))
			{
				vc.SetEmergencyStop(1);
				// The small panel has one multi-use button whose text follows the controller.
				// After SetEmergencyStop(1) it offers the stop reset, and clicking it leaves the
				// controller motors-off.
				var button = WindowSteps.Field<Button>(panel, "m_buttonMultiUse");
				Assert.Equal(ControllerResource.EmergencyStopReset, button.Text);
				button.PerformClick();
				Assert.Equal(LgVCState.lgVCState_MotorsOff, vc.GetControllerState());

				// Manual mode comes first, so switching the motors on makes the same button offer
				// to release the enabling device.
				WindowSteps.Field<RadioButton>(panel, "m_radioButtonModeManual").PerformClick();
				vc.SetMotorsOn(1);
				Assert.Equal(ControllerResource.DeviceRelease, button.Text);
				button.PerformClick();
				Assert.Equal(LgVCState.lgVCState_MotorsOff, vc.GetControllerState());
			}
		}

		[Fact]
		public void Mode_command_swaps_the_layout_keeps_the_controller_and_later_windows_open_in_it()
		{
			Host.NewStation(out RsIrc5Controller c);
			WindowSteps.StartVc(c);
			WindowSteps.Run("ControllerControlPanel");
			// The second run must not open a second window, or PanelWindow throws.
			WindowSteps.Run("ControllerControlPanel");
			var window = PanelWindow;

			// The mode command swaps the control inside the same window object. The caption
			// becomes the short one, the controller carries over and the option is stored as true.
			WindowSteps.Run("ControllerControlPanelMode");
			Assert.Equal(ControllerResource.CONTROL_PANEL_CAPTION_SHORT, window.Caption);
			Assert.Same(c, Assert.IsType<VCPanel>(window.Control).Controller);
			Assert.Equal(true, Options.GetValue("RobotStudio", "Controller.VIRCPanel"));

			// The option stays true after the window closes, so the next run opens the large
			// layout directly.
			window.Close();
			WindowSteps.Run("ControllerControlPanel");
			Assert.IsType<VCPanel>(PanelWindow.Control);
		}

		[Fact]
		public void Large_panel_buttons_stop_start_and_emergency_stop_the_controller()
		{
			Host.NewStation(out RsIrc5Controller c);
			var vc = WindowSteps.StartVc(c);
			WindowSteps.Subscribe(c);
			// The option is set before the first run, so the window opens with VCPanel at once.
			Options.SetValue("RobotStudio", "Controller.VIRCPanel", true);
			WindowSteps.Run("ControllerControlPanel");
			var panel = Assert.IsType<VCPanel>(PanelWindow.Control);
			using (WindowSteps.Show(PanelWindow))
			{
				WindowSteps.Field<Button>(panel, "btnEStop").PerformClick();
				Assert.Equal(LgVCState.lgVCState_EStop, vc.GetControllerState());
				// In an emergency stop the motors button only releases it.
				WindowSteps.Field<Button>(panel, "btnMotors").PerformClick();
				Assert.Equal(LgVCState.lgVCState_MotorsOff, vc.GetControllerState());

				// One button toggles the system: the first click stops it and the second starts it
				// again.
				var onOff = WindowSteps.Field<Button>(panel, "btnOnOff");
				onOff.PerformClick();
				Assert.Equal(SystemState.Stopped, c.SystemState);
				onOff.PerformClick();
				Assert.Equal(SystemState.Started, c.SystemState);
			}
		}

		[Fact]
		public void Panel_opens_on_the_selected_controller_follows_only_it_and_is_cleared_when_it_is_removed()
		{
			var station = Host.NewStation(out RsIrc5Controller first);
			// The second controller's system path is the first's path with "b" appended. Its
			// folder is created here by hand.
			var second = ControllerHelper.CreateController(station, first.SystemPath + "b");
			System.IO.Directory.CreateDirectory(second.SystemPath);
			var firstVc = WindowSteps.StartVc(first);
			var secondVc = WindowSteps.StartVc(second);
			WindowSteps.Subscribe(first);
			WindowSteps.Subscribe(second);
			// With the second controller selected, the command opens the panel on it and not on
			// the station's first controller.
			Selection.SelectedObjects.Add(second);
			Options.SetValue("RobotStudio", "Controller.VIRCPanel", true);

			WindowSteps.Run("ControllerControlPanel");
			var panel = Assert.IsType<VCPanel>(PanelWindow.Control);
			Assert.Same(second, panel.Controller);
			using (WindowSteps.Show(PanelWindow))
			{
				// The other controller's emergency stop must not reach this panel: its motors
				// button still switches the motors on instead of releasing a stop.
				firstVc.SetEmergencyStop(1);
				// If the first controller's stop reached this panel, the click would release a
				// stop. Instead the second controller runs.
				WindowSteps.Field<Button>(panel, "btnMotors").PerformClick();
				Assert.Equal(LgVCState.lgVCState_Running, secondVc.GetControllerState());

				// Removing the panel's controller from the station clears panel.Controller and
				// disables the inner panelPanel.
				StationVCManager.RemoveControllerFromStation(second);
				Assert.Null(panel.Controller);
				Assert.False(WindowSteps.Field<Panel>(panel, "panelPanel").Enabled);
			}
		}
	}
}
